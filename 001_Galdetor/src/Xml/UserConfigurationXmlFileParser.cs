/*
 * Reads and writes the user's sample-view configuration file, which holds a current view, a
 * default view and a set of name and value properties. On reading, a missing file, one that fails
 * to deserialize, or content that fails to convert all yield a default UserConfigurationFile.
 * Writing maps the items back into elements and serializes them, creating the target directory
 * first. On reading, empty device text is replaced by the boiler's default sample device, which is
 * why only reading needs the boiler identifier.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Galdetor.Xml.Elements;
using Galdetor.IO;
using Galdetor.Data;
using Galdetor.Configuration;
using System.Collections.Generic;

namespace Galdetor.Xml
{
	public class UserConfigurationXmlFileParser : GaldetorXmlReader
	{
		#region Read
		public UserConfigurationFile ReadUserConfigurationFile(string filePath, IBoilerIdentifier boilerIdentifier)
		{
			UserConfigurationRootElement userConfigurationRootElement = ReadUserConfigurationRoot(filePath);
			return ParseUserConfigurationRootElement(userConfigurationRootElement, boilerIdentifier);
		}
		#endregion

		#region Write
		public void WriteUserConfigurationFile(string filePath, UserConfigurationFile userConfigurationFile)
		{
			var userConfigurationRootElement = CreateUserConfigurationRootElement(userConfigurationFile);
			WriteUserConfigurationRoot(filePath, userConfigurationRootElement);
		}
		#endregion

		/// <summary>
		/// Returns null, not an exception, when the file is missing or deserialization fails.
		/// </summary>
		private UserConfigurationRootElement ReadUserConfigurationRoot(string filePath)
		{
			UserConfigurationRootElement userConfigurationRootElement = null;
			if (System.IO.File.Exists(filePath))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserConfigurationRootElement));
				TextReader streamReader = GetXmlTextReader(filePath);
				try
				{
					userConfigurationRootElement = xmlSerializer.Deserialize(streamReader) as UserConfigurationRootElement;
				}
				catch (Exception)
				{
					//no user configuration file or not valid
				}
				finally
				{
					streamReader.Close();
				}
			}

			return userConfigurationRootElement;
		}

		private void WriteUserConfigurationRoot(string filePath, UserConfigurationRootElement userConfigurationRootElement)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserConfigurationRootElement));
			// Directory creation sits outside the try, so its exceptions reach the caller
			// unwrapped; serialization errors are wrapped in an XmlException naming the file.
			string directory = System.IO.Path.GetDirectoryName(filePath);
			if (!System.IO.Directory.Exists(directory))
			{
				System.IO.Directory.CreateDirectory(directory);
			}

			try
			{
				// FileMode.Create truncates an existing file, and FileShare.Read lets other
				// readers open it while it is being written.
				using (TextWriter streamWriter = new StreamWriter(new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read)))
				{
					xmlSerializer.Serialize(streamWriter, userConfigurationRootElement);
				}
			}
			catch (Exception exception)
			{
				throw new System.Xml.XmlException("Could not serialize xml file: " + filePath, exception);
			}
		}

		/// <summary>
		/// Any exception while converting, such as a missing properties element, is swallowed and a
		/// default UserConfigurationFile is returned instead.
		/// </summary>
		private UserConfigurationFile ParseUserConfigurationRootElement(UserConfigurationRootElement userConfigurationRootElement, IBoilerIdentifier boilerIdentifier)
		{
			if (userConfigurationRootElement != null)
			{
				try
				{
					UserConfigurationFile userConfigurationFile = new UserConfigurationFile
					{
						DefaultSampleView = CreateSampleViewConfigurationItems(userConfigurationRootElement.DefaultView, boilerIdentifier),
						CurrentSampleView = CreateSampleViewConfigurationItems(userConfigurationRootElement.CurrentView, boilerIdentifier),
						Properties = CreateSampleViewConfigurationProperties(userConfigurationRootElement)
					};

					return userConfigurationFile;
				}
				catch
				{
				}
			}

			return new UserConfigurationFile();
		}

		private Dictionary<string, string> CreateSampleViewConfigurationProperties(UserConfigurationRootElement userConfigurationRootElement)
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();
			// Dictionary.Add throws on a duplicate name, so two properties with the same name make
			// the whole file fall back to defaults.
			foreach (PropertyElement property in userConfigurationRootElement.Properties.Properties)
			{
				properties.Add(property.Name, property.Value);
			}

			return properties;
		}

		private UserConfigurationRootElement CreateUserConfigurationRootElement(UserConfigurationFile userConfigurationFile)
		{
			return new UserConfigurationRootElement
					{
						CurrentView = CreateSampleViewConfigurationsElement(userConfigurationFile.CurrentSampleView),
						DefaultView = CreateSampleViewConfigurationsElement(userConfigurationFile.DefaultSampleView),
						Properties = CreateSampleViewPropertiesElement(userConfigurationFile.Properties)
					};
		}

		private PropertiesElement CreateSampleViewPropertiesElement(Dictionary<string, string> dictionary)
		{
			PropertiesElement propertiesElement = new PropertiesElement
			{
				Properties = new List<PropertyElement>()
			};

			foreach (KeyValuePair<string, string> keyValuePair in dictionary)
			{
				propertiesElement.Properties.Add(new PropertyElement(keyValuePair.Key, keyValuePair.Value));
			}

			return propertiesElement;
		}
		private SampleViewConfigurationsElement CreateSampleViewConfigurationsElement(SampleViewConfigurationItems sampleViewConfigurationItems)
		{
			List<SampleViewConfigurationElement> samplelines = new List<SampleViewConfigurationElement>();
			foreach (SampleViewConfigurationItem sampleViewConfigurationItem in sampleViewConfigurationItems)
			{
				SampleViewConfigurationElement element = new SampleViewConfigurationElement();
				// Group stores the SampleType as its integer value and the read side casts it
				// back, so changing the numbering of SampleType would change how saved files load.
				element.Group = (int)sampleViewConfigurationItem.SampleType;
				element.Index = sampleViewConfigurationItem.Index;
				element.Device = sampleViewConfigurationItem.DeviceIdentifier.ToString();
				if (sampleViewConfigurationItem.Visible)
				{
					// Visibility is written as the literal strings true and false; the reader
					// treats only the exact text true as visible, so True or 1 reads as hidden.
					element.Visible = "true";
				}
				else
				{
					element.Visible = "false";
				}

				samplelines.Add(element);
			}

			return new SampleViewConfigurationsElement {Samplelines = samplelines};
		}

		private SampleViewConfigurationItems CreateSampleViewConfigurationItems(SampleViewConfigurationsElement sampleViewConfigurationsElement, IBoilerIdentifier boilerIdentifier)
		{
			// A null view element yields null items rather than an empty collection.
			SampleViewConfigurationItems sampleViewConfigurationItems = null;
			if (sampleViewConfigurationsElement != null)
			{
				sampleViewConfigurationItems = new SampleViewConfigurationItems();
				foreach (SampleViewConfigurationElement sampleViewConfigurationElement in sampleViewConfigurationsElement.Samplelines)
				{
					DeviceIdentifier deviceIdentifier = null;
					// A null or empty Device falls back to the boiler's default device for the
					// sample model; otherwise the text written by DeviceIdentifier.ToString is
					// parsed back with FromString.
					if (sampleViewConfigurationElement.Device != null && sampleViewConfigurationElement.Device != string.Empty)
					{
						deviceIdentifier = DeviceIdentifier.FromString(sampleViewConfigurationElement.Device);
					}
					else
					{
						deviceIdentifier = boilerIdentifier.GetDefaultDevice(ModelIdentifier.SAMPLE);
					}

					bool visible = sampleViewConfigurationElement.Visible == "true";
					sampleViewConfigurationItems.Add(new SampleViewConfigurationItem(deviceIdentifier, (SampleType)sampleViewConfigurationElement.Group, sampleViewConfigurationElement.Index, visible));
				}
			}

			return sampleViewConfigurationItems;
		}
	}
}
