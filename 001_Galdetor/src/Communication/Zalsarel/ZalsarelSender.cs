/*
 * Defines a Sender subtype with no behaviour of its own; its constructor passes the question
 * message and timeout unchanged to Sender.
 */
namespace Galdetor.Communication.Zalsarel
{
    class ZalsarelSender : Sender
    {
        #region Constructors

        public ZalsarelSender(Message questionMessage, int timeout) : base(questionMessage, timeout)
        {
        }

        #endregion
    }
}
