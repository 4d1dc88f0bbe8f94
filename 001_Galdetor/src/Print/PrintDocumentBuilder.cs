using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Print
{
    /// <summary>
    /// Builds the print documents of the program: a text document with the data of a view and an
    /// image document with a picture of a window. Both print through a PrinterHandler.
    /// </summary>
    public class PrintDocumentBuilder
    {
        /// <summary>
        /// Widths in percent of the four columns of a data line: code, name, value and unit.
        /// </summary>
        private static readonly int[] columnSizes = new int[] { 12, 50, 26, 12 };

        private LanguageDictionary languageDictionary;
        private PrinterHandler printerHandler = new PrinterHandler();

        public PrintDocumentBuilder(LanguageDictionary languageDictionary)
        {
            this.languageDictionary = languageDictionary;
        }

        /// <summary>
        /// A document that prints the image on one page, scaled to the margins. A picture wider
        /// than high is printed on a landscape page.
        /// </summary>
        public PrintDocument CreateImageDocument(Bitmap image)
        {
            ViewDocument document = new ViewDocument(image);
            document.DocumentName = System.Windows.Forms.Application.ProductName;
            document.DefaultPageSettings.Landscape = image.Width > image.Height;
            AddMonoPageScale(document);
            document.PrintPage += new PrintPageEventHandler(printerHandler.PrintViewDocument);
            return document;
        }

        /// <summary>
        /// A document with a header (program and version, date, boiler), the identification of the
        /// boiler and one line per item of the data: code, name, value and unit. Data with several
        /// rows (errors, failures) gets a block per row. Parameters are printed up to the user
        /// level, as the parameters view shows them, followed by the memo.
        /// </summary>
        public PrintDocument CreateDocument(DataPrint dataPrint)
        {
            List<TextLine> lines = new List<TextLine>();
            ApplicationModel applicationModel = dataPrint.ApplicationModel;
            IDataCollectionModel dataCollectionModel = dataPrint.DataCollectionModel;
            string title = languageDictionary.GetText(dataCollectionModel.ModelIdentifier);

            // header
            lines.Add(new TextLine(applicationModel.ApplicationName + " " + typeof(PrintDocumentBuilder).Assembly.GetName().Version));
            lines.Add(new TextLine(DateTime.Now.ToString("g")));
            lines.Add(new TextLine(dataPrint.BoilerIdentifier.BoilerName + " " + applicationModel.CurrentDeviceName));
            lines.Add(new TextLine(string.Empty));

            // identification
            if (dataPrint.IdentificationCollectionModel != null
                && !ModelIdentifier.IDENTIFICATION.Equals(dataCollectionModel.ModelIdentifier))
            {
                lines.Add(new TextLine(languageDictionary.GetText(DICTIONARY_TAG.TEXT_IDENTIFICATION)));
                AddIdentificationLines(lines, dataPrint);
                lines.Add(new TextLine(string.Empty));
            }

            // data
            lines.Add(new TextLine(title));
            if (ModelIdentifier.PARAMETER.Equals(dataCollectionModel.ModelIdentifier))
            {
                for (int i = 0; i < dataCollectionModel.ItemCount; i++)
                {
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(i);
                    if (item.GroupNumber >= (int)UserLevel.GUEST && item.GroupNumber <= (int)applicationModel.UserLevel)
                    {
                        lines.Add(CreateItemLine(item, item.RowId));
                    }
                }
            }
            else if (ModelIdentifier.IDENTIFICATION.Equals(dataCollectionModel.ModelIdentifier))
            {
                AddIdentificationLines(lines, dataPrint);
            }
            else if (dataCollectionModel.RowCount <= 1)
            {
                for (int i = 0; i < dataCollectionModel.ItemCount; i++)
                {
                    DataCollectionItem item = dataCollectionModel.GetDataCollectionItem(i);
                    lines.Add(CreateItemLine(item, item.RowId));
                }
            }
            else
            {
                for (int row = 0; row < dataCollectionModel.RowCount; row++)
                {
                    long rowId = dataCollectionModel.GetRowId(row);
                    lines.Add(new TextLine(string.Empty));
                    lines.Add(new TextLine(title + " " + (row + 1)));
                    for (int i = 0; i < dataCollectionModel.ItemCount; i++)
                    {
                        lines.Add(CreateItemLine(dataCollectionModel.GetDataCollectionItem(i), rowId));
                    }
                }
            }

            // memo
            if (dataPrint.MessageModel != null && !string.IsNullOrEmpty(dataPrint.MessageModel.Message))
            {
                lines.Add(new TextLine(string.Empty));
                lines.Add(new TextLine(languageDictionary.GetText(DICTIONARY_TAG.TEXT_MEMO)));
                foreach (string messageLine in dataPrint.MessageModel.Message.Replace("\r", string.Empty).Split('\n'))
                {
                    lines.Add(new TextLine(messageLine));
                }
            }

            TextDocument document = new TextDocument(lines.ToArray(), columnSizes);
            document.DocumentName = title;
            AddMonoPageScale(document);
            document.PrintPage += new PrintPageEventHandler(printerHandler.PrintTextDocument);
            return document;
        }

        /// <summary>
        /// The identification items of the current device (the default device when none is
        /// chosen), read from the row at the device's address as the identification view does.
        /// </summary>
        private void AddIdentificationLines(List<TextLine> lines, DataPrint dataPrint)
        {
            IDataCollectionModel identification = dataPrint.IdentificationCollectionModel;
            if (identification == null || identification.RowCount == 0)
            {
                lines.Add(new TextLine(languageDictionary.GetText(DICTIONARY_TAG.TEXT_NO_IDENTIFICATION)));
                return;
            }
            DeviceIdentifier device = dataPrint.ApplicationModel.CurrentDevice;
            if (device == null)
            {
                device = dataPrint.BoilerIdentifier.GetDefaultDevice(ModelIdentifier.IDENTIFICATION);
            }
            List<DataCollectionItem> items = device == null ? new List<DataCollectionItem>() : identification.GetDataCollectionItems(device.GetGroupNbr());
            if (items.Count > 0 && items[0].DataModel.GetData((long)device.Address) != null)
            {
                foreach (DataCollectionItem item in items)
                {
                    lines.Add(CreateItemLine(item, device.Address));
                }
            }
            else
            {
                for (int i = 0; i < identification.ItemCount; i++)
                {
                    DataCollectionItem item = identification.GetDataCollectionItem(i);
                    lines.Add(CreateItemLine(item, item.RowId));
                }
            }
        }

        /// <summary>
        /// Mono on Linux prints through a PostScript surface that draws in points (1/72 inch),
        /// while the page and margin bounds are in hundredths of an inch as on Windows; without
        /// this the pages come out 100/72 too large and cut off. Set before the printer handler
        /// draws, anew on every page.
        /// </summary>
        private static void AddMonoPageScale(PrintDocument document)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                document.PrintPage += delegate(object sender, PrintPageEventArgs eventArgs)
                {
                    eventArgs.Graphics.Transform = new System.Drawing.Drawing2D.Matrix(0.72f, 0f, 0f, 0.72f, 0f, 0f);
                };
            }
        }

        private TextLine CreateItemLine(DataCollectionItem item, long rowId)
        {
            string value;
            try
            {
                value = item.GetValueText(rowId);
            }
            catch (Exception)
            {
                // a row without data for this item prints an empty value
                value = string.Empty;
            }
            return new TextLine(new TextCell[] {
                new TextCell(item.ConfigurationItem.Code ?? string.Empty, 0),
                new TextCell(item.ConfigurationItem.Name ?? string.Empty, 1),
                new TextCell(value ?? string.Empty, 2),
                new TextCell(item.ConfigurationItem.Unit ?? string.Empty, 3) });
        }
    }
}
