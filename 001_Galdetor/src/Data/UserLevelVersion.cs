using System;

namespace Galdetor.Data {
	/// <summary>
	/// Which user level scheme a device's configuration follows.
	/// </summary>
	public static class UserLevelVersion {
		public enum VERSION {
			Default,
			Normal,
			Extended
		}

		/// <summary>
		/// The version named by a configuration property; Default when it names none.
		/// </summary>
		public static VERSION getByValue(string value) {
			foreach (VERSION version in Enum.GetValues(typeof(VERSION))) {
				if (String.Equals(version.ToString(), value, StringComparison.OrdinalIgnoreCase) || value == ((int)version).ToString()) {
					return version;
				}
			}
			return VERSION.Default;
		}
	}
}
