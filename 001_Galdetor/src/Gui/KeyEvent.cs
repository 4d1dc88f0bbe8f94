using System.Windows.Forms;

namespace Galdetor.Gui
{
    /// <summary>
    /// The argument of Property.KEYDOWN_EVENT: a key pressed in the main window, with the control
    /// it was pressed in.
    /// </summary>
    public class KeyEvent
    {
        private object sender;
        private KeyEventArgs eventArgs;

        public KeyEvent(object sender, KeyEventArgs eventArgs)
        {
            this.sender = sender;
            this.eventArgs = eventArgs;
        }

        public object Sender
        {
            get { return sender; }
        }

        public KeyEventArgs EventArgs
        {
            get { return eventArgs; }
        }
    }
}
