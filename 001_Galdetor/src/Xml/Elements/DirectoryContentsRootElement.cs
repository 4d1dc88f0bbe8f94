using System.Xml.Serialization;

namespace Galdetor.Xml.Elements
{
	/// <summary>
	/// The contents file of an update folder on the server: the names of the files to download,
	/// one per file element.
	/// </summary>
	[XmlRoot("contents")]
	public class DirectoryContentsRootElement
	{
		#region Fields
		private string[] fileNames;
		#endregion

		#region Public properties
		/// <summary>
		/// Empty, not null, when the contents file lists no files.
		/// </summary>
		[XmlElement("file")]
		public string[] FileNames
		{
			get
			{
				return fileNames ?? new string[0];
			}
			set
			{
				fileNames = value;
			}
		}
		#endregion
	}
}
