/*
 * The constructor takes the row id from the item once, and InitializeComponent builds the labels
 * from the item's configuration. It chooses a ComboBox for a selection item and a TextBox
 * otherwise, and OK reads the Text of either one. On OK the input is parsed, a number is first
 * checked against the limits, then the text is stored and the stored value is checked again. If
 * anything fails, the earlier bytes are copied back into the item's data array and a warning shows
 * the text with the error.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Galdetor.Configuration;
using Galdetor.Configuration.Items;
using Galdetor.Data;
using Galdetor.Data.Functions;
using Galdetor.Language;

namespace Galdetor.Gui
{
    /// <summary>
    /// Edits one value: shows its code, name, present value, unit and limits, and takes the new
    /// value as text (a choice from the list for a selection). OK stores the value into the data
    /// of the item when it can be stored and lies within the limits; the data is sent to the
    /// boiler by the view.
    /// </summary>
    public class DataCollectionItemEditor : Form
    {
        private DataCollectionItem dataCollectionItem;
        private LanguageDictionary languageDictionary;
        /// <summary>
        /// Captured once, so the shown value and the stored value use the same row.
        /// </summary>
        private long rowId;

        private Label nameLabel;
        private Label valueLabel;
        private Label limitsLabel;
        private Control inputControl;
        private Label unitLabel;
        private Button okButton;
        private Button cancelButton;

        public DataCollectionItemEditor(DataCollectionItem dataCollectionItem, LanguageDictionary languageDictionary)
        {
            this.dataCollectionItem = dataCollectionItem;
            this.languageDictionary = languageDictionary;
            this.rowId = dataCollectionItem.RowId;

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ConfigurationItem configurationItem = dataCollectionItem.ConfigurationItem;
            string valueText = dataCollectionItem.GetValueText(rowId);
            this.SuspendLayout();

            nameLabel = new Label();
            nameLabel.AutoSize = false;
            nameLabel.Location = new Point(12, 12);
            nameLabel.Size = new Size(336, 34);
            nameLabel.Font = new Font(this.Font, FontStyle.Bold);
            nameLabel.Text = configurationItem.Code + "  " + configurationItem.Name;

            valueLabel = new Label();
            valueLabel.AutoSize = true;
            valueLabel.Location = new Point(12, 50);
            valueLabel.Text = valueText + " " + configurationItem.Unit;

            limitsLabel = new Label();
            limitsLabel.AutoSize = true;
            limitsLabel.Location = new Point(12, 72);
            DataLimits dataLimits = configurationItem.DataLimits;
            limitsLabel.Text = dataLimits != null && !(configurationItem is SelectionConfigurationItem)
                ? string.Format("{0} .. {1} {2}", LimitText(dataLimits.Minimum, dataLimits.MinimumText), LimitText(dataLimits.Maximum, dataLimits.MaximumText), configurationItem.Unit)
                : string.Empty;

            SelectionConfigurationItem selectionItem = configurationItem as SelectionConfigurationItem;
            if (selectionItem != null)
            {
                ComboBox comboBox = new ComboBox();
                comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                comboBox.Items.AddRange(selectionItem.SelectablesStringArray ?? new string[0]);
                comboBox.SelectedItem = valueText;
                inputControl = comboBox;
            }
            else
            {
                TextBox textBox = new TextBox();
                textBox.Text = valueText;
                inputControl = textBox;
            }
            inputControl.Location = new Point(12, 98);
            inputControl.Width = 220;

            unitLabel = new Label();
            unitLabel.AutoSize = true;
            unitLabel.Location = new Point(240, 101);
            unitLabel.Text = configurationItem.Unit;

            okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(192, 136);
            okButton.Click += new EventHandler(okButton_Click);
            cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(273, 136);
            cancelButton.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { nameLabel, valueLabel, limitsLabel, inputControl, unitLabel, okButton, cancelButton });
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(360, 172);
            this.Text = configurationItem.Code;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static string LimitText(double limit, string limitText)
        {
            // A limit of 5 with the text "Off" shows "Off (5)"; without a text it shows "5".
            return string.IsNullOrEmpty(limitText) ? limit.ToString(CultureInfo.CurrentCulture) : limitText + " (" + limit.ToString(CultureInfo.CurrentCulture) + ")";
        }

        /// <summary>
        /// Stores the value; a value that cannot be stored or lies outside the limits leaves the
        /// data as it was and the dialog open.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            string text = inputControl.Text.Trim();
            bool isNumber = false;
            double number = 0;
            if (!(dataCollectionItem.ConfigurationItem is SelectionConfigurationItem))
            {
                // A number may be typed with the point or with the decimal sign of the culture.
                isNumber = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
                // In a culture with a comma decimal sign, "21.5" fails the first parse because
                // NumberStyles.Float does not allow group separators. The invariant parse then
                // gives 21.5.
                if (!isNumber && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    isNumber = true;
                    // The text is rewritten to the culture's form ("21,5" in that example), so the
                    // text passed to SetValueText matches what the first parse accepts.
                    text = number.ToString(CultureInfo.CurrentCulture);
                }
            }

            byte[] data = dataCollectionItem.DataModel.GetData(rowId);
            // The value is written into this same array, so a copy of its bytes is kept to be
            // copied back into it on failure.
            byte[] previous = data != null ? (byte[])data.Clone() : null;
            string error = null;
            try
            {
                // A number is checked before it is stored: the data keeps only what fits its bytes
                // (300 in a byte is 44). A special function takes the text itself.
                if (isNumber && !(dataCollectionItem.ConfigurationItem.DataFunction is SpecialDataFunction)
                    && !dataCollectionItem.IsWithinLimits(number))
                {
                    error = limitsLabel.Text;
                }
                else
                {
                    dataCollectionItem.SetValueText(rowId, text);
                    // The check on the stored value also covers selections, special functions and
                    // text that did not parse as a number.
                    if (!dataCollectionItem.IsValueWithinLimits(rowId))
                    {
                        error = limitsLabel.Text;
                    }
                }
            }
            catch (Exception exception)
            {
                // A value the item cannot store throws; its message becomes the warning, and the
                // bytes are restored below.
                error = exception.Message;
            }

            if (error != null)
            {
                if (previous != null)
                {
                    Array.Copy(previous, data, previous.Length);
                }
                MessageBox.Show(this, text + "\n" + error,
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            this.DialogResult = DialogResult.OK;
            // The dialog is closed with OK only when the value was stored within the limits.
            this.Close();
        }
    }
}
