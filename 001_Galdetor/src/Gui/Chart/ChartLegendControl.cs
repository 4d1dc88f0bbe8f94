using System.Drawing;
using System.Windows.Forms;
using Galdetor.Data;

namespace Galdetor.Gui.Chart
{
    /// <summary>
    /// Class ChartLegendControl
    /// 
    /// One row of the chart legend: a swatch in the colour of the sample's line, the sample's name
    /// and its value at the time the chart points at. Its children are its direct children, so that
    /// a click on any of them opens the legend settings (ChartPresentationsControl.LegendPanel_Click).
    /// </summary>
    public class ChartLegendControl : UserControl
    {
        private const int rowHeight = 15;

        private DataCollectionItem sampleCollectionItem;

        private Panel colorPanel;
        private Label nameLabel;
        private Label valueLabel;

        /// <summary>
        /// Constructor, creates the legend row of the sample in <paramref name="sampleCollectionItem"/>
        /// </summary>
        public ChartLegendControl(DataCollectionItem sampleCollectionItem)
        {
            this.sampleCollectionItem = sampleCollectionItem;

            SuspendLayout();

            colorPanel = new Panel();
            colorPanel.Name = "colorPanel";
            colorPanel.Dock = DockStyle.Left;
            colorPanel.Width = rowHeight;
            colorPanel.BorderStyle = BorderStyle.FixedSingle;

            valueLabel = new Label();
            valueLabel.Name = "valueLabel";
            valueLabel.Dock = DockStyle.Right;
            valueLabel.Width = 80;
            valueLabel.TextAlign = ContentAlignment.MiddleRight;

            nameLabel = new Label();
            nameLabel.Name = "nameLabel";
            nameLabel.Dock = DockStyle.Fill;
            nameLabel.AutoEllipsis = true;
            nameLabel.TextAlign = ContentAlignment.MiddleLeft;
            nameLabel.Text = sampleCollectionItem.ConfigurationItem.Name;

            // Fill goes in first, so that it takes what the docked swatch and value leave.
            Controls.Add(nameLabel);
            Controls.Add(valueLabel);
            Controls.Add(colorPanel);
            Margin = new Padding(0);
            Size = new Size(250, rowHeight);
            Name = "ChartLegendControl";
            ResumeLayout(false);
        }

        /// <summary>
        /// The colour of the sample's line in the chart.
        /// </summary>
        public Color LegendColor
        {
            get
            {
                return colorPanel.BackColor;
            }
            set
            {
                colorPanel.BackColor = value;
            }
        }

        /// <summary>
        /// Shows the value of the sample at <paramref name="timeValue"/> (a FILETIME row key), with
        /// its unit; empty where the sample has no row at that time.
        /// </summary>
        public void Update(long timeValue)
        {
            string valueText = sampleCollectionItem.GetValueText(timeValue);
            string unit = sampleCollectionItem.ConfigurationItem.Unit;
            if (!string.IsNullOrEmpty(valueText) && !string.IsNullOrEmpty(unit))
            {
                valueText += " " + unit;
            }
            valueLabel.Text = valueText;
        }

        /// <summary>
        /// A row is as wide as the legend panel it is put in.
        /// </summary>
        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
            {
                Width = Parent.ClientSize.Width;
            }
        }
    }
}
