/*
 * Prints each log call to the console as one line holding level, source name, local long time,
 * milliseconds and message.
 */
using System;
using System.Diagnostics;

namespace Galdetor.Framework.Log {

	public class ConsoleLogger : AbstractLogger {

		private string sourceName;

		public ConsoleLogger(string sourceName) {
			this.sourceName = sourceName;
			System.Diagnostics.Debug.AutoFlush = true;
		}

		protected override void Log(LogLevel logLevel, Object message, Exception exception) {
			DateTime now = DateTime.Now;
			// Milliseconds are not zero-padded, so 5 ms after the second prints as ":5".
			Console.WriteLine("{0}: {1}: {2}:{3} {4}", logLevel, sourceName, now.ToLongTimeString(), now.Millisecond, message);
		}
	}
}
