namespace Galdetor.Communication
{
    /// <summary>
    /// State of the connection with the boiler. NOT_CONNECTED is the default value.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// The port is closed, or the last command got no answer.
        /// </summary>
        NOT_CONNECTED,

        /// <summary>
        /// The last command was answered.
        /// </summary>
        CONNECTED,

        /// <summary>
        /// The port could not be opened (in use, no access, or not there).
        /// </summary>
        FAILED
    }
}
