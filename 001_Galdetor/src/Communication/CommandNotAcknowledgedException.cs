namespace Galdetor.Communication
{
    /// <summary>
    /// This exception is thrown if boiler rejects a command
    /// </summary>
    public class CommandNotAcknowledgedException : CommunicationException
    {
        /// <summary>
        /// Fixed message; carries no details of the rejected command.
        /// </summary>
        public CommandNotAcknowledgedException()
            : base("The command was not acknowledged.")
        {
        }
    }
}
