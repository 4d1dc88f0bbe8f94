using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Model;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The root of a data file: the model type of the file, a header of properties, the raw
	/// configurations (CANopen only), the data models with their rows and an optional message.
	/// </summary>
	[XmlRoot("datafile")]
	public class DataFileRootElement
	{
		#region Fields
		private string fileType;
		private DataFileHeaderElement fileHeader;
		private List<DataFileConfigurationElement> configurations;
		private List<DataModelElement> dataModels;
		private MessageModelElement messageModelElement;
		#endregion

		#region Constructors
		/// <summary>
		/// A parameterless constructor is required by XmlSerializer.
		/// </summary>
		public DataFileRootElement()
		{
		}

		/// <summary>
		/// The file type is the name of the model the file is about, for example "sample".
		/// </summary>
		public DataFileRootElement(ModelIdentifier modelIdentifier)
		{
			this.fileType = modelIdentifier.Name;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// The name of the model identifier of the file; ModelIdentifier.GetModelIdentifier reads it
		/// back.
		/// </summary>
		[XmlAttribute("type")]
		public string FileType
		{
			get
			{
				return fileType;
			}
			set
			{
				fileType = value;
			}
		}

		[XmlElement("header")]
		public DataFileHeaderElement FileHeader
		{
			get
			{
				return fileHeader;
			}
			set
			{
				fileHeader = value;
			}
		}

		/// <summary>
		/// Raw device configurations, one per device id; absent in most files.
		/// </summary>
		[XmlElement("configuration")]
		public List<DataFileConfigurationElement> Configurations
		{
			get
			{
				return configurations;
			}
			set
			{
				configurations = value;
			}
		}

		[XmlElement("datamodel")]
		public List<DataModelElement> DataModels
		{
			get
			{
				return dataModels;
			}
			set
			{
				dataModels = value;
			}
		}

		[XmlElement("message")]
		public MessageModelElement MessageModelElement
		{
			get
			{
				return messageModelElement;
			}
			set
			{
				messageModelElement = value;
			}
		}
		#endregion

		#region Public methods
		public void AddConfiguration(string id, string xmlConfiguration)
		{
			if (configurations == null)
			{
				configurations = new List<DataFileConfigurationElement>();
			}
			configurations.Add(new DataFileConfigurationElement(id, xmlConfiguration));
		}

		public void AddDataModelElement(DataModelElement dataModelElement)
		{
			if (dataModels == null)
			{
				dataModels = new List<DataModelElement>();
			}
			dataModels.Add(dataModelElement);
		}

		/// <summary>
		/// The data model elements of one model, in file order; an empty list when there are none.
		/// </summary>
		public List<DataModelElement> GetDataModelElements(ModelIdentifier modelIdentifier)
		{
			List<DataModelElement> result = new List<DataModelElement>();
			if (dataModels != null)
			{
				foreach (DataModelElement dataModelElement in dataModels)
				{
					if (modelIdentifier.EqualsName(dataModelElement.ModelType))
					{
						result.Add(dataModelElement);
					}
				}
			}
			return result;
		}

		public void RemoveDataModels(ModelIdentifier modelIdentifier)
		{
			if (dataModels != null)
			{
				dataModels.RemoveAll(element => modelIdentifier.EqualsName(element.ModelType));
			}
		}

		/// <summary>
		/// Null when the file holds no message.
		/// </summary>
		public MessageModel GetMessageModel()
		{
			if (messageModelElement == null)
			{
				return null;
			}
			return messageModelElement.ToMessageModel();
		}

		/// <summary>
		/// Builds one data model per data model element of the given model. Sample rows are keyed by
		/// the file time of their id; the rows of other models by their id as a number.
		/// </summary>
		public DataModel[] BuildDataModels(ModelIdentifier modelIdentifier)
		{
			List<DataModel> result = new List<DataModel>();
			foreach (DataModelElement dataModelElement in GetDataModelElements(modelIdentifier))
			{
				result.Add(BuildDataModel(modelIdentifier, dataModelElement, dataModelElement.GetDeviceIdentifier()));
			}
			return result.ToArray();
		}

		/// <summary>
		/// The boiler of the file, from the identification model (the discover model for CANopen)
		/// and the header's boiler type "protocol.manufacturer.code.parameterType" and name.
		/// </summary>
		public IBoilerIdentifier GetBoilerIdentifier(BoilerIdentifierBuilder boilerIdentifierBuilder)
		{
			List<DataModelElement> identificationElements = GetDataModelElements(ModelIdentifier.DISCOVER);
			ModelIdentifier identificationModelIdentifier = ModelIdentifier.DISCOVER;
			if (identificationElements.Count == 0)
			{
				identificationElements = GetDataModelElements(ModelIdentifier.IDENTIFICATION);
				identificationModelIdentifier = ModelIdentifier.IDENTIFICATION;
			}
			if (identificationElements.Count == 0)
			{
				throw new System.Xml.XmlException("The data file holds no identification.");
			}

			DataModelElement identificationElement = identificationElements[0];
			DeviceIdentifier deviceIdentifier = GetDeviceIdentifierOrNull(identificationElement.DeviceIdentifierText);
			if (deviceIdentifier == null)
			{
				deviceIdentifier = DeviceIdentifier.PSU;
			}
			DataModel identificationModel = BuildDataModel(identificationModelIdentifier, identificationElement, deviceIdentifier);

			string boilerTypeText = GetHeaderProperty("boiler.type");
			string boilerName = GetHeaderProperty("boiler.name");
			if (string.IsNullOrEmpty(boilerTypeText))
			{
				throw new System.Xml.XmlException("The data file holds no boiler type.");
			}

			if (boilerTypeText.Split('.')[0] == BoilerType.CANOPEN_PROTOCOL_NR.ToString())
			{
				return boilerIdentifierBuilder.CreateBoilerIdentifierFromCANDataFile(identificationModel, boilerTypeText, boilerName);
			}
			return boilerIdentifierBuilder.CreateBoilerIdentifier(identificationModel, boilerTypeText, boilerName);
		}

		/// <summary>
		/// Gives every data model element without a readable device the default device of the
		/// boiler for its model.
		/// </summary>
		public void ChangeDeviceIdentifiers(IBoilerIdentifier boilerIdentifier)
		{
			if (dataModels == null || boilerIdentifier == null)
			{
				return;
			}
			foreach (DataModelElement dataModelElement in dataModels)
			{
				if (GetDeviceIdentifierOrNull(dataModelElement.DeviceIdentifierText) == null)
				{
					ModelIdentifier modelIdentifier = ModelIdentifier.GetModelIdentifier(dataModelElement.ModelType);
					dataModelElement.DeviceIdentifierText = boilerIdentifier.GetDefaultDevice(modelIdentifier).ToString();
				}
			}
		}
		#endregion

		#region Private methods
		private string GetHeaderProperty(string name)
		{
			if (fileHeader == null || fileHeader.Properties == null)
			{
				return null;
			}
			return fileHeader.GetPropertyValue(name);
		}

		private static DeviceIdentifier GetDeviceIdentifierOrNull(string deviceIdentifierText)
		{
			if (string.IsNullOrEmpty(deviceIdentifierText))
			{
				return null;
			}
			try
			{
				return DeviceIdentifier.FromString(deviceIdentifierText);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static DataModel BuildDataModel(ModelIdentifier modelIdentifier, DataModelElement dataModelElement, DeviceIdentifier deviceIdentifier)
		{
			bool isSample = ModelIdentifier.SAMPLE.Equals(modelIdentifier);
			List<DataArrayElement> rows = dataModelElement.DataArray ?? new List<DataArrayElement>();

			DataModel dataModel;
			if (isSample)
			{
				// The file may hold more rows than the application keeps in memory; all are kept.
				int capacity = rows.Count;
				ApplicationModel applicationModel = ApplicationExpert.Instance.ApplicationModel;
				if (applicationModel != null && applicationModel.MaxSampleDataCapacity > capacity)
				{
					capacity = applicationModel.MaxSampleDataCapacity;
				}
				dataModel = new SampleModel(deviceIdentifier, capacity);
			}
			else
			{
				dataModel = new DataModel(modelIdentifier, deviceIdentifier);
			}

			foreach (DataArrayElement row in rows)
			{
				long rowId = isSample ? DateTimeHelper.ParseDateTimeString(row.Id).ToFileTime() : long.Parse(row.Id);
				dataModel.AddData(rowId, row.GetDataArray());
			}
			return dataModel;
		}
		#endregion
	}
}
