// Stand-in for SciChart's IChartSeriesViewModel (Abt.Controls.SciChart): one entry of
// SciChartSurface.SeriesSource, pairing a data series with its renderable series. Compile-only.
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart
{
    public interface IChartSeriesViewModel
    {
        IDataSeries DataSeries { get; set; }
        IRenderableSeries RenderSeries { get; }
    }
}
