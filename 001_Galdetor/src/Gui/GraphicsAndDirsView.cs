/*
 * Shows a dialog that edits the chart settings kept in the application model and lists the
 * program's folders in read-only boxes. The constructor builds the controls, then LoadSettings
 * copies the model's values into them, each clamped to its field's range. OK checks that the axis
 * minimum is below the maximum, writes every value back into the model, hands the model to the
 * cache and saves the application settings before closing. Cancel closes without writing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.IO;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Edits the chart settings of the application model (temperature axis range, visible time,
    /// number of samples kept, fixed measure line, read all) and shows the folders the program
    /// keeps its files in. OK stores the settings in the application model, whose listeners
    /// apply them to the chart, and saves them.
    /// </summary>
    public class GraphicsAndDirsView : Form
    {
        private LanguageDictionary languageDictionary;
        private IModelCache modelCache;
        private NumericUpDown minYAxisUpDown;
        private NumericUpDown maxYAxisUpDown;
        private NumericUpDown timeAxisUpDown;
        private NumericUpDown capacityUpDown;
        private CheckBox measureLineFixedCheckBox;
        private CheckBox enableReadAllCheckBox;
        private Label errorLabel;
        private Button okButton;
        private Button cancelButton;

        public GraphicsAndDirsView(LanguageDictionary languageDictionary, IModelCache modelCache)
        {
            this.languageDictionary = languageDictionary;
            this.modelCache = modelCache;

            InitializeComponent();
            // Must follow InitializeComponent, because it fills the controls made there.
            LoadSettings();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            minYAxisUpDown = CreateUpDown(-1000, 10000);
            maxYAxisUpDown = CreateUpDown(-1000, 10000);
            timeAxisUpDown = CreateUpDown(10, 7 * 24 * 3600);
            capacityUpDown = CreateUpDown(1, 1);
            measureLineFixedCheckBox = new CheckBox();
            measureLineFixedCheckBox.Dock = DockStyle.Fill;
            enableReadAllCheckBox = new CheckBox();
            enableReadAllCheckBox.Dock = DockStyle.Fill;

            TableLayoutPanel chartPanel = CreateFieldPanel();
            AddRow(chartPanel, "Temperature axis minimum", minYAxisUpDown);
            AddRow(chartPanel, "Temperature axis maximum", maxYAxisUpDown);
            AddRow(chartPanel, "Time axis (s)", timeAxisUpDown);
            AddRow(chartPanel, "Samples kept", capacityUpDown);
            AddRow(chartPanel, "Measure line fixed", measureLineFixedCheckBox);
            AddRow(chartPanel, "Read all", enableReadAllCheckBox);
            GroupBox chartGroupBox = new GroupBox();
            chartGroupBox.Text = "Chart";
            chartGroupBox.Dock = DockStyle.Top;
            chartGroupBox.Height = chartPanel.RowCount * 28 + 24;
            chartGroupBox.Controls.Add(chartPanel);

            TableLayoutPanel folderPanel = CreateFieldPanel();
            AddRow(folderPanel, "User folder", CreateFolderBox(PathSettings.UserApplicationDirectory));
            AddRow(folderPanel, "Configurations", CreateFolderBox(PathSettings.DeviceConfigsDirectory));
            AddRow(folderPanel, "Languages", CreateFolderBox(PathSettings.LanguagesDirectory));
            AddRow(folderPanel, "User settings", CreateFolderBox(PathSettings.UserPreferencesDirectory));
            AddRow(folderPanel, "Log files", CreateFolderBox(PathSettings.LoggerDirectory));
            AddRow(folderPanel, "Program", CreateFolderBox(PathSettings.ExecutableDirectory));
            GroupBox folderGroupBox = new GroupBox();
            folderGroupBox.Text = "Folders";
            folderGroupBox.Dock = DockStyle.Top;
            folderGroupBox.Height = folderPanel.RowCount * 28 + 24;
            folderGroupBox.Controls.Add(folderPanel);

            errorLabel = new Label();
            errorLabel.Dock = DockStyle.Top;
            errorLabel.Height = 22;
            errorLabel.ForeColor = Color.Red;
            errorLabel.TextAlign = ContentAlignment.MiddleLeft;

            okButton = DialogLayout.CreateButton("OK", new EventHandler(okButton_Click));
            cancelButton = DialogLayout.CreateButton("Cancel", new EventHandler(cancelButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton, okButton);

            // docked to the top in reverse order: the last added is the top most
            this.Controls.Add(errorLabel);
            this.Controls.Add(folderGroupBox);
            this.Controls.Add(chartGroupBox);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ActiveControl = minYAxisUpDown;
            this.Text = "Chart and folders";
            this.Padding = new Padding(6);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(560, chartGroupBox.Height + folderGroupBox.Height + errorLabel.Height + buttonPanel.Height + 12);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static NumericUpDown CreateUpDown(int minimum, int maximum)
        {
            NumericUpDown upDown = new NumericUpDown();
            upDown.Minimum = minimum;
            upDown.Maximum = maximum;
            upDown.Width = 100;
            upDown.Anchor = AnchorStyles.Left;
            return upDown;
        }

        private static TextBox CreateFolderBox(string folder)
        {
            TextBox textBox = new TextBox();
            textBox.ReadOnly = true;
            textBox.Text = folder;
            textBox.Dock = DockStyle.Fill;
            return textBox;
        }

        private static TableLayoutPanel CreateFieldPanel()
        {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Fill;
            panel.ColumnCount = 2;
            panel.RowCount = 0;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170F));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            return panel;
        }

        private static void AddRow(TableLayoutPanel panel, string text, Control control)
        {
            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleLeft;
            // The new row's index is the current RowCount, which grows by one per call. After the
            // six chart rows RowCount is 6, so the chart group box gets 6 * 28 + 24 = 192 pixels
            // of height.
            int row = panel.RowCount;
            panel.RowCount = row + 1;
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            panel.Controls.Add(label, 0, row);
            panel.Controls.Add(control, 1, row);
        }

        /// <summary>
        /// Setting NumericUpDown.Value outside Minimum..Maximum throws ArgumentOutOfRangeException,
        /// so stored values are clamped first. For example, a TimeAxisSeconds of 5 against a
        /// minimum of 10 yields 10.
        /// </summary>
        private static decimal Limit(NumericUpDown upDown, int value)
        {
            return Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, value));
        }

        private void LoadSettings()
        {
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            // The capacity box is created with the range 1..1. Its maximum has to come from the
            // model before its value is set; otherwise every stored capacity would be clamped to
            // 1.
            capacityUpDown.Maximum = applicationModel.MaxSampleDataCapacity;
            minYAxisUpDown.Value = Limit(minYAxisUpDown, applicationModel.MinYAxisValue);
            maxYAxisUpDown.Value = Limit(maxYAxisUpDown, applicationModel.MaxYAxisValue);
            timeAxisUpDown.Value = Limit(timeAxisUpDown, applicationModel.TimeAxisSeconds);
            capacityUpDown.Value = Limit(capacityUpDown, applicationModel.SampleDataCapacity);
            measureLineFixedCheckBox.Checked = applicationModel.MeasureLineFixed;
            enableReadAllCheckBox.Checked = applicationModel.EnableReadAll;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Equal values are rejected as well. The message stays in the label and the form stays
            // open so the user can correct the values. The other fields need no check because
            // their controls hold them in range.
            if (minYAxisUpDown.Value >= maxYAxisUpDown.Value)
            {
                errorLabel.Text = "The axis minimum must be below its maximum.";
                minYAxisUpDown.Focus();
                return;
            }
            ApplicationModel applicationModel = (ApplicationModel)modelCache.GetModel(ModelIdentifier.APPLICATION);
            // Every value is bounded by its control's Minimum and Maximum, so these casts stay
            // within int.
            applicationModel.MinYAxisValue = (int)minYAxisUpDown.Value;
            applicationModel.MaxYAxisValue = (int)maxYAxisUpDown.Value;
            applicationModel.TimeAxisSeconds = (int)timeAxisUpDown.Value;
            applicationModel.SampleDataCapacity = (int)capacityUpDown.Value;
            applicationModel.MeasureLineFixed = measureLineFixedCheckBox.Checked;
            applicationModel.EnableReadAll = enableReadAllCheckBox.Checked;

            ((ModelCache)modelCache).ChangeModel(applicationModel);
            // Saving follows the cache update, so it runs after the new values are in the model.
            ApplicationExpert.Instance.SaveApplicationSettings(DataType.SettingsStorage);
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
