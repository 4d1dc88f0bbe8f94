using System;

namespace Galdetor.Configuration
{
	/// <summary>
	/// The exception that is thrown when a component communicates with a configuration.
	/// </summary>
	public class ConfigurationException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationException"/> class with default property values.
		/// </summary>
		public ConfigurationException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">A String that describes the error. The content of message should be understandable to humans.</param>
		public ConfigurationException(string message) : base(message)
		{
		}

		/// <summary>
		/// Reuses the inner exception's message, so a null inner exception throws here.
		/// </summary>
		public ConfigurationException(Exception innerException) : base(innerException.Message, innerException)
		{
		}
	}
}
