using System.IO;

using Galdetor.Data;

namespace Galdetor.Xml
{
	/// <summary>
	/// Base of the XML readers: opens a file as text in the encoding it is written in.
	/// </summary>
	public class GaldetorXmlReader
	{
		public GaldetorXmlReader()
		{
		}

		/// <summary>
		/// Returns null when the file does not exist. The file is opened for reading while other
		/// processes may still write it; the caller closes the reader.
		/// </summary>
		protected TextReader GetXmlTextReader(string path)
		{
			if (!File.Exists(path))
			{
				return null;
			}

			return new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Utils.GetEncoding(path));
		}
	}
}
