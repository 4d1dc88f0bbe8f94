using System.Windows.Forms;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Passes the keys pressed in the top-level form on to the listeners of
    /// Property.KEYDOWN_EVENT (the chart scrolls and zooms with them).
    /// </summary>
    public class KeyEventManager
    {
        private PropertyService propertyService;
        private Form topLevelControl;

        public KeyEventManager(PropertyService propertyService)
        {
            this.propertyService = propertyService;
        }

        /// <summary>
        /// The form sees the keys before its controls do; a form set earlier is let go.
        /// </summary>
        public void SetTopLevelControl(Form topLevelControl)
        {
            if (this.topLevelControl != null)
            {
                this.topLevelControl.KeyDown -= new KeyEventHandler(topLevelControl_KeyDown);
            }
            this.topLevelControl = topLevelControl;
            if (topLevelControl != null)
            {
                topLevelControl.KeyPreview = true;
                topLevelControl.KeyDown += new KeyEventHandler(topLevelControl_KeyDown);
            }
        }

        private void topLevelControl_KeyDown(object sender, KeyEventArgs e)
        {
            propertyService.NotifyPropertyListeners(Property.KEYDOWN_EVENT, new KeyEvent(sender, e));
        }
    }
}
