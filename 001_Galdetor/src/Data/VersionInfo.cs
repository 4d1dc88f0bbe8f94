using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Galdetor.Data
{
	/// <summary>
	/// The versions of installed contents (DeviceConfigurations, FieldTrialConfigurations,
	/// Languages, or the application by its product name), keyed by content name, as kept in a
	/// VersionInfo.xml file:
	/// <code>
	/// &lt;versioninfo&gt;
	///   &lt;property name="DeviceConfigurations" value="1.0" /&gt;
	/// &lt;/versioninfo&gt;
	/// </code>
	/// </summary>
	public class VersionInfo : Dictionary<string, string>
	{
		public VersionInfo()
		{
		}

		/// <summary>
		/// Reads a version file. A missing file throws FileNotFoundException and an unreadable one
		/// an IOException, so callers can treat both as "no versions installed".
		/// </summary>
		public VersionInfo(string path)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("Version file not found: " + path, path);
			try
			{
				XmlDocument document = new XmlDocument();
				document.Load(path);
				foreach (XmlNode node in document.DocumentElement.ChildNodes)
				{
					XmlElement property = node as XmlElement;
					if (property != null && property.Name == "property")
						this[property.GetAttribute("name")] = property.GetAttribute("value");
				}
			}
			catch (XmlException exception)
			{
				throw new IOException("Invalid version file: " + path, exception);
			}
		}

		/// <summary>
		/// The version of a content, or defaultValue when it is not listed.
		/// </summary>
		public string TryGetValue(string key, string defaultValue)
		{
			string value;
			return TryGetValue(key, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Writes the versions to a file, creating its folder when needed.
		/// </summary>
		public void Save(string path)
		{
			string directory = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = new UTF8Encoding(false);
			using (XmlWriter writer = XmlWriter.Create(path, settings))
			{
				writer.WriteStartElement("versioninfo");
				foreach (KeyValuePair<string, string> entry in this)
				{
					writer.WriteStartElement("property");
					writer.WriteAttributeString("name", entry.Key);
					writer.WriteAttributeString("value", entry.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}
	}
}
