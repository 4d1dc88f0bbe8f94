using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Gui.Chart;
using Galdetor.Language;
using Galdetor.Service;

namespace Galdetor.Gui
{
    /// <summary>
    /// Shows, for each item visible in the chart, its value at the measure line and at the
    /// calculation line and the difference between the two, with the time between the lines.
    /// The chart sends both through Property.SAMPLE_CALCULATION: a list of the visible
    /// presentations and an array of the two file times. A null argument means the lines were
    /// removed, which closes the view.
    /// </summary>
    public class SampleCalculationView : Form, IPropertyListener
    {
        private LanguageDictionary languageDictionary;
        private PropertyService propertyService;
        private Label timeLabel;
        private ListView calculationListView;
        private Button closeButton;

        public SampleCalculationView(LanguageDictionary languageDictionary, PropertyService propertyService)
        {
            this.languageDictionary = languageDictionary;
            this.propertyService = propertyService;

            InitializeComponent();
            propertyService.RegisterPropertyListener(this, Property.SAMPLE_CALCULATION);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            timeLabel = new Label();
            timeLabel.Dock = DockStyle.Top;
            timeLabel.Height = 40;
            timeLabel.TextAlign = ContentAlignment.MiddleLeft;

            calculationListView = new ListView();
            calculationListView.View = View.Details;
            calculationListView.FullRowSelect = true;
            calculationListView.GridLines = true;
            calculationListView.Dock = DockStyle.Fill;
            calculationListView.Columns.Add("Name", 200);
            calculationListView.Columns.Add("Measure line", 100, HorizontalAlignment.Right);
            calculationListView.Columns.Add("Calculation line", 100, HorizontalAlignment.Right);
            calculationListView.Columns.Add("Difference", 90, HorizontalAlignment.Right);
            calculationListView.Columns.Add("Unit", 60);

            closeButton = DialogLayout.CreateButton("Close", new EventHandler(closeButton_Click));
            FlowLayoutPanel buttonPanel = DialogLayout.CreateButtonPanel(closeButton);

            this.Controls.Add(calculationListView);
            this.Controls.Add(timeLabel);
            this.Controls.Add(buttonPanel);
            this.CancelButton = closeButton;
            this.Text = "Calculation";
            this.Padding = new Padding(6);
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(580, 320);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            propertyService.UnregisterPropertyListener(this, Property.SAMPLE_CALCULATION);
            base.OnFormClosed(e);
        }

        public void OnPropertyEvent(Property property, object propertyArguments)
        {
            if (Property.SAMPLE_CALCULATION != property || this.IsDisposed)
            {
                return;
            }
            List<object> arguments = propertyArguments as List<object>;
            if (arguments == null)
            {
                // the lines were removed
                this.Close();
                return;
            }
            long[] fileTimes = (long[])arguments[1];
            ShowCalculation(arguments[0], fileTimes[0], fileTimes[1]);
        }

        /// <summary>
        /// Kept apart because the chart presentations belong to the WPF chart: this method is only
        /// compiled when the chart sends a calculation, which it can only do where WPF runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowCalculation(object presentations, long measureFileTime, long calculationFileTime)
        {
            DateTime measureTime = DateTime.FromFileTime(measureFileTime);
            DateTime calculationTime = DateTime.FromFileTime(calculationFileTime);
            TimeSpan interval = calculationTime - measureTime;
            timeLabel.Text = "Measure line: " + measureTime.ToString("G") + "    Calculation line: " + calculationTime.ToString("G")
                + Environment.NewLine + "Time between the lines: " + interval.ToString();

            calculationListView.BeginUpdate();
            calculationListView.Items.Clear();
            foreach (ChartPresentation presentation in (List<ChartPresentation>)presentations)
            {
                DataCollectionItem item = presentation.SampleCollectionItem;
                long measureKey = GetKey(item, measureFileTime);
                long calculationKey = GetKey(item, calculationFileTime);
                double? measureValue = item.GetValueDouble(measureKey);
                double? calculationValue = item.GetValueDouble(calculationKey);
                string difference = string.Empty;
                if (measureValue.HasValue && calculationValue.HasValue)
                {
                    difference = (calculationValue.Value - measureValue.Value).ToString("0.##", CultureInfo.CurrentCulture);
                }
                ListViewItem row = new ListViewItem(item.ConfigurationItem.Name);
                row.SubItems.Add(item.GetValueText(measureKey));
                row.SubItems.Add(item.GetValueText(calculationKey));
                row.SubItems.Add(difference);
                row.SubItems.Add(item.ConfigurationItem.Unit ?? string.Empty);
                calculationListView.Items.Add(row);
            }
            calculationListView.EndUpdate();
        }

        /// <summary>
        /// The sample at or after the time, or the last sample for a time past the last one.
        /// </summary>
        private static long GetKey(DataCollectionItem item, long fileTime)
        {
            try
            {
                return item.DataModel.GetNearestKey(fileTime);
            }
            catch (ArgumentException)
            {
                return item.DataModel.GetRowId(item.DataModel.Count - 1);
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
