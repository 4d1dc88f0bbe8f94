using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Base of the windows that show a model of the boiler. ViewManager fills a view and then
    /// calls SetControls, each time the model is read, opened or the current device changes.
    /// </summary>
    public class DataView : Form
    {
        protected DataView()
        {
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Brings the controls of the view up to date with the cache (menus by user level, device
        /// selection, title). A null device means the current one.
        /// </summary>
        public virtual void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
        }
    }
}
