using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The font of a spreadsheet style.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class FontElement
	{
		#region Fields
		private int bold;
		#endregion

		/// <summary>
		/// 1 for bold, 0 for normal.
		/// </summary>
		[XmlAttribute("Bold", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public int Bold
		{
			get
			{
				return bold;
			}
			set
			{
				bold = value;
			}
		}
	}
}
