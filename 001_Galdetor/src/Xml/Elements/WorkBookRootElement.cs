using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Galdetor.Model;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The root of an XML spreadsheet (the Excel 2003 "XML Spreadsheet" format): document
	/// properties, the cell styles and the worksheets.
	/// </summary>
	[XmlRoot("Workbook", Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class WorkBookRootElement
	{
		/// <summary>
		/// The namespace of the spreadsheet elements and of their "ss:" attributes.
		/// </summary>
		public const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

		/// <summary>
		/// The namespace of the document properties ("o:").
		/// </summary>
		public const string OfficeNamespace = "urn:schemas-microsoft-com:office:office";

		/// <summary>
		/// Style ids used by the cells: bold header texts and date-time values.
		/// </summary>
		public const string HeaderStyleId = "Header";
		public const string DateTimeStyleId = "DateTime";

		#region Fields
		private DocumentPropertiesElement documentProperties;
		private List<StyleElement> styles;
		private WorksheetElement[] worksheet;
		#endregion

		#region Public properties
		[XmlElement("DocumentProperties", Namespace = OfficeNamespace)]
		public DocumentPropertiesElement DocumentProperties
		{
			get
			{
				return documentProperties;
			}
			set
			{
				documentProperties = value;
			}
		}

		[XmlArray("Styles")]
		[XmlArrayItem("Style")]
		public List<StyleElement> Styles
		{
			get
			{
				return styles;
			}
			set
			{
				styles = value;
			}
		}

		[XmlElement("Worksheet")]
		public WorksheetElement[] Worksheet
		{
			get
			{
				return worksheet;
			}
			set
			{
				worksheet = value;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// The application is the author; the creation time is now.
		/// </summary>
		public void SetDocumentProperties(ApplicationModel applicationModel)
		{
			documentProperties = new DocumentPropertiesElement();
			documentProperties.Author = applicationModel.ApplicationName;
			documentProperties.Created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The default style, a bold style for header texts and a date-time style for sample times.
		/// </summary>
		public void SetStyles()
		{
			styles = new List<StyleElement>();
			styles.Add(new StyleElement("Default", "Normal"));

			StyleElement headerStyle = new StyleElement(HeaderStyleId, null);
			headerStyle.Font = new FontElement();
			headerStyle.Font.Bold = 1;
			styles.Add(headerStyle);

			StyleElement dateTimeStyle = new StyleElement(DateTimeStyleId, null);
			dateTimeStyle.NumberFormat = new NumberFormatElement();
			dateTimeStyle.NumberFormat.Format = "yyyy\\-mm\\-dd\\ hh:mm:ss";
			styles.Add(dateTimeStyle);
		}
		#endregion
	}
}
