using System;

namespace Galdetor.Update
{
    /// <summary>
    /// Carries the message of an ApplicationUpdater event; null when the event has none.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        private string message;

        public MessageEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
    }
}
