/*
 * Shows the selected device's status and sub-status, the connection port and a drop-down of the
 * boiler's devices as four items in a supplied status strip, all driven by property events.
 * LateInitialize must run before any event arrives: it supplies the model cache and language
 * dictionary and registers for connection, boiler-state and discovery events. Each event updates
 * the stored connection or state model, and then UpdateLabels redraws the text from them.
 * ChangeBoilerStateModel rebuilds the device menu when needed. Picking a menu item writes the
 * chosen device into the application model and pushes it back through the cache.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galdetor.Communication;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;
using Galdetor.Service;

namespace Galdetor.Gui.Component
{
    /// <summary>
    /// Everything visible comes from the four items this class adds to the supplied StatusStrip.
    /// </summary>
    public class BoilerConnectionStatusBarControl : Control, IPropertyListener
    {
        /// <summary>
        /// Maps each device menu item to the device it selects. Its values also act as the set of
        /// listed devices when deciding whether the menu must be rebuilt.
        /// </summary>
        private readonly Dictionary<ToolStripMenuItem, DeviceIdentifier> deviceMenuDictionary = new Dictionary<ToolStripMenuItem, DeviceIdentifier>();
        /// <summary>
        /// Kept as a single delegate instance so that ClearDevicesMenu can unsubscribe exactly the
        /// handler that ChangeDevicesMenu subscribed.
        /// </summary>
        private readonly EventHandler deviceMenuClickHandler;
        private readonly StatusStrip statusStrip;

        private ToolStripStatusLabel connectionStatusBarLabel;
        private ToolStripDropDownButton deviceDropDownButton;
        private LanguageDictionary languageDictionary;
        private IModelCache modelCache;
        private BoilerStateModel boilerStateModel;
        /// <summary>
        /// Last Connection received with CONNECTION_STATE. It is null before the first event or
        /// when the argument is not a Connection.
        /// </summary>
        private Connection storedConnection;
        private ToolStripStatusLabel stateStatusBarLabel;
        private ToolStripStatusLabel subStateStatusBarLabel;

        public BoilerConnectionStatusBarControl(Control parent, StatusStrip statusStrip) : base(parent, "BoilerConnectionStatusBarControl")
        {
            // Assigned before InitializeComponent, because that method adds the status items to
            // this strip.
            this.statusStrip = statusStrip;
            deviceMenuClickHandler = new EventHandler(deviceMenuItem_Click);
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before property events reach the control. The label and menu code
        /// dereference modelCache and languageDictionary, and any exception there is swallowed by
        /// OnPropertyEvent, so the labels would just stay stale.
        /// </summary>
        public void LateInitialize(LanguageDictionary languageDictionary, IModelCache modelCache, PropertyService propertyService)
        {
            this.languageDictionary = languageDictionary;
            this.modelCache = modelCache;
            propertyService.RegisterPropertyListener(this, Property.CONNECTION_STATE);
            propertyService.RegisterPropertyListener(this, Property.BOILER_STATE);
            propertyService.RegisterPropertyListener(this, Property.DISCOVER_BOILER);
        }

        /// <summary>
        /// Has three cases: no boiler identifier clears the menu and labels; a state model with a
        /// configured boiler shows the current device; anything else shows either a communication
        /// error or nothing. The port label is then set on its own, whatever case applied.
        /// </summary>
        private void UpdateLabels()
        {
            var applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
            var boilerModel = modelCache.BoilerIdentifier;
            if (boilerModel == null)
            {
                Clear();
            }
            else if (boilerStateModel != null && boilerModel.HasConfiguration) // legitimate boiler state model
            {
                if (null == applicationModel.CurrentDevice)
                {
                    // Falls back to the boiler's default device so that ReadBoilerStateModel has a
                    // device to look up.
                    applicationModel.CurrentDevice = boilerModel.GetDefaultDevice(ModelIdentifier.SAMPLE);
                }
                ReadBoilerStateModel();
            }
            else // no boiler state , probably not connected
            {
                // A known port whose state is not CONNECTED is reported as a communication error.
                // With no connection or no port yet, both labels are left empty.
                if (storedConnection != null && storedConnection.PortName != null && ConnectionState.CONNECTED != storedConnection.State)
                {
                    stateStatusBarLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_COMMUNICATION_ERROR);
                    subStateStatusBarLabel.Text = string.Empty;
                }
                else
                {
                    stateStatusBarLabel.Text = string.Empty;
                    subStateStatusBarLabel.Text = string.Empty;
                }
            }
            if (storedConnection != null && storedConnection.PortName != null)
            {
                // While the port is disconnected, the label keeps showing its name but is
                // disabled.
                connectionStatusBarLabel.Enabled = ConnectionState.CONNECTED == storedConnection.State;
                connectionStatusBarLabel.Text = storedConnection.PortName;
            }
            else
            {
                connectionStatusBarLabel.Text = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds the menu on the first model, or when the new model has a device not yet listed.
        /// Example: with devices A and B listed, a model with A, B and C rebuilds the menu, but a
        /// model with only A does not. A null model clears the menu and labels.
        /// </summary>
        private void ChangeBoilerStateModel(BoilerStateModel newBoilerStateModel)
        {
            if (newBoilerStateModel != null)
            {
                if (boilerStateModel == null)
                {
                    boilerStateModel = newBoilerStateModel;
                    ChangeDevicesMenu(newBoilerStateModel, modelCache.BoilerIdentifier);
                }
                else // boilerStateModel != null
                {
                    foreach (var deviceStateModel in newBoilerStateModel.DeviceStateModels)
                    {
                        if (!deviceMenuDictionary.ContainsValue(deviceStateModel.DeviceIdentifier))
                        {
                            ChangeDevicesMenu(newBoilerStateModel, modelCache.BoilerIdentifier);
                            // One rebuild lists every device of the new model, so the loop stops
                            // at the first missing device.
                            break;
                        }
                    }
                }
            }
            else // newBoilerStateModel == null
            {
                Clear();
            }
            // Stored in every branch, including null, so that UpdateLabels takes the
            // not-configured path after a clear.
            boilerStateModel = newBoilerStateModel;
        }

        /// <summary>
        /// Needs a non-null boilerStateModel and a CurrentDevice that the model can resolve. The
        /// button shows "address name", and the two labels show the device's status texts.
        /// </summary>
        private void ReadBoilerStateModel()
        {
            var applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
            var deviceStateModel = boilerStateModel.GetDeviceStateModel(applicationModel.CurrentDevice);

            deviceDropDownButton.Text = deviceStateModel.DeviceIdentifier.Address + " " + deviceStateModel.Name;
            stateStatusBarLabel.Text = deviceStateModel.Status;
            subStateStatusBarLabel.Text = deviceStateModel.SubStatus;
        }

        /// <summary>
        /// The parameter hides the field, so the menu is built from the model passed in. After the
        /// rebuild, the current device is kept only if it is listed. Otherwise the boiler's default
        /// device replaces it, and its name is recorded in the application model.
        /// </summary>
        private void ChangeDevicesMenu(BoilerStateModel boilerStateModel, IBoilerIdentifier boilerIdentifier)
        {
            var applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;

            // refresh devices menu
            ClearDevicesMenu();
            foreach (var deviceStateModel in boilerStateModel.DeviceStateModels)
            {
                var toolStripMenuItem = new ToolStripMenuItem(deviceStateModel.DeviceIdentifier.Address + " " + deviceStateModel.Name);
                toolStripMenuItem.Click += deviceMenuClickHandler;
                deviceDropDownButton.DropDownItems.Add(toolStripMenuItem);
                deviceMenuDictionary.Add(toolStripMenuItem, deviceStateModel.DeviceIdentifier);
            }

            // verify if currentdevice is in the device list
            if (!deviceMenuDictionary.ContainsValue(applicationModel.CurrentDevice))
            {
                applicationModel.CurrentDevice = boilerIdentifier.GetDefaultDevice(ModelIdentifier.BOILER_STATE);
            }

            var currentDeviceStateModel = boilerStateModel.GetDeviceStateModel(applicationModel.CurrentDevice);
            deviceDropDownButton.Text = currentDeviceStateModel.DeviceIdentifier.Address + " " + currentDeviceStateModel.Name;
            applicationModel.CurrentDeviceName = currentDeviceStateModel.Name;
        }

        /// <summary>
        /// Detaches the handler before removing each item. The dictionary is cleared only after the
        /// loop, because the loop enumerates its keys.
        /// </summary>
        private void ClearDevicesMenu()
        {
            foreach (var toolStripMenuItem in deviceMenuDictionary.Keys)
            {
                toolStripMenuItem.Click -= deviceMenuClickHandler;
                deviceDropDownButton.DropDownItems.Remove(toolStripMenuItem);
            }
            deviceDropDownButton.Text = null;
            deviceMenuDictionary.Clear();
        }

        private void Clear()
        {
            ClearDevicesMenu();

            stateStatusBarLabel.Text = string.Empty;
            subStateStatusBarLabel.Text = string.Empty;
        }

        /// <summary>
        /// A click on the device that is already selected does nothing. Otherwise the application
        /// model is updated and handed to the cache through ChangeModel, which needs the concrete
        /// ModelCache type, and the labels are refreshed at once.
        /// </summary>
        private void deviceMenuItem_Click(object sender, EventArgs e)
        {
            var applicationModel = modelCache.GetModel(ModelIdentifier.APPLICATION) as ApplicationModel;
            var toolStripMenuItem = sender as ToolStripMenuItem;
            if (toolStripMenuItem != null && applicationModel.CurrentDevice != deviceMenuDictionary[toolStripMenuItem])
            {
                applicationModel.CurrentDevice = deviceMenuDictionary[toolStripMenuItem];
                applicationModel.CurrentDeviceName = boilerStateModel.GetDeviceStateModel(applicationModel.CurrentDevice).Name;
                ((ModelCache) modelCache).ChangeModel(applicationModel);
                ReadBoilerStateModel();
            }
        }

        /// <summary>
        /// Adds the items in strip order: state and sub-state first, which use Spring to share the
        /// spare width, then the fixed-width port label and device button. Suspending layout
        /// batches the additions.
        /// </summary>
        private void InitializeComponent()
        {
            statusStrip.SuspendLayout();

            // stateStatusBarLabel
            stateStatusBarLabel = new ToolStripStatusLabel();
            stateStatusBarLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            stateStatusBarLabel.BorderStyle = Border3DStyle.SunkenOuter;
            stateStatusBarLabel.Name = "stateStatusBarLabel";
            stateStatusBarLabel.Padding = new Padding(2);
            stateStatusBarLabel.Size = new System.Drawing.Size(230, 17);
            stateStatusBarLabel.Spring = true;
            stateStatusBarLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // subStateStatusBarLabel            
            subStateStatusBarLabel = new ToolStripStatusLabel();
            subStateStatusBarLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            subStateStatusBarLabel.BorderStyle = Border3DStyle.SunkenOuter;
            subStateStatusBarLabel.Name = "subStateStatusBarLabel";
            subStateStatusBarLabel.Padding = new Padding(2);
            subStateStatusBarLabel.Size = new System.Drawing.Size(230, 17);
            subStateStatusBarLabel.Spring = true;
            subStateStatusBarLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // connectionStatusBarLabel            
            connectionStatusBarLabel = new ToolStripStatusLabel();
            connectionStatusBarLabel.AutoSize = false;
            connectionStatusBarLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
            connectionStatusBarLabel.BorderStyle = Border3DStyle.SunkenOuter;
            connectionStatusBarLabel.Name = "connectionStatusBarLabel";
            connectionStatusBarLabel.Padding = new Padding(2);
            connectionStatusBarLabel.Size = new System.Drawing.Size(86, 17);
            connectionStatusBarLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // deviceDropDownButton
            deviceDropDownButton = new ToolStripDropDownButton();
            deviceDropDownButton.AutoSize = false;
            deviceDropDownButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            deviceDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            deviceDropDownButton.Name = "deviceDropDownButton";
            deviceDropDownButton.Size = new System.Drawing.Size(200, 20);
            deviceDropDownButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // add to statusStrip
            statusStrip.Items.AddRange(new ToolStripItem[] { stateStatusBarLabel, subStateStatusBarLabel, connectionStatusBarLabel, deviceDropDownButton });

            statusStrip.ResumeLayout();
        }

        #region IPropertyListener Members

        /// <summary>
        /// Any exception is swallowed, so a failed update leaves the strip as it was. Discovery
        /// events carry no model, so the state model is reloaded from the cache after clearing.
        /// </summary>
        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            try
            {
                switch (property)
                {
                    case Property.CONNECTION_STATE:
                        storedConnection = propertyArguments as Connection;
                        UpdateLabels();
                        break;
                    case Property.BOILER_STATE:
                        ChangeBoilerStateModel((BoilerStateModel) propertyArguments);
                        UpdateLabels();
                        break;
                    case Property.DISCOVER_BOILER:
                    case Property.FORCE_DISCOVER_BOILER:
                        Clear();
                        ChangeBoilerStateModel((BoilerStateModel) modelCache.GetModel(ModelIdentifier.BOILER_STATE));
                        UpdateLabels();
                        break;
                }
            }
            catch {}
        }

        #endregion
    }
}
