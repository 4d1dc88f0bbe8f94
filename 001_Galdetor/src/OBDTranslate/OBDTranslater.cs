using System.Collections.Generic;

using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Xml;
using Galdetor.Xml.Elements;
using Galdetor.Xml.OBDTranslations;

namespace Galdetor.OBDTranslate
{
	/// <summary>
	/// Translates the texts of a CANopen device configuration into the user's language. Those
	/// configurations carry text keys instead of texts; the fault-code translation file of the
	/// language (in the user's language folder) gives the text of each key.
	/// </summary>
	public class OBDTranslater
	{
		private Dictionary<string, string> translations;

		/// <summary>
		/// Without a translation file for the language nothing is translated and the keys stay.
		/// </summary>
		public OBDTranslater(LanguageName languageName)
		{
			OBDTranslationsReader reader = new OBDTranslationsReader();
			TranslationsElement translationsElement = reader.GetTranslations(FileType.GetFilePath(DataType.Language, reader.GetFileName(languageName)));
			translations = translationsElement != null ? translationsElement.ToDictionary() : new Dictionary<string, string>();
		}

		/// <summary>
		/// Replaces, in place, every presentation text, selection text and limit text that is a
		/// key of the translation file by its translation.
		/// </summary>
		public void TranslateConfigurationFile(BoilerConfigurationFile configurationFile)
		{
			ConfigurationRootElement root = configurationFile.ConfigurationRootElement;
			if (translations.Count == 0 || root == null)
			{
				return;
			}

			// Shared selection lists first; items that refer to one (node-ref) hold that same list.
			if (root.Selections != null)
			{
				foreach (SelectionsElement selectionsElement in root.Selections)
				{
					TranslateSelections(selectionsElement);
				}
			}

			if (root.Configurations == null)
			{
				return;
			}
			foreach (ConfigurationsElement configurationsElement in root.Configurations)
			{
				if (configurationsElement.Configurations == null)
				{
					continue;
				}
				foreach (ConfigurationElement element in configurationsElement.Configurations)
				{
					PresentationElement presentation = element.Presentation;
					if (presentation != null)
					{
						presentation.CodeText = Translate(presentation.CodeText);
						presentation.NameText = Translate(presentation.NameText);
						presentation.DescriptionText = Translate(presentation.DescriptionText);
						presentation.UnitText = Translate(presentation.UnitText);
					}
					if (element.Limits != null)
					{
						element.Limits.MinimumText = Translate(element.Limits.MinimumText);
						element.Limits.MaximumText = Translate(element.Limits.MaximumText);
					}
					if (element.NodeReference == null)
					{
						TranslateSelections(element.Selections);
					}
				}
			}
		}

		private void TranslateSelections(SelectionsElement selectionsElement)
		{
			if (selectionsElement == null || selectionsElement.Selections == null)
			{
				return;
			}
			foreach (SelectionElement selection in selectionsElement.Selections)
			{
				selection.ResultText = Translate(selection.ResultText);
			}
		}

		private string Translate(string text)
		{
			string translation;
			if (text != null && translations.TryGetValue(text, out translation))
			{
				return translation;
			}
			return text;
		}
	}
}
