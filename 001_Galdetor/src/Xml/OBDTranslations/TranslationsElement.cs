using System.Collections.Generic;
using System.Xml.Serialization;

using Galdetor.Xml.Elements;

namespace Galdetor.Xml.OBDTranslations
{
	/// <summary>
	/// The root of a fault-code translation file: texts of one language, each under a text key.
	/// </summary>
	[XmlRoot("translations")]
	public class TranslationsElement
	{
		#region Fields
		private string language;
		private List<TextElement> texts = new List<TextElement>();
		#endregion

		#region Public properties
		[XmlAttribute("language")]
		public string Language
		{
			get
			{
				return language;
			}
			set
			{
				language = value;
			}
		}

		[XmlElement("text")]
		public List<TextElement> Texts
		{
			get
			{
				return texts;
			}
			set
			{
				texts = value;
			}
		}
		#endregion

		/// <summary>
		/// The texts by key. Texts without a key are skipped; of a repeated key the first text wins.
		/// </summary>
		public Dictionary<string, string> ToDictionary()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			if (texts != null)
			{
				foreach (TextElement text in texts)
				{
					if (text.Id != null && !result.ContainsKey(text.Id))
					{
						result.Add(text.Id, text.Value);
					}
				}
			}
			return result;
		}
	}
}
