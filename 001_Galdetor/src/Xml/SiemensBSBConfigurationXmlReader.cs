/*
 * Loads and validates the Siemens BSB configuration XML. ReadConfigurationFile deserializes the
 * file and compares its checksum element with the file contents. It then checks that every
 * parameter's data type has a nonzero size in SiemensBSBProtocol, with LBLOCK skipped, and any
 * failure becomes a ConfigurationException.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using Galdetor.IO;
using Galdetor.Xml.Elements;
using Galdetor.Configuration;
using Galdetor.Framework;
using Galdetor.Language;
using Galdetor.Communication.SiemensBSB;

namespace Galdetor.Xml
{
	public class SiemensBSBConfigurationXmlReader : GaldetorXmlReader
	{
		public SiemensBSBConfigurationRootElement ReadConfigurationFile(string filePath)
		{
			SiemensBSBConfigurationRootElement siemensBSBConfigurationRootElement = null;
			// A missing file is reported with the localized not-found text from the application's
			// language dictionary followed by the path.
			if (File.Exists(filePath))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(SiemensBSBConfigurationRootElement));
				TextReader streamReader = GetXmlTextReader(filePath);
				try
				{
					siemensBSBConfigurationRootElement = xmlSerializer.Deserialize(streamReader) as SiemensBSBConfigurationRootElement;
					streamReader.Close();

					// A missing Checksum element throws a NullReferenceException here, which the
					// catch below turns into the same ConfigurationException as a mismatch.
					if (!VerifyChecksum(siemensBSBConfigurationRootElement.Checksum.Value, filePath))
					{
						throw new ConfigurationException("Invalid checksum.");
					}

					new SiemensBSBProtocol();

					foreach (SiemensBSBDatapointElement dataPointElement in siemensBSBConfigurationRootElement.ParametersElement.Parameters)
					{
						if (dataPointElement.DataType != "LBLOCK") // this check temporarely disables the LBLOCK datatype 
						{
							if (SiemensBSBProtocol.GetDataTypeSize(dataPointElement.DataType) == 0)
							{
								// unknown datatype found
								throw new ConfigurationException("Unknown datatype " + dataPointElement.DataType);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// The message keeps only the last path segment; a path whose last part is
					// boiler.xml gives "Invalid Xml file: boiler.xml" followed by the original
					// message. Only the message text reaches the new exception, not the original
					// exception object.
					string[] splitOnPathString = filePath.Split(Path.DirectorySeparatorChar);
					string message = "";

					if (splitOnPathString.Length > 0)
					{
						message = "Invalid Xml file: "
											  + splitOnPathString[splitOnPathString.Length - 1]
											  + "\n Exception: "
											  + ex.Message;
					}
					else
					{
						message = ex.Message;
					}

					throw new ConfigurationException(message);
				}
				finally
				{
					streamReader.Close();
				}
			}
			else
			{
				throw new ConfigurationException(ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_CONFIG_FILE_NOT_FOUND) + filePath);
			}

			return siemensBSBConfigurationRootElement;
		}

		private bool VerifyChecksum(ushort checksum, string filePath)
		{
			XmlChecksumTool xmlChecksumTool = new XmlChecksumTool();
			return xmlChecksumTool.VerifyChecksum(filePath, checksum);
		}
	}
}
