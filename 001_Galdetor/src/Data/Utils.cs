using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Galdetor.Data {
	/// <summary>
	/// Small helpers for logging bytes and reading texts.
	/// </summary>
	public static class Utils {
		/// <summary>
		/// The bytes as hexadecimal pairs, e.g. "0A 1F"; "null" for no data.
		/// </summary>
		public static string ToString(byte[] data) {
			if (null == data) {
				return "null";
			}
			return BitConverter.ToString(data).Replace('-', ' ');
		}

		/// <summary>
		/// The encoding named in the XML declaration of a text; UTF-8 when it names none.
		/// </summary>
		public static Encoding GetEncodingFromString(string xmlText) {
			Match match = Regex.Match(xmlText ?? String.Empty, "^\\s*<\\?xml[^>]*encoding\\s*=\\s*[\"']([^\"']+)[\"']");
			if (!match.Success || match.Groups[1].Value.Equals("utf-8", StringComparison.OrdinalIgnoreCase)) {
				return Encoding.UTF8;
			}
			return Encoding.GetEncoding(match.Groups[1].Value);
		}

		/// <summary>
		/// The encoding of a text file: from its byte order mark, else from its XML declaration.
		/// </summary>
		public static Encoding GetEncoding(string filePath) {
			byte[] start = new byte[200];
			int length;
			using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				length = stream.Read(start, 0, start.Length);
			}
			if (length >= 2 && ((start[0] == 0xFF && start[1] == 0xFE) || (start[0] == 0xFE && start[1] == 0xFF))) {
				return start[0] == 0xFF ? Encoding.Unicode : Encoding.BigEndianUnicode;
			}
			if (length >= 3 && start[0] == 0xEF && start[1] == 0xBB && start[2] == 0xBF) {
				return Encoding.UTF8;
			}
			return GetEncodingFromString(Encoding.ASCII.GetString(start, 0, length));
		}

		/// <summary>
		/// A number written in a file (invariant culture); the default when there is none or it
		/// does not parse.
		/// </summary>
		public static double ToDouble(string text, double defaultValue) {
			double value;
			if (Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
				return value;
			}
			return defaultValue;
		}

		/// <summary>
		/// A number as written in a file (invariant culture).
		/// </summary>
		public static string ToString(double value) {
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The user offset sent to a gateway; this build sets none (0), so none is sent.
		/// </summary>
		public static ushort getUserOffset() {
			return 0;
		}
	}
}
