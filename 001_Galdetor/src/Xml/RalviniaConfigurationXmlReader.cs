/*
 * Loads a Ralvinia configuration XML file into its root element and verifies it against the
 * checksum stored in that element. Deserialization errors and a checksum mismatch are both caught
 * and rethrown as a ConfigurationException naming the file. A missing file gives a
 * ConfigurationException with localized text and the path.
 */
using Galdetor.Configuration;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Xml.Elements;
using Galdetor.Xml.Elements.RalviniaConfigurationElements;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Galdetor.Xml
{
    public class RalviniaConfigurationXmlReader : GaldetorXmlReader
    {
        public RalviniaConfigurationRootElement ReadConfigurationFile(string filePath)
        {
            RalviniaConfigurationRootElement configurationRootElement = null;

            if (File.Exists(filePath))
            {
                XmlSerializer xmlRootSerializer = new XmlSerializer(typeof(RalviniaConfigurationRootElement));
                // The reader is opened outside the try, so an error while opening it propagates
                // without being rewrapped.
                TextReader xmlReader = GetXmlTextReader(filePath);
                try
                {
                    configurationRootElement = xmlRootSerializer.Deserialize(xmlReader) as RalviniaConfigurationRootElement;
                    xmlReader.Close();

                    // The checksum exception thrown here is caught by the handler below and
                    // replaced by one that includes the file name.
                    if (!VerifyChecksum(configurationRootElement.Checksum.Value, filePath))
                    {
                        throw new ConfigurationException("Invalid checksum.");
                    }

                }
                catch (Exception ex)
                {
                    string[] directories = filePath.Split(new char[] { System.IO.Path.DirectorySeparatorChar });
                    string error = "";
                    if (directories.Length > 0)
                    {
                        error = "Invalid Xml file: " + directories[directories.Length - 1] + "\n Exception: " + ex.Message;
                    }
                    else
                    {
                        error = ex.Message;
                    }
                    throw new ConfigurationException(error);
                }
                finally
                {
                    xmlReader.Close();
                }
            }
            else
            {
                // The localized not-found text is followed directly by the full path.
                throw new ConfigurationException(ApplicationExpert.Instance.LanguageDictionary.GetText(DICTIONARY_TAG.TEXT_CONFIG_FILE_NOT_FOUND) + filePath);
            }

            return configurationRootElement;
        }

        private bool VerifyChecksum(ushort checksum, string filePath)
        {
            return new XmlChecksumTool().VerifyChecksum(filePath, checksum);
        }
    }
}
