using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// The device selection shared by the data views: each view puts a drop-down of the connected
    /// devices in its menu, and all drop-downs show the current device of the application model.
    /// Choosing another device makes it the current one, which refreshes every open view. The
    /// drop-downs are hidden for a boiler with a single device.
    /// </summary>
    public class DeviceSelection
    {
        private readonly List<ToolStripComboBox> comboBoxes = new List<ToolStripComboBox>();
        private IModelCache modelCache;
        private LanguageDictionary languageDictionary;
        private bool updating;

        /// <summary>
        /// One entry of a drop-down: a device with its shown name.
        /// </summary>
        private class DeviceItem
        {
            public DeviceIdentifier Device;
            public string Name;

            public override string ToString()
            {
                return Name;
            }
        }

        public void Add(ToolStripComboBox comboBox, IModelCache modelCache, LanguageDictionary languageDictionary)
        {
            this.modelCache = modelCache;
            this.languageDictionary = languageDictionary;
            if (!comboBoxes.Contains(comboBox))
            {
                comboBoxes.Add(comboBox);
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                comboBox.SelectedIndexChanged += new EventHandler(comboBox_SelectedIndexChanged);
            }
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            Fill(comboBox, applicationModel.CurrentDevice);
        }

        public void Remove(ToolStripComboBox comboBox)
        {
            comboBox.SelectedIndexChanged -= new EventHandler(comboBox_SelectedIndexChanged);
            comboBoxes.Remove(comboBox);
        }

        /// <summary>
        /// Shows the devices of the boiler now in the cache, with the given one selected.
        /// </summary>
        public void UpdateSelection(DeviceIdentifier currentDevice)
        {
            foreach (ToolStripComboBox comboBox in comboBoxes.ToArray())
            {
                Fill(comboBox, currentDevice);
            }
        }

        private void Fill(ToolStripComboBox comboBox, DeviceIdentifier currentDevice)
        {
            if (comboBox.IsDisposed)
            {
                return;
            }
            updating = true;
            try
            {
                comboBox.Items.Clear();
                IBoilerIdentifier boilerIdentifier = modelCache != null ? modelCache.BoilerIdentifier : null;
                List<DeviceIdentifier> devices = boilerIdentifier != null ? boilerIdentifier.ConnectedDevices : null;
                if (devices != null)
                {
                    foreach (DeviceIdentifier device in devices)
                    {
                        DeviceItem item = new DeviceItem();
                        item.Device = device;
                        item.Name = device.CreateName(languageDictionary.GetText(device));
                        comboBox.Items.Add(item);
                        if (device.Equals(currentDevice))
                        {
                            comboBox.SelectedItem = item;
                        }
                    }
                }
                comboBox.Visible = comboBox.Items.Count > 1;
            }
            finally
            {
                updating = false;
            }
        }

        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ToolStripComboBox comboBox = sender as ToolStripComboBox;
            DeviceItem item = comboBox != null ? comboBox.SelectedItem as DeviceItem : null;
            if (updating || item == null || modelCache == null)
            {
                return;
            }
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            if (!item.Device.Equals(applicationModel.CurrentDevice))
            {
                applicationModel.CurrentDevice = item.Device;
                applicationModel.CurrentDeviceName = item.Name;
                // The views refresh for the new device through the application model listeners.
                ((ModelCache)modelCache).ChangeModel(applicationModel);
            }
        }
    }
}
