/*
 * Holds the Data element of a spreadsheet cell for XmlSerializer, which writes Type as a
 * namespace-qualified attribute and Value as the element's text. CellElement's factory methods
 * build it with one of the type constants below.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The value of a spreadsheet cell: its type (String, Number or DateTime) and its text.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class CellDataElement
	{
		public const string StringType = "String";
		public const string NumberType = "Number";
		public const string DateTimeType = "DateTime";

		#region Fields
		private string type;
		private string value;
		#endregion

		#region Constructors
		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create the element when reading.
		/// </summary>
		public CellDataElement()
		{
		}

		public CellDataElement(string type, string value)
		{
			this.type = type;
			this.value = value;
		}
		#endregion

		#region Public properties
		[XmlAttribute("Type", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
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

		[XmlText()]
		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}
		#endregion
	}
}
