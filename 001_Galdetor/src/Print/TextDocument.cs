/*
 * Holds text lines, column widths in percent and an 8-point Arial font for printing, plus paging
 * state that PrintTextDocument advances on each page.
 */
using System.Drawing;
using System.Drawing.Printing;

namespace Galdetor.Print
{
	public class TextDocument : PrintDocument
	{
		private Font font;
		private int pageNumber = 0;
		/// <summary>
		/// Index of the next line to print; PrintTextDocument resets it to 0 after drawing the last
		/// line.
		/// </summary>
		private int offset;
		private TextLine[] textLines;
		/// <summary>
		/// Widths in percent of the margin width; the last entry does not change where any column
		/// starts.
		/// </summary>
		private int[] columnSizes;
		
		public TextLine[] TextLines
		{
			get { return textLines; }
		}

		public int PageNumber
		{
			get { return pageNumber; }
			set { pageNumber = value; }
		}

		public int Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public Font Font
		{
			get { return font; }
		}

		public int[] ColumnSizes
		{
			get { return columnSizes; }
			set { columnSizes = value; }
		}
		
		public TextDocument(TextLine[] textLines, int[] columnSizes)
		{
			this.textLines = textLines;
			this.columnSizes = columnSizes;
			this.font = new Font("Arial", 8);
		}
	}
}
