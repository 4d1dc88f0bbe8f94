/*
 * Defines an exception that adds no state of its own and only passes a message, and optionally a
 * causing exception, to Exception.
 */
namespace Galdetor.IO
{
    using System;

    public class BinaryFileReadException : Exception
    {
        public BinaryFileReadException(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// The cause becomes InnerException, so its own message and stack trace stay available to
        /// whoever catches this exception.
        /// </summary>
        public BinaryFileReadException(string errorMessage, Exception innerException): base(errorMessage, innerException)
        {
        }
    }
}
