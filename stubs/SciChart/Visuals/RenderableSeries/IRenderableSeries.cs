// Stand-in for SciChart's IRenderableSeries (Abt.Controls.SciChart.Visuals.RenderableSeries): how a
// series is drawn (its data, visibility and colour). Compile-only.
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        bool IsVisible { get; set; }
        Color SeriesColor { get; set; }
    }
}
