using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace Galdetor.Print
{
    /// <summary>
    /// Handles the processing of a print jobs.
    /// </summary>
    public class PrinterHandler
    {
        /// <summary>
        /// Holds no state; all paging progress lives on the TextDocument passed in as sender.
        /// </summary>
        public PrinterHandler()
        { }

        /// <summary>
        /// Event handler for the PrintDocument.PrintPage event, which is raised when a page is about to be printed.
        /// </summary>
        /// <param name="sender">PrintDocument object containing the the data to be printed in the TextLines property.</param>
        /// <param name="eventArgs">Print page event args containing printer settings, et aliter.</param>
        public void PrintTextDocument(object sender, PrintPageEventArgs eventArgs)
        {
            // sender must be a TextDocument; any other sender leaves document null, and the
            // exception that follows is wrapped by the catch below.
            TextDocument document = sender as TextDocument;

            try
            {
                Font normalFont = document.Font;
                float lineHeight = normalFont.GetHeight(eventArgs.Graphics);

                // Despite its name, this tracks the vertical position of the next line, starting
                // at the top margin.
                float currentXPos = eventArgs.MarginBounds.Top;
                // count the document page number
                document.PageNumber += 1;
                // A line is printed only if it fits fully above the bottom margin, and the loop
                // stops once Offset passes the last line. Offset carries over to the next
                // PrintPage call, so each page resumes where the previous one stopped.
                while (currentXPos + lineHeight < eventArgs.MarginBounds.Bottom &&
                        document.Offset <= document.TextLines.GetUpperBound(0))
                {
                    // cell.Column indexes this array, so every column used by a cell must be below
                    // ColumnSizes.Length; otherwise the out-of-range exception is wrapped below.
                    float[] columnXPositions = GetColumnXPositions(eventArgs.MarginBounds, document.ColumnSizes);
                    foreach (TextCell cell in document.TextLines[document.Offset].TextCells)
                    {
                        // yet another item to plot on screen
                        eventArgs.Graphics.DrawString(cell.Text, normalFont, Brushes.Black,
                                                          columnXPositions[cell.Column], currentXPos);
                    }
                    // get set for the next iteration
                    document.Offset++;
                    currentXPos += lineHeight;
                }

                // HasMorePages makes PrintDocument raise PrintPage again for the next page.
                // Resetting Offset after the last line lets the same document be printed again
                // from its start.
                if (document.Offset <= document.TextLines.GetUpperBound(0))
                {
                    // more text to print, restart this callback
                    eventArgs.HasMorePages = true;
                }
                else
                {
                    // reset now that we're done
                    document.Offset = 0;
                }
            }
            catch (Exception exc)
            {
                // Every failure, including a wrong sender or a bad column index, surfaces as this
                // wrapper with the cause as inner exception.
                throw new Exception("Could not print text document.", exc);
            }
        }
        
        /// <summary>
        /// Get an array of column x-positions in points, calcluated from the desired column widths in percent format.
        /// </summary>
        /// <param name="marginBounds">The margins for the printed page.</param>
        /// <param name="columnSizes">An array with the desired column widths in percent format.</param>
        /// <returns>An array of column x-positions in points.</returns>
        private float[] GetColumnXPositions(Rectangle marginBounds, int[] columnSizes)
        {
            // Returns one start position per column, all measured from the left margin. Example:
            // Left 50, Width 600 and sizes {20, 30, 50} give {50, 170, 350}. The last size only
            // counts toward the number of columns, and an empty array still yields the left margin
            // alone.
            List<float> positionList = new List<float>();

            // first column is at the beginning of the margin
            positionList.Add(marginBounds.Left); 

            // measure the x-position for the columns except the last one
            for (int i = 0; i < (columnSizes.Length - 1); i++)
            {
                float columnWidthInPoints = marginBounds.Width * (columnSizes[i] / 100.0f);
                // positionList[i] is the start of column i, so each start is the previous start
                // plus that column's width.
                positionList.Add(columnWidthInPoints + positionList[i]);
            }
            return positionList.ToArray();
        }
        
        /// <summary>
        /// Event handler for the PrintDocument.PrintPage event, which is raised when a page is about to be printed.
        /// </summary>
        /// <param name="sender">PrintDocument object containing the the image to be printed in the ViewImage property.</param>
        /// <param name="eventArgs">Print page event args containing printer settings, et aliter.</param>
        public void PrintViewDocument(object sender, PrintPageEventArgs eventArgs)
        {
            // sender must be a ViewDocument; a null image leaves the page blank.
            ViewDocument document = (sender as ViewDocument);
            if (null != document.ViewImage)
            {
                // retrieve the image from the print document
                Image documentImage = document.ViewImage;

                // preserve a margin around the image with a default margin with and a minimum margin
                int imageMarginLeft = eventArgs.MarginBounds.X;
                int imageMarginTop = eventArgs.MarginBounds.Y;

                // initial image dimensions
                int documentPrintWidth = documentImage.Width;
                // The scaling compares the image-to-margin ratio of width and height and fits the
                // tighter side exactly, keeping the aspect ratio; smaller images are enlarged too.
                // Example: a 1200x600 image in 600x800 margins gives 2 > 0.75, so it prints at
                // 600x300.
                int documentPrintHeight = documentImage.Height;

                // check the image aspect ratios
                if (((float)documentPrintWidth / eventArgs.MarginBounds.Width) > ((float)documentPrintHeight / eventArgs.MarginBounds.Height))
                {
                    // image width has to be resized, width is maximum allowed
                    documentPrintWidth = eventArgs.MarginBounds.Width;

                    // calculate a new height
                    float resizeRatio = (float)eventArgs.MarginBounds.Width / (float)documentImage.Width;
                    // Truncating to int may shorten the scaled side by less than one unit.
                    documentPrintHeight = (int)(document.ViewImage.Height * resizeRatio);
                }
                else
                {
                    // image height has to be resized, set the height to maximum allowed
                    documentPrintHeight = eventArgs.MarginBounds.Height;

                    // calculate a new width
                    float resizeRatio = (float)eventArgs.MarginBounds.Height / (float)documentImage.Height;
                    documentPrintWidth = (int)(documentImage.Width * resizeRatio);
                }

                // create a new margin bounds for the resized image
                Rectangle imageMarginBounds = new Rectangle(imageMarginLeft, imageMarginTop, documentPrintWidth, documentPrintHeight);

                // draw the image
                eventArgs.Graphics.DrawImage(documentImage, imageMarginBounds,
                                             0, 0, documentImage.Width, documentImage.Height, GraphicsUnit.Pixel);
            }
        }
    }
}
