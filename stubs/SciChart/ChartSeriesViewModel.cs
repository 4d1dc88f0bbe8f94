// Stand-in for SciChart's ChartSeriesViewModel (Abt.Controls.SciChart): the stock
// IChartSeriesViewModel; TrendingChart.SeriesViewModel derives from it. Compile-only.
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart
{
    public class ChartSeriesViewModel : IChartSeriesViewModel
    {
        public ChartSeriesViewModel(IDataSeries dataSeries, IRenderableSeries renderSeries)
        {
            DataSeries = dataSeries;
            RenderSeries = renderSeries;
        }

        public IDataSeries DataSeries { get; set; }

        public IRenderableSeries RenderSeries { get; private set; }
    }
}
