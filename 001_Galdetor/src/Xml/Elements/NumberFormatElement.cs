using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The number format of a spreadsheet style, in Excel's format notation.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class NumberFormatElement
	{
		#region Fields
		private string format;
		#endregion

		[XmlAttribute("Format", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public string Format
		{
			get
			{
				return format;
			}
			set
			{
				format = value;
			}
		}
	}
}
