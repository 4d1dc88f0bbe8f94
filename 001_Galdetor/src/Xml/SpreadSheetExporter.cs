/*
 * Exports a DataFile and a data collection as an XML spreadsheet workbook through XmlSerializer.
 * SerializeToWorkBook builds the whole WorkBookRootElement first and only then opens the target
 * file. That element holds document properties, styles, a Header worksheet of file and boiler
 * metadata, and a second worksheet of the collection's values. The Office spreadsheet namespaces
 * are registered on the serializer so the output uses the o, x, ss and html prefixes. The injected
 * language dictionary names the values sheet and is passed to its table.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Model;
using Galdetor.Xml.Elements;
using Galdetor.Language;

namespace Galdetor.Xml
{
	public class SpreadSheetExporter
	{
		private LanguageDictionary languageDictionary;

		public SpreadSheetExporter(LanguageDictionary languageDictionary)
		{
			this.languageDictionary = languageDictionary;
		}

		public void SerializeToWorkBook(DataFile sampleFile, IDataCollectionModel dataCollectionModel, string fileName)
		{
			XmlSerializerNamespaces xmlSerializerNamespaces = AddCustomNameSpace();

			// Building before File.Open means a failure while creating the sheets leaves an
			// existing file untouched; once opened with FileMode.Create the file is truncated.
			WorkBookRootElement workBookRootElement = CreateWorkBookElement(sampleFile, dataCollectionModel);

			using (StreamWriter streamWriter = new StreamWriter(File.Open(fileName, FileMode.Create)))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(WorkBookRootElement));
				xmlSerializer.Serialize(streamWriter, workBookRootElement, xmlSerializerNamespaces);
			}
		}

		private XmlSerializerNamespaces AddCustomNameSpace()
		{
			XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();

			xmlSerializerNamespaces.Add("o", "urn:schemas-microsoft-com:office:office");
			xmlSerializerNamespaces.Add("x", "urn:schemas-microsoft-com:office:excel");
			xmlSerializerNamespaces.Add("ss", "urn:schemas-microsoft-com:office:spreadsheet");
			xmlSerializerNamespaces.Add("html", "http://www.w3.org/TR/REC-html40");

			return xmlSerializerNamespaces;
		}

		private WorkBookRootElement CreateWorkBookElement(DataFile sampleFile, IDataCollectionModel dataCollectionModel)
		{
			WorkBookRootElement workBookRootElement = new WorkBookRootElement();
			workBookRootElement.SetDocumentProperties(sampleFile.ApplicationModel);
			workBookRootElement.SetStyles();

			// Exceptions while building either sheet are passed on to the caller, and no
			// workbook is written.
			workBookRootElement.Worksheet = new WorksheetElement[]
											{
												CreateHeaderWorksheet(sampleFile), 
												CreateValuesWorksheet(dataCollectionModel, sampleFile.BoilerIdentifier)
											};

			return workBookRootElement;
		}

		private WorksheetElement CreateHeaderWorksheet(DataFile sampleFile)
		{
			WorksheetElement worksheetElement = new WorksheetElement();
			worksheetElement.Name = "Header";
			worksheetElement.Table = new TableElement();
			// The Header sheet has a single column definition of fixed width 100 with auto-fit
			// turned off.
			worksheetElement.Table.Column = new ColumnElement();
			worksheetElement.Table.Column.AutoFitWidth = 0;
			worksheetElement.Table.Column.Width = 100;
			worksheetElement.Table.Column.Span = 1;

			// Each CreateHeaderTextRow call adds one key and value row, so the rows appear in
			// exactly this order.
			worksheetElement.Table.CreateHeaderTextRow("application.name", sampleFile.ApplicationModel.ApplicationName);
			worksheetElement.Table.CreateHeaderTextRow("application.version", sampleFile.ApplicationModel.ApplicationVersion);
			worksheetElement.Table.CreateHeaderTextRow("file.type", sampleFile.FileType.Extension);
			worksheetElement.Table.CreateHeaderTextRow("language.version", sampleFile.ApplicationModel.LanguageVersion);
			worksheetElement.Table.CreateHeaderTextRow("configuration.version", sampleFile.BoilerIdentifier.ConfigurationVersion);

			worksheetElement.Table.CreateHeaderTextRow("boiler.type", sampleFile.BoilerIdentifier.BoilerType.FileName);

			worksheetElement.Table.CreateHeaderTextRow("parameter.type", sampleFile.BoilerIdentifier.GetParameterTypeText());
			worksheetElement.Table.CreateHeaderTextRow("software.version", sampleFile.BoilerIdentifier.GetSoftwareVersionText());
			worksheetElement.Table.CreateHeaderTextRow("parameter.version", sampleFile.BoilerIdentifier.GetParameterVersionText());

			string df = sampleFile.BoilerIdentifier.GetBoilerConfigVersion1Text();
			string du = sampleFile.BoilerIdentifier.GetBoilerConfigVersion2Text();
			// The df and du rows are written only when their text is not null.
			if (df != null || df == string.Empty)
			{
				worksheetElement.Table.CreateHeaderTextRow("df", df);
			}

			if (du != null || du == string.Empty)
			{
				worksheetElement.Table.CreateHeaderTextRow("du", du);
			}

			return worksheetElement;
		}

		private WorksheetElement CreateValuesWorksheet(IDataCollectionModel dataCollectionModel, IBoilerIdentifier boilerIdentifier)
		{
			WorksheetElement worksheetElement = new WorksheetElement();
			// A sample collection is named by the date of its first row id, read as a Windows file
			// time and converted to local time in yyyy-MM-dd form. Any other model uses its
			// localized model name.
			if (ModelIdentifier.SAMPLE.Equals(dataCollectionModel.ModelIdentifier))
			{
				worksheetElement.Name = DateTime.FromFileTime(dataCollectionModel.GetRowId(0)).ToString("yyyy-MM-dd");
			}
			else
			{
				worksheetElement.Name = languageDictionary.GetText(dataCollectionModel.ModelIdentifier);
			}

			TableElement tableElement = new TableElement();
			// LoadValues fills the table from the collection, using the boiler identifier and
			// language dictionary it is given.
			tableElement.LoadValues(dataCollectionModel, boilerIdentifier, languageDictionary);

			worksheetElement.Table = tableElement;

			return worksheetElement;
		}
	}
}
