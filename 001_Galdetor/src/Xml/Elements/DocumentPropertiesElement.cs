using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The document properties of a spreadsheet: who made it and when.
	/// </summary>
	[XmlType(Namespace = WorkBookRootElement.OfficeNamespace)]
	public class DocumentPropertiesElement
	{
		#region Fields
		private string author;
		private string created;
		#endregion

		#region Public properties
		[XmlElement("Author")]
		public string Author
		{
			get
			{
				return author;
			}
			set
			{
				author = value;
			}
		}

		/// <summary>
		/// UTC time as "yyyy-MM-ddTHH:mm:ssZ".
		/// </summary>
		[XmlElement("Created")]
		public string Created
		{
			get
			{
				return created;
			}
			set
			{
				created = value;
			}
		}
		#endregion
	}
}
