/*
 * An immutable pair of a severity level and message text, which FileLogger.Log(LogMessage) writes
 * with no exception.
 */
namespace Galdetor.Framework.Log {
	public class LogMessage {

		private LogLevel logLevel;
		private string message;

		public LogLevel LogLevel {
			get {
				return logLevel;
			}
			
		}

		public string Message {
			get {
				return message;
			}
		}

		public LogMessage(LogLevel logLevel, string message) {
			this.logLevel = logLevel;
			this.message = message;
		}
	}
}
