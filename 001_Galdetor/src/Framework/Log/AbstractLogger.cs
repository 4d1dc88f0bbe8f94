using System;
using System.Diagnostics;

namespace Galdetor.Framework.Log {
	/// <summary>
	/// Logger interface. Contains logging methods.
	/// </summary>
	public abstract class AbstractLogger : ILog {

		/// <summary>
		/// Single sink for every public overload; exception is null for the one-argument forms, and
		/// implementations decide whether to use it.
		/// </summary>
		protected abstract void Log(LogLevel logLevel, object message, Exception exception);

		#region LogErrorFunctions

		/// <summary>
		/// Writes a message with severity Error.
		/// </summary>
		public void Error(object message) {
			// Each overload only fixes the level, so filtering and formatting live entirely in the
			// subclass.
			Log(Galdetor.Framework.Log.LogLevel.ERROR, message, null);
		}
		
		/// <summary>
		/// Writes a message and a corresponding exception with severity Error.
		/// </summary>
		public void Error(object message, Exception exception) {
			Log(Galdetor.Framework.Log.LogLevel.ERROR, message, exception);
		}

		#endregion

		#region LogWarningFunctions

		/// <summary>
		/// Writes a message with severity Warning.
		/// </summary>
		public void Warning(object message) {
			Log(Galdetor.Framework.Log.LogLevel.WARNING, message, null);
		}

		/// <summary>
		/// Writes a message and a corresponding exception with severity Warning.
		/// </summary>
		public void Warning(object message, Exception exception) {
			Log(Galdetor.Framework.Log.LogLevel.WARNING, message, exception);
		}

		#endregion

		#region LogInfoFunctions

		/// <summary>
		/// Writes a message with severity Info.
		/// </summary>
		public void Info(object message) {
			Log(Galdetor.Framework.Log.LogLevel.INFO, message, null);
		}

		/// <summary>
		/// Writes a message and a corresponding exception with severity Info.
		/// </summary>
		public void Info(object message, Exception exception) {
			Log(Galdetor.Framework.Log.LogLevel.INFO, message, exception);
		}
		#endregion

		#region LogDebugFunctions

		/// <summary>
		/// Writes a message with severity Debug.
		/// </summary>
		public void Debug(object message) {
			Log(Galdetor.Framework.Log.LogLevel.DEBUG, message, null);
		}

		/// <summary>
		/// Writes a message and a corresponding exception with severity debug
		/// </summary>
		public void Debug(object message, Exception exception) {
			Log(Galdetor.Framework.Log.LogLevel.DEBUG, message, exception);
		}

		#endregion
		
	}
}
