using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// One datapoint of a Siemens BSB boiler: its object number (or physical address), its data
	/// type and the byte in the model where its value goes.
	/// </summary>
	[Serializable]
	public class SiemensBSBDatapointElement
	{
		#region Fields
		private ushort objectNumber;
		private uint physicalAddress;
		private string dataType;
		private uint length;
		private uint byteIndex;
		#endregion

		#region Public properties
		[XmlAttribute("objectnr")]
		public ushort ObjectNumber
		{
			get
			{
				return objectNumber;
			}
			set
			{
				objectNumber = value;
			}
		}

		/// <summary>
		/// 0, the default, means the datapoint is addressed by its object number.
		/// </summary>
		[XmlAttribute("physicaladdress")]
		public uint PhysicalAddress
		{
			get
			{
				return physicalAddress;
			}
			set
			{
				physicalAddress = value;
			}
		}

		/// <summary>
		/// A data type name of the protocol (for example VALI), or LBLOCK for a block of Length
		/// bytes.
		/// </summary>
		[XmlAttribute("datatype")]
		public string DataType
		{
			get
			{
				return dataType;
			}
			set
			{
				dataType = value;
			}
		}

		/// <summary>
		/// The size of an LBLOCK datapoint; other data types take their size from the type.
		/// </summary>
		[XmlAttribute("length")]
		public uint Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		/// <summary>
		/// The byte offset of the value in the model data.
		/// </summary>
		[XmlAttribute("byte")]
		public uint Byte
		{
			get
			{
				return byteIndex;
			}
			set
			{
				byteIndex = value;
			}
		}
		#endregion
	}
}
