/*
 * Loads localized text tables from XML language files. GetFileName maps a language to its fixed
 * file name. GetDictionary deserializes that file, checks its stored checksum against the file
 * contents, and returns its entries keyed by integer id after validating the version string held
 * under id 1.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using Galdetor.Data;
using Galdetor.Xml.Elements;
using Galdetor.IO;

namespace Galdetor.Xml
{
	public class LanguageXmlReader : GaldetorXmlReader
	{
		public LanguageXmlReader()
		{
		}

		/// <summary>
		/// Covers twelve languages; any other LanguageName value, including an undefined numeric
		/// one, throws ArgumentException.
		/// </summary>
		public string GetFileName(LanguageName languageName)
		{
			switch (languageName)
			{
				case LanguageName.NL:
					return "language-nl.xml";
				case LanguageName.EN:
					return "language-en.xml";
				case LanguageName.FR:
					return "language-fr.xml";
				case LanguageName.DE:
					return "language-de.xml";
				case LanguageName.IT:
					return "language-it.xml";
				case LanguageName.ES:
					return "language-es.xml";
				case LanguageName.HU:
					return "language-hu.xml";
				case LanguageName.CS:
					return "language-cs.xml";
				case LanguageName.PL:
					return "language-pl.xml";
				case LanguageName.TR:
					return "language-tr.xml";
				case LanguageName.SR:
					return "language-sr.xml";
				case LanguageName.RU:
					return "language-ru.xml";
				default:
					throw new ArgumentException("Cannot determine filename for language: " + Enum.GetName(typeof(LanguageName), languageName) + ".");
			}
		}

		public Dictionary<int, string> GetDictionary(string fileName)
		{
			Dictionary<int, string> dictionary;

			// A missing file throws FileNotFoundException directly, outside the XmlException
			// wrapping used for every other failure.
			if (File.Exists(fileName)) 
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(LanguageRootElement));
				LanguageRootElement rootElement;
				TextReader reader = GetXmlTextReader(fileName);
				
				try
				{
					rootElement = (LanguageRootElement)xmlSerializer.Deserialize(reader);
					reader.Close();

					XmlChecksumTool xmlChecksumTool = new XmlChecksumTool();
					// A file without a checksum element is rejected just like one whose checksum
					// does not match; both end up wrapped in the XmlException below.
					if (rootElement.Checksum == null || ! xmlChecksumTool.VerifyChecksum(fileName, rootElement.Checksum.Value))
					{
						throw new Exception("Invalid checksum.");
					}

					dictionary = rootElement.ToDictionary();

					// Entry 1 is the version string; if the file has no entry 1 the dictionary
					// lookup throws and the file is rejected.
					VersionTool.Validate(dictionary[1]);
				}
				catch (Exception exception)
				{
					throw new System.Xml.XmlException("Could not deserialize language xml file: " + fileName, exception);
				}
				finally
				{
					reader.Close();
				}
			}
			else
			{
				throw new FileNotFoundException("Could not find " + fileName);
			}

			return dictionary;
		}
	}
}
