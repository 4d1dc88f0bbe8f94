/*
 * Writes log messages as entries in the Windows Application event log under a source named after
 * the application, mapping the level to an entry type.
 */
using System;
using System.Diagnostics;

namespace Galdetor.Framework.Log {

	internal class EventLogger : AbstractLogger {

		string applicationName;


		public EventLogger(string applicationName) {
			// A missing source is registered in the Application log before any entry is written.
			if(!EventLog.SourceExists(applicationName)) {
				EventLog.CreateEventSource(applicationName, "Application");
			}
			this.applicationName = applicationName;
		}

		protected override void Log(LogLevel logLevel, object message, Exception exception) {

			// Failures are swallowed, including a null message and the DEBUG level, which
			// GetEventLogLevel rejects, so such calls write nothing.
			try {
				EventLog.WriteEntry(applicationName, message.ToString(), GetEventLogLevel(logLevel));
			} catch {
			}
		}

		private EventLogEntryType GetEventLogLevel(LogLevel logLevel) {
			switch(logLevel) {
				case LogLevel.ERROR:
					return EventLogEntryType.Error;
				case LogLevel.WARNING:
					return EventLogEntryType.Warning;
				case LogLevel.INFO:
					return EventLogEntryType.Information;
				default:
					throw new ArgumentException("EventLogger.Log(): invalid argument: LogLevel");
			}
		}
	}
}
