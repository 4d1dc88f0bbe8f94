/*
 * An exception that adds no members of its own; both constructors pass the message, and optionally
 * an inner cause, straight to Exception.
 */
using System;

namespace Galdetor.Communication
{
    public class CommunicationException : Exception
    {
        public CommunicationException( string message )
            : base( message )
        {
        }
        public CommunicationException( string message, Exception innerException )
            : base( message, innerException )
        {
        }
    }
}
