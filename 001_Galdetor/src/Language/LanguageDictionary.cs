using System;
using System.Collections.Generic;
using Galdetor.Data;

namespace Galdetor.Language
{
	/// <summary>
	/// The texts of one language, by key. A key the language file lacks gives its name (or number)
	/// instead of failing.
	/// </summary>
	public class LanguageDictionary
	{
		/// <summary>
		/// Keys of the user level names: USER_LEVEL_TEXT + the level's value.
		/// </summary>
		public const int USER_LEVEL_TEXT = 900;

		/// <summary>
		/// Keys of the device type names: DEVICE_TYPE_TEXT + the type's value.
		/// </summary>
		public const int DEVICE_TYPE_TEXT = 950;

		private readonly Dictionary<int, string> texts;

		public LanguageDictionary(Dictionary<int, string> texts)
		{
			this.texts = texts;
		}

		public string GetText(DICTIONARY_TAG tag)
		{
			string text;
			return texts.TryGetValue((int)tag, out text) ? text : tag.ToString();
		}

		public string GetText(int textNumber)
		{
			string text;
			return texts.TryGetValue(textNumber, out text) ? text : textNumber.ToString();
		}

		/// <summary>
		/// The name of a model, as its view is titled.
		/// </summary>
		public string GetText(ModelIdentifier modelIdentifier)
		{
			switch (modelIdentifier.DataType)
			{
				case DataType.PARAMETER:
					return GetText(DICTIONARY_TAG.TEXT_PARAMETERS);
				case DataType.ERROR:
					return GetText(DICTIONARY_TAG.TEXT_ERRORS);
				case DataType.FAILURE:
					return GetText(DICTIONARY_TAG.TEXT_FAILURES);
				case DataType.IDENTIFICATION:
					return GetText(DICTIONARY_TAG.TEXT_IDENTIFICATION);
				case DataType.STATUS:
					return GetText(DICTIONARY_TAG.TEXT_STATUS);
				default:
					return modelIdentifier.Name;
			}
		}

		public string GetText(UserLevel userLevel)
		{
			string text;
			return texts.TryGetValue(USER_LEVEL_TEXT + (int)userLevel, out text) ? text : userLevel.ToString();
		}

		public string GetText(DeviceIdentifier deviceIdentifier)
		{
			string text;
			return texts.TryGetValue(DEVICE_TYPE_TEXT + (int)deviceIdentifier.DeviceType, out text) ? text : deviceIdentifier.DeviceType.ToString();
		}

		/// <summary>
		/// The two-letter code of a language, lower case ("en").
		/// </summary>
		public string GetLanguageAbbreviation(LanguageName languageName)
		{
			return languageName.ToString().ToLowerInvariant();
		}
	}
}
