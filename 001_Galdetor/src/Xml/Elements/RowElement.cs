using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// One row of a spreadsheet table: its cells from left to right.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class RowElement
	{
		#region Fields
		private List<CellElement> cells = new List<CellElement>();
		#endregion

		[XmlElement("Cell")]
		public List<CellElement> Cells
		{
			get
			{
				return cells;
			}
			set
			{
				cells = value;
			}
		}
	}
}
