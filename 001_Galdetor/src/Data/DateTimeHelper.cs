using System;
using System.Globalization;

namespace Galdetor.Data {
	/// <summary>
	/// The date and time formats of the settings and the data files (culture independent).
	/// </summary>
	public static class DateTimeHelper {
		private const string DATE_FORMAT = "yyyy-MM-dd";
		private const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";

		/// <summary>
		/// DateTime.MinValue for an empty or unreadable text.
		/// </summary>
		public static DateTime ParseDateString(string text) {
			DateTime date;
			if (DateTime.TryParseExact(text, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) {
				return date;
			}
			return DateTime.MinValue;
		}

		public static string ConvertDate(DateTime date) {
			return date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		public static string ConvertDateTime(DateTime dateTime) {
			return dateTime.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
		}

		public static DateTime ParseDateTimeString(string text) {
			return DateTime.ParseExact(text, DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
		}
	}
}
