using System;

namespace Galdetor.Data
{
	/// <summary>
	/// Dotted numeric versions such as "1", "2.3" or "1.0.12".
	/// </summary>
	public static class VersionTool
	{
		public enum ComparisonResult
		{
			Lower,
			Equal,
			Higher
		}

		/// <summary>
		/// How version compares with otherVersion, segment by segment as numbers ("1.10" is
		/// higher than "1.9"). Missing segments count as 0 ("1" equals "1.0"); a null, empty or
		/// non-numeric segment counts as 0 too.
		/// </summary>
		public static ComparisonResult CompareVersions(string version, string otherVersion)
		{
			string[] segments = (version ?? "0").Split('.');
			string[] otherSegments = (otherVersion ?? "0").Split('.');
			int count = Math.Max(segments.Length, otherSegments.Length);
			for (int i = 0; i < count; i++)
			{
				long segment = GetSegment(segments, i);
				long otherSegment = GetSegment(otherSegments, i);
				if (segment != otherSegment)
					return segment > otherSegment ? ComparisonResult.Higher : ComparisonResult.Lower;
			}
			return ComparisonResult.Equal;
		}

		/// <summary>
		/// Throws a FormatException unless the text is a dotted numeric version.
		/// </summary>
		public static void Validate(string version)
		{
			if (string.IsNullOrEmpty(version))
				throw new FormatException("No version given.");
			foreach (string segment in version.Split('.'))
			{
				uint number;
				if (!uint.TryParse(segment, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out number))
					throw new FormatException("Invalid version: " + version);
			}
		}

		private static long GetSegment(string[] segments, int index)
		{
			long number;
			if (index < segments.Length && long.TryParse(segments[index].Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number))
				return number;
			return 0;
		}
	}
}
