using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// One worksheet of a spreadsheet: its name and its table.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.SpreadsheetNamespace)]
	public class WorksheetElement
	{
		/// <summary>
		/// Excel refuses sheet names longer than 31 characters or holding any of these characters.
		/// </summary>
		private const int MaxNameLength = 31;
		private const string InvalidNameCharacters = ":\\/?*[]";

		#region Fields
		private string name;
		private TableElement table;
		#endregion

		#region Public properties
		/// <summary>
		/// The name is made acceptable to Excel when set: characters it refuses become '_' and the
		/// name is cut to 31 characters.
		/// </summary>
		[XmlAttribute("Name", Namespace = WorkBookRootElement.SpreadsheetNamespace, Form = XmlSchemaForm.Qualified)]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = ToSheetName(value);
			}
		}

		[XmlElement("Table")]
		public TableElement Table
		{
			get
			{
				return table;
			}
			set
			{
				table = value;
			}
		}
		#endregion

		private static string ToSheetName(string text)
		{
			if (text == null)
			{
				return null;
			}
			StringBuilder sheetName = new StringBuilder();
			foreach (char c in text)
			{
				sheetName.Append(InvalidNameCharacters.IndexOf(c) >= 0 ? '_' : c);
			}
			if (sheetName.Length > MaxNameLength)
			{
				sheetName.Length = MaxNameLength;
			}
			return sheetName.ToString();
		}
	}
}
