namespace Galdetor.Framework.Log {
	/// <summary>
	/// The severity of a log message.
	/// </summary>
	public enum LogLevel {
		DEBUG,
		INFO,
		WARNING,
		ERROR
	}
}
