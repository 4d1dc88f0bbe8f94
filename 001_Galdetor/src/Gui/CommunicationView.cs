/*
 * Edits the boiler connection in a dialog. LoadSettings splits the stored connection string into
 * port and gateway IP, lists the ports the user level may use, clamps the sample time into the
 * spinner's range and enables the IP box only for a gateway. OK writes port, IP and sample time
 * back to the application model, passes it to the model cache and saves the settings; Cancel
 * closes without change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Communication;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Chooses the port the boiler is reached on (the serial ports of the system and the
    /// interfaces the user level may use), the IP address of a gateway and the sample time. OK
    /// stores them in the application model, which changes the connection of a known boiler and
    /// is used by the next discovery, and saves the settings.
    /// </summary>
    public class CommunicationView : Form
    {
        private LanguageDictionary languageDictionary;
        private IModelCache modelCache;
        private ComboBox portComboBox;
        private TextBox ipTextBox;
        private NumericUpDown sampleTimeUpDown;
        private Button okButton;
        private Button cancelButton;

        public CommunicationView(LanguageDictionary languageDictionary, IModelCache modelCache)
        {
            this.languageDictionary = languageDictionary;
            this.modelCache = modelCache;

            // LoadSettings needs the combo box, text box and spinner that InitializeComponent
            // creates.
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            portComboBox = new ComboBox();
            portComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            portComboBox.Dock = DockStyle.Fill;
            portComboBox.SelectedIndexChanged += new EventHandler(portComboBox_SelectedIndexChanged);

            ipTextBox = new TextBox();
            ipTextBox.Dock = DockStyle.Fill;

            sampleTimeUpDown = new NumericUpDown();
            sampleTimeUpDown.Minimum = 100;
            sampleTimeUpDown.Maximum = 600000;
            sampleTimeUpDown.Increment = 100;
            sampleTimeUpDown.Dock = DockStyle.Fill;

            TableLayoutPanel fieldPanel = new TableLayoutPanel();
            fieldPanel.Dock = DockStyle.Fill;
            fieldPanel.ColumnCount = 2;
            fieldPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130F));
            fieldPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            AddRow(fieldPanel, 0, "Port", portComboBox);
            AddRow(fieldPanel, 1, "IP address (gateway)", ipTextBox);
            AddRow(fieldPanel, 2, "Sample time (ms)", sampleTimeUpDown);

            okButton = DialogLayout.CreateButton("OK", new EventHandler(okButton_Click));
            cancelButton = DialogLayout.CreateButton("Cancel", new EventHandler(cancelButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton, okButton);

            this.Controls.Add(fieldPanel);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Text = "Communication";
            this.Padding = new Padding(6);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(400, 140);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static void AddRow(TableLayoutPanel panel, int row, string text, Control control)
        {
            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleLeft;
            // Each call grows the table to row + 1 rows with one more 30-pixel row style, so rows
            // must be added in order from 0.
            panel.RowCount = row + 1;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            panel.Controls.Add(label, 0, row);
            panel.Controls.Add(control, 1, row);
        }

        /// <summary>
        /// The port list comes from the user level; a stored port that is not offered (a serial
        /// port that is gone) is still listed so that it stays chosen.
        /// </summary>
        private void LoadSettings()
        {
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            string connectionString = applicationModel.BoilerConnectionString ?? string.Empty;
            string portName = connectionString;
            string ip = applicationModel.Gateway06Ip;
            // A string without the separator is just a port, as "COM3", and the IP comes from the
            // stored gateway IP; with it, the text before is the port and the text after is the
            // IP.
            int separator = connectionString.IndexOf(CommunicationUtils.SEPERATOR);
            if (separator != -1)
            {
                portName = connectionString.Substring(0, separator);
                ip = connectionString.Substring(separator + CommunicationUtils.SEPERATOR.Length);
            }

            portComboBox.Items.AddRange(CommunicationUtils.GetAvailablePortNames(applicationModel.UserLevel));
            if (portName.Length > 0 && !portComboBox.Items.Contains(portName))
            {
                // Inserted at the top so the following SelectedItem finds it; an empty port adds
                // nothing and leaves no item selected.
                portComboBox.Items.Insert(0, portName);
            }
            portComboBox.SelectedItem = portName;
            ipTextBox.Text = ip;
            // Setting Value outside Minimum and Maximum throws, so a stored 50 becomes 100 and
            // 700000 becomes 600000.
            sampleTimeUpDown.Value = Math.Max(sampleTimeUpDown.Minimum,
                Math.Min(sampleTimeUpDown.Maximum, applicationModel.SampleTimeMilliSeconds));
            // Sets the IP box for the loaded port here too, since the selection above may raise no
            // change event.
            UpdateIpEnabled();
        }

        private void UpdateIpEnabled()
        {
            string portName = portComboBox.SelectedItem as string;
            ipTextBox.Enabled = portName != null && CommunicationUtils.IsPortGateway(portName);
        }

        private void portComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateIpEnabled();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string portName = portComboBox.SelectedItem as string;
            // With no port chosen, OK does nothing and the dialog stays open.
            if (portName == null)
            {
                return;
            }
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            string ip = ipTextBox.Text.Trim();
            // The typed IP replaces the stored gateway IP only for a gateway port; other ports
            // keep the previous one.
            if (CommunicationUtils.IsPortGateway(portName))
            {
                applicationModel.Gateway06Ip = ip;
            }
            applicationModel.SampleTimeMilliSeconds = (int)sampleTimeUpDown.Value;
            applicationModel.BoilerConnectionString = CommunicationUtils.CreateBoilerConnectionString(portName, ip);

            ((ModelCache)modelCache).ChangeModel(applicationModel);
            // SettingsStorage is not ApplicationFile, so the model synchronizes with
            // SettingsStorage before the settings are saved.
            ApplicationExpert.Instance.SaveApplicationSettings(DataType.SettingsStorage);
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
