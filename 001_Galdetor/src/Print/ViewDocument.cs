using System.Drawing;
using System.Drawing.Printing;

namespace Galdetor.Print
{
    /// <summary>
    /// Represents text that shall be printed in a single cell.
    /// </summary>
    /// <seealso cref="TextLine"/>
    public class TextCell
    {
        private string text;
        /// <summary>
        /// Column indexes the positions built from the document's ColumnSizes, so it must be below
        /// ColumnSizes.Length when printed.
        /// </summary>
        private int columnNr;

        /// <summary>
        /// Textual content of the cell
        /// </summary>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Column number in which this cell is meant to be printed.
        /// </summary>
        public int Column
        {
            get { return columnNr; }
        }

        /// <summary>
        /// Creates a cell object.
        /// </summary>
        /// <param name="text">Textual content of the cell.</param>
        /// <param name="columnNr">Zero-based column number in which this cell is meant to be printed.</param>
        public TextCell(string text, int columnNr)
        {
            this.text = text;
            this.columnNr = columnNr;
        }
    }

    /// <summary>
    /// Represents a line of text to be printed, containing one or more TextCells.
    /// </summary>
    /// <seealso cref="TextCell"/>
    public class TextLine
    {
        /// <summary>
        /// Cells of one line are drawn in array order at the same vertical position; cells sharing
        /// a column overlap.
        /// </summary>
        private TextCell[] textCells;

        /// <summary>
        /// An array of text cells to be printed on the same line.
        /// </summary>
        public TextCell[] TextCells
        {
            get { return textCells; }
        }

        /// <summary>
        /// Creates a text line object.
        /// </summary>
        /// <param name="textCells">An array of TextCells to be printed on the same line.</param>
        public TextLine(TextCell[] textCells)
        {
            this.textCells = textCells;
        }

        /// <summary>
        /// Creates a text line object with a single cell
        /// </summary>
        /// <param name="text">Text to be printed.</param>
        public TextLine(string text)
        {
            // A line built from plain text always lands in column 0, at the left margin.
            this.textCells = new TextCell[] { new TextCell(text, 0) };
        }
    }

    /// <summary>
    /// Represents a document containing image data to be printed.
    /// </summary>
    public class ViewDocument : PrintDocument
    {
        /// <summary>
        /// May be null; the print handler then draws nothing for the page.
        /// </summary>
        private Image viewImage;

        /// <summary>
        /// An image object containing the data to be printed.
        /// </summary>
        public Image ViewImage
        {
            get { return viewImage; }
        }

        /// <summary>
        /// Creates a ViewDocument object.
        /// </summary>
        /// <param name="viewImage">An image object containing the data to be printed.</param>
        public ViewDocument(Image viewImage)
        {
            this.viewImage = viewImage;
        }
    }
}
