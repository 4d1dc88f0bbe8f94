using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Framework;
using Galdetor.Gui.Component;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui
{
    /// <summary>
    /// Chooses which items one legend of the chart shows, in which order and whether each is
    /// visible. There is a row for each place of the legend, up to the most the sample type can
    /// show; the items of no row form the optional pool the rows choose from. OK stores the
    /// choice as the current sample view, which the chart then shows, and saves it with the
    /// boiler's user settings; Default puts back the default choice.
    /// </summary>
    public class LegendSettingsView : Form, ILegendSettingsView
    {
        private const int RowHeight = 28;

        private LanguageDictionary languageDictionary;
        private SampleType sampleType;
        private ModelCache modelCache;
        private SampleViewConfigurationItems optionalItems = new SampleViewConfigurationItems();
        private List<ILegendSettingsRowControl> rowControls = new List<ILegendSettingsRowControl>();
        private Panel rowPanel;
        private Label errorLabel;
        private Button okButton;
        private Button cancelButton;
        private Button defaultButton;

        public LegendSettingsView(LanguageDictionary languageDictionary, SampleType sampleType, ModelCache modelCache)
        {
            this.languageDictionary = languageDictionary;
            this.sampleType = sampleType;
            this.modelCache = modelCache;

            InitializeComponent();
            BuildRows(GetItems(SampleViewType.CURRENT_SAMPLEVIEW));
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            Label deviceLabel = new Label();
            deviceLabel.Text = "Device";
            deviceLabel.Location = new Point(86, 4);
            deviceLabel.AutoSize = true;
            Label itemLabel = new Label();
            itemLabel.Text = "Item";
            itemLabel.Location = new Point(236, 4);
            itemLabel.AutoSize = true;
            Panel headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Height = 22;
            headerPanel.Controls.Add(deviceLabel);
            headerPanel.Controls.Add(itemLabel);

            rowPanel = new Panel();
            rowPanel.Dock = DockStyle.Fill;
            rowPanel.AutoScroll = true;

            errorLabel = new Label();
            errorLabel.Dock = DockStyle.Bottom;
            errorLabel.Height = 22;
            errorLabel.ForeColor = Color.Red;
            errorLabel.TextAlign = ContentAlignment.MiddleLeft;

            okButton = DialogLayout.CreateButton("OK", new EventHandler(okButton_Click));
            cancelButton = DialogLayout.CreateButton("Cancel", null);
            cancelButton.DialogResult = DialogResult.Cancel;
            defaultButton = DialogLayout.CreateButton("Default", new EventHandler(defaultButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(cancelButton, okButton, defaultButton);

            this.Controls.Add(rowPanel);
            this.Controls.Add(headerPanel);
            this.Controls.Add(errorLabel);
            this.Controls.Add(buttonPanel);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Text = GetSampleTypeText();
            this.Padding = new Padding(6);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(512, SampleViewConfigurationItems.GetMaxVisibleItems(sampleType) * RowHeight + 100);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private string GetSampleTypeText()
        {
            switch (sampleType)
            {
                case SampleType.TEMPERATURE:
                    return languageDictionary.GetText(DICTIONARY_TAG.TEXT_GROUP1);
                case SampleType.PERCENTAGE:
                    return languageDictionary.GetText(DICTIONARY_TAG.TEXT_GROUP2);
                default:
                    return languageDictionary.GetText(DICTIONARY_TAG.TEXT_GROUP3);
            }
        }

        /// <summary>
        /// A copy of the items of this sample type in a sample view, so that changes stay in this
        /// view until OK.
        /// </summary>
        private SampleViewConfigurationItems GetItems(SampleViewType sampleViewType)
        {
            UserConfigurationModel userConfigurationModel = modelCache.GetUserConfigurationModel(ModelIdentifier.SAMPLEVIEW);
            return (SampleViewConfigurationItems)userConfigurationModel.GetSampleViewConfigurationItems(sampleViewType, sampleType).Clone();
        }

        /// <summary>
        /// One row for each of the first items, as many as the legend can show; the rest is the
        /// optional pool.
        /// </summary>
        private void BuildRows(SampleViewConfigurationItems items)
        {
            rowPanel.SuspendLayout();
            Control[] oldRows = new Control[rowPanel.Controls.Count];
            rowPanel.Controls.CopyTo(oldRows, 0);
            rowPanel.Controls.Clear();
            foreach (Control oldRow in oldRows)
            {
                oldRow.Dispose();
            }
            rowControls.Clear();

            int rowCount = Math.Min(SampleViewConfigurationItems.GetMaxVisibleItems(sampleType), items.Count);
            optionalItems = new SampleViewConfigurationItems();
            for (int i = rowCount; i < items.Count; i++)
            {
                optionalItems.Add(items[i]);
            }
            for (int i = 0; i < rowCount; i++)
            {
                rowControls.Add(new LegendSettingsRowControl(modelCache, this, items[i], i, i == rowCount - 1, languageDictionary));
            }
            // the rows are placed one below the other by hand: a row anchors itself, which
            // undoes docking
            for (int i = 0; i < rowControls.Count; i++)
            {
                Control row = (Control)rowControls[i];
                row.Location = new Point(0, i * RowHeight);
                row.Size = new Size(rowPanel.ClientSize.Width, RowHeight);
                rowPanel.Controls.Add(row);
            }
            errorLabel.Text = rowCount == 0 ? languageDictionary.GetText(DICTIONARY_TAG.TEXT_NOT_AVAILABLE) : string.Empty;
            okButton.Enabled = rowCount > 0;
            rowPanel.ResumeLayout(true);
        }

        /// <summary>
        /// The items of the rows in their order, then the optional pool, which the legend does
        /// not show.
        /// </summary>
        private SampleViewConfigurationItems CollectItems()
        {
            SampleViewConfigurationItems items = new SampleViewConfigurationItems();
            ILegendSettingsRowControl[] rows = rowControls.ToArray();
            Array.Sort(rows, delegate(ILegendSettingsRowControl x, ILegendSettingsRowControl y) { return x.Order.CompareTo(y.Order); });
            foreach (ILegendSettingsRowControl row in rows)
            {
                if (row.SelectedItem != null)
                {
                    items.Add(row.SelectedItem);
                }
            }
            foreach (SampleViewConfigurationItem item in optionalItems)
            {
                item.Visible = false;
                items.Add(item);
            }
            return items;
        }

        #region ILegendSettingsView

        public SampleViewConfigurationItems GetOptionalItems()
        {
            return optionalItems;
        }

        /// <summary>
        /// The rows offer the new pool once the row that changed it has finished its event.
        /// </summary>
        public void SetOptionalItems(SampleViewConfigurationItems optionalItems)
        {
            this.optionalItems = optionalItems;
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(new MethodInvoker(UpdateRows));
            }
            else
            {
                UpdateRows();
            }
        }

        /// <summary>
        /// The rows keep their places and colours; their items change places. The rows are
        /// built anew once the button of the row that asked has finished its click.
        /// </summary>
        public void MoveLegendControl(int from, int to)
        {
            if (from < 0 || to < 0 || from >= rowControls.Count || to >= rowControls.Count)
            {
                return;
            }
            SampleViewConfigurationItems items = CollectItems();
            SampleViewConfigurationItem moved = items[from];
            items[from] = items[to];
            items[to] = moved;
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(new Action<SampleViewConfigurationItems>(BuildRows), items);
            }
            else
            {
                BuildRows(items);
            }
        }

        #endregion

        private void UpdateRows()
        {
            if (this.IsDisposed)
            {
                return;
            }
            foreach (ILegendSettingsRowControl row in rowControls)
            {
                row.Update();
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            UserConfigurationModel userConfigurationModel = modelCache.GetUserConfigurationModel(ModelIdentifier.SAMPLEVIEW);
            userConfigurationModel.SetSampleViewConfiguration(SampleViewType.CURRENT_SAMPLEVIEW, sampleType, CollectItems());
            modelCache.ChangeModel(userConfigurationModel);
            try
            {
                ApplicationExpert.Instance.ConfigurationCache.SetUserConfigurationModel(userConfigurationModel, modelCache.BoilerIdentifier);
            }
            catch (Exception exception)
            {
                // the chart shows the choice; only keeping it for the next time failed
                ApplicationExpert.Instance.Logger.Warning("Could not save the legend settings.", exception);
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void defaultButton_Click(object sender, EventArgs e)
        {
            BuildRows(GetItems(SampleViewType.DEFAULT_SAMPLEVIEW));
        }
    }
}
