using System.Collections.Generic;
using System.Xml.Serialization;

using Galdetor.Data;
using Galdetor.Model;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The header of a data file: named properties telling which application, languages,
	/// configuration and boiler the data was recorded with.
	/// </summary>
	public class DataFileHeaderElement : PropertiesElement
	{
		#region Constructors
		/// <summary>
		/// Starts with an empty list, so GetPropertyValue works on a header read without properties.
		/// </summary>
		public DataFileHeaderElement()
		{
			properties = new List<PropertyElement>();
		}

		/// <summary>
		/// The same keys the spreadsheet header sheet shows. Texts the boiler does not give (null)
		/// are left out. The model is the root's file type and is not repeated here.
		/// </summary>
		public DataFileHeaderElement(FileType fileType, ModelIdentifier modelIdentifier, ApplicationModel applicationModel, IBoilerIdentifier boilerIdentifier)
			: this()
		{
			AddProperty("application.name", applicationModel.ApplicationName);
			AddProperty("application.version", applicationModel.ApplicationVersion);
			AddProperty("file.type", fileType.Extension);
			AddProperty("language.version", applicationModel.LanguageVersion);
			if (boilerIdentifier != null)
			{
				BoilerType boilerType = boilerIdentifier.BoilerType;
				AddProperty("configuration.version", boilerIdentifier.ConfigurationVersion);
				AddProperty("boiler.type", string.Format("{0}.{1}.{2}.{3}", boilerType.ProtocolNumber, boilerType.ManufacturerNr, boilerType.BoilerCode, boilerType.ParameterType));
				AddProperty("boiler.name", boilerIdentifier.BoilerName);
				AddProperty("parameter.type", boilerIdentifier.GetParameterTypeText());
				AddProperty("software.version", boilerIdentifier.GetSoftwareVersionText());
				AddProperty("parameter.version", boilerIdentifier.GetParameterVersionText());
				AddProperty("df", boilerIdentifier.GetBoilerConfigVersion1Text());
				AddProperty("du", boilerIdentifier.GetBoilerConfigVersion2Text());
			}
		}
		#endregion

		#region Public properties
		/// <summary>
		/// The version of the application that wrote the file; null when the header lacks it.
		/// </summary>
		[XmlIgnore]
		public string ApplicationVersion
		{
			get
			{
				return GetPropertyValue("application.version");
			}
		}
		#endregion

		private void AddProperty(string name, string value)
		{
			if (value != null)
			{
				properties.Add(new PropertyElement(name, value));
			}
		}
	}
}
