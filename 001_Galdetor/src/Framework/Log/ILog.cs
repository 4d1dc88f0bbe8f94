/*
 * Declares logging at four severities, each taking a message object alone or with an exception;
 * ApplicationExpert creates a FileLogger for it when none was set.
 */
using System;

namespace Galdetor.Framework.Log {
	/// <summary>
	/// Logger interface. Contains logging methods.
	/// </summary>
	public interface ILog {
		void Error(object message);
		void Error(object message, Exception exception);
		void Warning(object message);
		void Warning(object message, Exception exception);
		void Info(object message);
		void Info(object message, Exception exception);
		void Debug(object message);
		void Debug(object message, Exception exception);
	}
}
