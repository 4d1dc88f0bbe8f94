namespace Galdetor.Data
{
	/// <summary>
	/// A data file chosen by the user or written by the program: its kind, its path and whether
	/// its contents are loaded (true) or still being written (false). Not to be confused with
	/// System.IO.FileInfo.
	/// </summary>
	public class FileInfo
	{
		private readonly FileType fileType;
		private readonly string fileName;
		private readonly bool loaded;

		/// <summary>
		/// The kind is taken from the extension; null when the name is no data file.
		/// </summary>
		public FileInfo(string fileName)
			: this(FileType.GetFileType(fileName), fileName, false)
		{
		}

		/// <summary>
		/// A file of a kind but without a name yet.
		/// </summary>
		public FileInfo(FileType fileType)
			: this(fileType, null, false)
		{
		}

		public FileInfo(FileType fileType, string fileName, bool loaded)
		{
			this.fileType = fileType;
			this.fileName = fileName;
			this.loaded = loaded;
		}

		public FileType FileType
		{
			get { return fileType; }
		}

		public string FileName
		{
			get { return fileName; }
		}

		public bool Loaded
		{
			get { return loaded; }
		}
	}
}
