using System;
using System.Text;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// One row of a data model: its id and its bytes as hexadecimal text ("0A1F..."). A row without
	/// data has no text.
	/// </summary>
	public class DataArrayElement
	{
		#region Fields
		private string id;
		private string data;
		#endregion

		#region Constructors
		/// <summary>
		/// A parameterless constructor is required by XmlSerializer.
		/// </summary>
		public DataArrayElement()
		{
		}

		public DataArrayElement(string id, byte[] data)
		{
			this.id = id;
			this.data = ToHexText(data);
		}
		#endregion

		#region Public properties
		[XmlAttribute("id")]
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		[XmlText()]
		public string Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// The row's bytes; null when the row has no data. Throws FormatException for text that is
		/// not hexadecimal pairs.
		/// </summary>
		public byte[] GetDataArray()
		{
			if (string.IsNullOrEmpty(data))
			{
				return null;
			}
			string text = data.Trim();
			if (text.Length % 2 != 0)
			{
				throw new FormatException("Row " + id + " holds an odd number of hexadecimal digits.");
			}
			byte[] result = new byte[text.Length / 2];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
			}
			return result;
		}
		#endregion

		private static string ToHexText(byte[] bytes)
		{
			if (bytes == null)
			{
				return null;
			}
			StringBuilder text = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
			{
				text.Append(b.ToString("X2"));
			}
			return text.ToString();
		}
	}
}
