namespace Galdetor.Communication
{
    /// <summary>
    /// What every protocol's message factory offers to the generic receiver and controller: turning
    /// received bytes into a message, checking it, and closing a question with its checksum. The
    /// protocol-specific Create* methods are called on the typed factories.
    /// </summary>
    public interface IMessageFactory
    {
        /// <summary>
        /// Wraps bytes read from the port in the protocol's message type.
        /// </summary>
        Message CreateAnswerMessage(byte[] messageContent);

        /// <summary>
        /// True if the message is well formed for the protocol (framing, length and checksum).
        /// </summary>
        bool CheckMessage(Message message);

        /// <summary>
        /// True if the message's checksum or CRC is right.
        /// </summary>
        bool CheckMessageCrc(Message message);

        /// <summary>
        /// Computes the checksum or CRC of the message and stores it in its content.
        /// </summary>
        void SetMessageCrc(Message message);
    }
}
