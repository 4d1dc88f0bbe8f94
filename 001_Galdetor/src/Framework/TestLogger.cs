/*
 * Appends timestamped lines to a log file named from the time the class is first used; one writer
 * stays open and is shared by all callers.
 */
using System;
using System.IO;

namespace Galdetor.Framework
{
	internal static class TestLogger
	{
		private static string filename = 
			"testlog_" + 
				DateTime.Now.Month + "_" +
				DateTime.Now.Day + "_" + 
				DateTime.Now.Year + "_" + 
				DateTime.Now.Hour + "_" +
				DateTime.Now.Minute + "_" +
				DateTime.Now.Second + 
			".log";
		private static TextWriter stream = new StreamWriter(filename);
		private static object stream_lock = new object();
		
		public static void Log(string text)
		{
			// The lock keeps lines from different threads whole, and the Flush writes each line
			// out at once.
			lock(stream_lock)
			{
				stream.WriteLine(DateTime.Now + " " + text);
				stream.Flush();
			}
		}
    }
}
