using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The width of the columns of a spreadsheet table. Span is the number of columns after the
	/// first one that share the width.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class ColumnElement
	{
		#region Fields
		private int autoFitWidth;
		private double width;
		private int span;
		#endregion

		#region Public properties
		/// <summary>
		/// 1 lets Excel fit the width to the values, 0 keeps Width.
		/// </summary>
		[XmlAttribute("AutoFitWidth", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public int AutoFitWidth
		{
			get
			{
				return autoFitWidth;
			}
			set
			{
				autoFitWidth = value;
			}
		}

		/// <summary>
		/// The width in points.
		/// </summary>
		[XmlAttribute("Width", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public double Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		[XmlAttribute("Span", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public int Span
		{
			get
			{
				return span;
			}
			set
			{
				span = value;
			}
		}
		#endregion
	}
}
