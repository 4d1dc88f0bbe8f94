/*
 * Loads a CANopen configuration XML file into its root element and checks it against the checksum
 * stored in that element. A missing file, a deserialization error and a checksum mismatch each end
 * as a ConfigurationException. The last two carry the file name and the underlying message. The
 * text reader comes from the GaldetorXmlReader base through GetXmlTextReader.
 */
using Galdetor.Configuration;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Xml.Elements;
using Galdetor.Xml.Elements.CANopenConfigurationElements;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Galdetor.Xml
{
    public class CANopenConfigurationXmlReader : GaldetorXmlReader
    {
        /// <summary>
        /// Same flow as the Ralvinia reader, with the CANopen root element: missing, unparsable or
        /// bad-checksum files throw ConfigurationException.
        /// </summary>
        public CANopenRootElement ReadConfigurationFile(string filePath)
        {
            CANopenRootElement configurationRootElement = null;

            if (File.Exists(filePath))
            {
                XmlSerializer xmlRootSerializer = new XmlSerializer(typeof(CANopenRootElement));
                // The reader is opened outside the try, so an error while opening it is not
                // rewrapped as a ConfigurationException.
                TextReader xmlReader = GetXmlTextReader(filePath);
                try
                {
                    configurationRootElement = xmlRootSerializer.Deserialize(xmlReader) as CANopenRootElement;
                    // The reader is closed before checksum verification, which is given the file
                    // path rather than the parsed content.
                    xmlReader.Close();

                    // The "Invalid checksum." exception is caught by the handler below, so callers
                    // see it rewrapped with the file name.
                    if (!VerifyChecksum(configurationRootElement.Checksum.Value, filePath))
                    {
                        throw new ConfigurationException("Invalid checksum.");
                    }

                }
                catch (Exception ex)
                {
                    // Only the last path segment is kept: a path ending in cfg\boiler.xml gives
                    // "Invalid Xml file: boiler.xml" followed by the original message.
                    string[] directories = filePath.Split(new char[] { System.IO.Path.DirectorySeparatorChar });
                    string error = "";
                    if (directories.Length > 0)
                    {
                        error = "Invalid Xml file: " + directories[directories.Length -1] + "\n Exception: " + ex.Message;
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
