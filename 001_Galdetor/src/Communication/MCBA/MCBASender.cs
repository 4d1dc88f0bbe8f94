/*
 * Derives from Sender without adding members; its constructor passes the question message and
 * timeout unchanged to the base constructor.
 */
namespace Galdetor.Communication.MCBA
{
    internal class MCBASender : Sender
    {
        public MCBASender(Message questionMessage, int timeout) : base(questionMessage, timeout)
        {
        }
    }
}
