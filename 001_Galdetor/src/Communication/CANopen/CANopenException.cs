namespace Galdetor.Communication.CANopen
{
    /// <summary>
    /// A CANopen session failure that is not a transport error: no free channel, or the log-in did
    /// not reach the requested user level. Being a CommunicationException, it is handled as a
    /// failed exchange wherever it is not caught on its own.
    /// </summary>
    public class CANopenException : CommunicationException
    {
        public CANopenException(string message)
            : base(message)
        {
        }
    }
}
