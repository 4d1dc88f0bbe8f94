using System.Collections.Generic;
using System.Xml.Serialization;

using Galdetor.Data;
using Galdetor.Model;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// One data model of a data file: the model type, the device it was read from, the sampling
	/// interval and its rows.
	/// </summary>
	public class DataModelElement
	{
		#region Fields
		private string modelType;
		private string deviceIdentifierText;
		private int samplingInterval;
		private bool samplingIntervalSpecified;
		private List<DataArrayElement> dataArray = new List<DataArrayElement>();
		#endregion

		#region Constructors
		/// <summary>
		/// A parameterless constructor is required by XmlSerializer.
		/// </summary>
		public DataModelElement()
		{
		}

		/// <summary>
		/// Copies every row of the model. Sample rows are keyed by file time and get their time as
		/// id ("2024-03-03T14:05:00.000"); the rows of other models get their key as a number.
		/// </summary>
		public DataModelElement(DataModel dataModel, int sampleTimeMilliSeconds)
		{
			this.modelType = dataModel.ModelIdentifier.Name;
			this.deviceIdentifierText = dataModel.DeviceIdentifier.ToString();
			this.samplingInterval = sampleTimeMilliSeconds;
			this.samplingIntervalSpecified = true;

			bool isSample = ModelIdentifier.SAMPLE.Equals(dataModel.ModelIdentifier);
			foreach (KeyValuePair<long, byte[]> row in dataModel.TableRows)
			{
				string id = isSample ? DateTimeHelper.ConvertDateTime(System.DateTime.FromFileTime(row.Key)) : row.Key.ToString();
				dataArray.Add(new DataArrayElement(id, row.Value));
			}
		}
		#endregion

		#region Public properties
		/// <summary>
		/// The name of the model identifier, for example "sample".
		/// </summary>
		[XmlAttribute("type")]
		public string ModelType
		{
			get
			{
				return modelType;
			}
			set
			{
				modelType = value;
			}
		}

		/// <summary>
		/// The device as DeviceIdentifier.ToString writes it, for example "PSU:0".
		/// </summary>
		[XmlAttribute("device")]
		public string DeviceIdentifierText
		{
			get
			{
				return deviceIdentifierText;
			}
			set
			{
				deviceIdentifierText = value;
			}
		}

		/// <summary>
		/// The sampling interval in milliseconds; written only when specified.
		/// </summary>
		[XmlAttribute("interval")]
		public int SamplingInterval
		{
			get
			{
				return samplingInterval;
			}
			set
			{
				samplingInterval = value;
				samplingIntervalSpecified = true;
			}
		}

		/// <summary>
		/// XmlSerializer sets this when the interval attribute is present and writes the attribute
		/// only when it is true.
		/// </summary>
		[XmlIgnore]
		public bool SamplingIntervalSpecified
		{
			get
			{
				return samplingIntervalSpecified;
			}
			set
			{
				samplingIntervalSpecified = value;
			}
		}

		[XmlElement("data")]
		public List<DataArrayElement> DataArray
		{
			get
			{
				return dataArray;
			}
			set
			{
				dataArray = value;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Throws when the device text is missing or unreadable.
		/// </summary>
		public DeviceIdentifier GetDeviceIdentifier()
		{
			return DeviceIdentifier.FromString(deviceIdentifierText);
		}

		public void AddRow(string id, byte[] data)
		{
			if (dataArray == null)
			{
				dataArray = new List<DataArrayElement>();
			}
			dataArray.Add(new DataArrayElement(id, data));
		}
		#endregion
	}
}
