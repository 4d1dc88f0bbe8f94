using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// A cell style of a spreadsheet, referred to by its id from the cells.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class StyleElement
	{
		#region Fields
		private string id;
		private string name;
		private FontElement font;
		private NumberFormatElement numberFormat;
		#endregion

		#region Constructors
		/// <summary>
		/// A parameterless constructor is required by XmlSerializer.
		/// </summary>
		public StyleElement()
		{
		}

		public StyleElement(string id, string name)
		{
			this.id = id;
			this.name = name;
		}
		#endregion

		#region Public properties
		[XmlAttribute("ID", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public string ID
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

		/// <summary>
		/// Only the default style has a name; null is not written.
		/// </summary>
		[XmlAttribute("Name", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[XmlElement("Font")]
		public FontElement Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
			}
		}

		[XmlElement("NumberFormat")]
		public NumberFormatElement NumberFormat
		{
			get
			{
				return numberFormat;
			}
			set
			{
				numberFormat = value;
			}
		}
		#endregion
	}
}
