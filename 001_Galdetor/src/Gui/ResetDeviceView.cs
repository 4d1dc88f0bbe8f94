/*
 * Confirmation dialog for resetting the current device. The title and the question both name the
 * device, and the reset button closes the form and then asks the GUI control to send the reset
 * model to the boiler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Asks whether the current device is to be reset, and on OK sends the reset to the boiler.
    /// </summary>
    public class ResetDeviceView : DataView
    {
        private LanguageDictionary languageDictionary;
        private GuiControl guiControl;
        private IModelCache modelCache;
        private Label questionLabel;
        private Button resetButton;
        private Button cancelButton;

        public ResetDeviceView(LanguageDictionary languageDictionary, GuiControl guiControl, IModelCache modelCache)
        {
            this.languageDictionary = languageDictionary;
            this.guiControl = guiControl;
            this.modelCache = modelCache;

            InitializeComponent();
            UpdateViewTitle(modelCache);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            questionLabel = new Label();
            questionLabel.Dock = DockStyle.Fill;
            questionLabel.Padding = new Padding(10);
            questionLabel.TextAlign = ContentAlignment.MiddleCenter;

            resetButton = DialogLayout.CreateButton(languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_RESET), new EventHandler(resetButton_Click));
            cancelButton = DialogLayout.CreateButton("Cancel", new EventHandler(cancelButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton, resetButton);

            this.Controls.Add(questionLabel);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = resetButton;
            this.CancelButton = cancelButton;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(360, 140);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Names the current device in the title and the question.
        /// </summary>
        public void UpdateViewTitle(IModelCache modelCache)
        {
            // A null cache argument falls back to the cache given to the constructor.
            ApplicationModel applicationModel = (ApplicationModel)(modelCache ?? this.modelCache).GetModel(ModelIdentifier.APPLICATION);
            string deviceName = applicationModel.CurrentDeviceName;
            // When no name is stored, the name is built from the current device and its text in
            // the dictionary. When there is neither a name nor a device, the title and question
            // end with no name.
            if (string.IsNullOrEmpty(deviceName) && applicationModel.CurrentDevice != null)
            {
                deviceName = applicationModel.CurrentDevice.CreateName(languageDictionary.GetText(applicationModel.CurrentDevice));
            }
            this.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_RESET) + " " + deviceName;
            questionLabel.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_ARE_YOU_SURE) + "\n\n"
                + languageDictionary.GetText(DICTIONARY_TAG.TEXT_MENU_RESET) + " " + deviceName + "?";
        }

        public override void SetControls(IModelCache modelCache, DeviceIdentifier currentDevice)
        {
            // The dialog has no data controls, so a device change only renames it.
            UpdateViewTitle(modelCache);
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            // The send follows the close in the same handler, so it still runs after the form has
            // closed.
            this.Close();
            guiControl.SendBoilerData(ModelIdentifier.RESET_DEVICE, DataSource.BOILER);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
