using System;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements.CANopenConfigurationElements
{
	/// <summary>
	/// One CANopen object read or written by SDO: index and subindex, data type, where its value
	/// goes in the model data and the user levels that may read and write it.
	/// </summary>
	[Serializable]
	public class CANopenSDOelement
	{
		#region Fields
		private string index;
		private byte subIndex;
		private string type;
		private int byteIndex;
		private ushort length;
		private string objectType;
		private byte maxCount;
		private uint readlevel;
		private uint writelevel;
		#endregion

		#region Public properties
		/// <summary>
		/// The object index as bare hexadecimal text, for example "1018" (no "0x").
		/// </summary>
		[XmlAttribute("index")]
		public string Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}

		[XmlAttribute("subindex")]
		public byte SubIndex
		{
			get
			{
				return subIndex;
			}
			set
			{
				subIndex = value;
			}
		}

		/// <summary>
		/// A CANopen data type name such as UINT16 or VISIBLESTRING.
		/// </summary>
		[XmlAttribute("type")]
		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		[XmlAttribute("byte")]
		public int ByteIndex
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

		/// <summary>
		/// 0, the default, means the size follows from the data type.
		/// </summary>
		[XmlAttribute("length")]
		public ushort Length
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
		/// ARRAY, RECORD or VARIABLE; null when not given.
		/// </summary>
		[XmlAttribute("object")]
		public string Object
		{
			get
			{
				return objectType;
			}
			set
			{
				objectType = value;
			}
		}

		/// <summary>
		/// The number of entries of an array object.
		/// </summary>
		[XmlAttribute("maxcount")]
		public byte MaxCount
		{
			get
			{
				return maxCount;
			}
			set
			{
				maxCount = value;
			}
		}

		[XmlAttribute("readlevel")]
		public uint Readlevel
		{
			get
			{
				return readlevel;
			}
			set
			{
				readlevel = value;
			}
		}

		[XmlAttribute("writelevel")]
		public uint Writelevel
		{
			get
			{
				return writelevel;
			}
			set
			{
				writelevel = value;
			}
		}
		#endregion
	}
}
