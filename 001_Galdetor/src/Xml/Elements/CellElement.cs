using System;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// One cell of a spreadsheet row: an optional style and its data.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class CellElement
	{
		#region Fields
		private string styleId;
		private CellDataElement data;
		#endregion

		#region Constructors
		/// <summary>
		/// A parameterless constructor is required by XmlSerializer.
		/// </summary>
		public CellElement()
		{
		}

		private CellElement(string type, string value, string styleId)
		{
			this.styleId = styleId;
			this.data = new CellDataElement(type, value);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Null (not written) for the default style.
		/// </summary>
		[XmlAttribute("StyleID", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public string StyleId
		{
			get
			{
				return styleId;
			}
			set
			{
				styleId = value;
			}
		}

		[XmlElement("Data")]
		public CellDataElement Data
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

		#region Factory methods
		/// <summary>
		/// A text cell; null text gives an empty cell.
		/// </summary>
		public static CellElement CreateText(string text, string styleId)
		{
			return new CellElement(CellDataElement.StringType, text ?? string.Empty, styleId);
		}

		/// <summary>
		/// A number cell, written culture independent as Excel expects.
		/// </summary>
		public static CellElement CreateNumber(double number)
		{
			return new CellElement(CellDataElement.NumberType, number.ToString("R", CultureInfo.InvariantCulture), null);
		}

		/// <summary>
		/// A date-time cell shown with the date-time style.
		/// </summary>
		public static CellElement CreateDateTime(DateTime dateTime)
		{
			return new CellElement(CellDataElement.DateTimeType, dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture), WorkBookRootElement.DateTimeStyleId);
		}

		/// <summary>
		/// A value as the program shows it: a number cell when the text is a number in the user's
		/// culture, otherwise a text cell.
		/// </summary>
		public static CellElement CreateValue(string valueText)
		{
			double number;
			if (valueText != null && double.TryParse(valueText, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
			{
				return CreateNumber(number);
			}
			return CreateText(valueText, null);
		}
		#endregion
	}
}
