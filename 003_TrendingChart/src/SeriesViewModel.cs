using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace TrendingChart
{
    /// <summary>
    /// A boolean series of the chart together with the on/off pane it is shown in.
    /// </summary>
    public class SeriesViewModel : ChartSeriesViewModel
    {
        /// <summary>
        /// The pane the series is shown in, 0 to 8 for booleanChart01 to booleanChart09; -1 means not
        /// placed (a new series, or one that DisableSeries took off its pane).
        /// </summary>
        private int position = -1;

        public SeriesViewModel(IDataSeries dataSeries, IRenderableSeries renderSeries)
            : base(dataSeries, renderSeries)
        {
        }

        public int Position
        {
            get { return position; }
            set { position = value; }
        }
    }
}
