using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Xml.Elements;

namespace Galdetor.Xml
{
	/// <summary>
	/// Reads the checksummed configuration files: the boiler type list (DeviceConfiguration.xml)
	/// and the boiler configurations, from a file or from the text stored in a data file.
	/// </summary>
	public class ConfigurationXmlReader : GaldetorXmlReader
	{
		private LanguageDictionary languageDictionary;

		public ConfigurationXmlReader(LanguageDictionary languageDictionary)
		{
			this.languageDictionary = languageDictionary;
		}

		/// <summary>
		/// A missing file, unreadable XML or a wrong checksum throws ConfigurationException. The
		/// shared selection lists are linked to the items that refer to them.
		/// </summary>
		public ConfigurationRootElement ReadConfigurationFile(string path)
		{
			ConfigurationRootElement rootElement = Deserialize<ConfigurationRootElement>(path);
			try
			{
				VerifyChecksum(rootElement.Checksum, path, null);
				rootElement.OnAfterDeserialized();
			}
			catch (Exception exception)
			{
				throw CreateInvalidFileException(path, exception);
			}
			return rootElement;
		}

		/// <summary>
		/// Reads a boiler configuration stored as text in a data file written by the given
		/// application version; the same checks as for a file apply.
		/// </summary>
		public ConfigurationRootElement ReadConfigurationFromString(string xmlConfiguration, string applicationVersion)
		{
			string source = "configuration stored by application version " + applicationVersion;
			ConfigurationRootElement rootElement;
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConfigurationRootElement));
				using (TextReader reader = new StringReader(xmlConfiguration))
				{
					rootElement = (ConfigurationRootElement)xmlSerializer.Deserialize(reader);
				}
				VerifyChecksum(rootElement.Checksum, null, xmlConfiguration);
				rootElement.OnAfterDeserialized();
			}
			catch (Exception exception)
			{
				throw CreateInvalidFileException(source, exception);
			}
			return rootElement;
		}

		/// <summary>
		/// Reads the boiler type list; a missing file, unreadable XML or a wrong checksum throws
		/// ConfigurationException.
		/// </summary>
		public GaldetorConfigurationRootElement DeserializeGaldetorConfiguration(string path)
		{
			GaldetorConfigurationRootElement rootElement = Deserialize<GaldetorConfigurationRootElement>(path);
			try
			{
				VerifyChecksum(rootElement.Checksum, path, null);
			}
			catch (Exception exception)
			{
				throw CreateInvalidFileException(path, exception);
			}
			return rootElement;
		}

		/// <summary>
		/// One boiler type per boilertype element, with the protocol number of its protocol.
		/// </summary>
		public List<BoilerTypeBase> GetBoilerTypes(BoilerConfigurationsElement boilerConfigurationsElement)
		{
			List<BoilerTypeBase> boilerTypes = new List<BoilerTypeBase>();
			if (boilerConfigurationsElement == null || boilerConfigurationsElement.Protocols == null)
			{
				return boilerTypes;
			}
			foreach (ProtocolElement protocolElement in boilerConfigurationsElement.Protocols)
			{
				if (protocolElement.BoilerTypes == null)
				{
					continue;
				}
				foreach (BoilerTypeElement boilerTypeElement in protocolElement.BoilerTypes)
				{
					boilerTypes.Add(new BoilerTypeBase(protocolElement.ProtocolNr, boilerTypeElement.ManufacturerNr, boilerTypeElement.BoilerCode, boilerTypeElement.ConfigName));
				}
			}
			return boilerTypes;
		}

		private T Deserialize<T>(string path) where T : class
		{
			TextReader reader = GetXmlTextReader(path);
			if (reader == null)
			{
				string notFound = languageDictionary != null ? languageDictionary.GetText(DICTIONARY_TAG.TEXT_CONFIG_FILE_NOT_FOUND) : DICTIONARY_TAG.TEXT_CONFIG_FILE_NOT_FOUND.ToString();
				throw new ConfigurationException(notFound + path);
			}
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
				return (T)xmlSerializer.Deserialize(reader);
			}
			catch (Exception exception)
			{
				throw CreateInvalidFileException(path, exception);
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Checks the file at path, or the text when no path is given. A missing checksum element
		/// counts as a wrong checksum.
		/// </summary>
		private void VerifyChecksum(ChecksumElement checksum, string path, string xmlText)
		{
			XmlChecksumTool xmlChecksumTool = new XmlChecksumTool();
			bool valid = checksum != null &&
				(path != null ? xmlChecksumTool.VerifyChecksum(path, checksum.Value) : xmlChecksumTool.VerifyChecksumByString(xmlText, checksum.Value));
			if (!valid)
			{
				throw new ConfigurationException("Invalid checksum.");
			}
		}

		/// <summary>
		/// The message names the file (its last path segment) and the cause.
		/// </summary>
		private static ConfigurationException CreateInvalidFileException(string source, Exception exception)
		{
			if (exception is ConfigurationException && exception.Message.StartsWith("Invalid Xml file: "))
			{
				return (ConfigurationException)exception;
			}
			string message = exception.Message;
			if (exception.InnerException != null)
			{
				message += " " + exception.InnerException.Message;
			}
			return new ConfigurationException(new Exception("Invalid Xml file: " + Path.GetFileName(source) + "\n Exception: " + message, exception));
		}
	}
}
