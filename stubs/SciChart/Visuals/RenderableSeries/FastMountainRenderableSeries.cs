// Stand-in for SciChart's FastMountainRenderableSeries (Abt.Controls.SciChart.Visuals.RenderableSeries):
// the filled on/off series of the nine boolean panes. Compile-only.
using System.Windows.Media;

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public class FastMountainRenderableSeries : BaseRenderableSeries
    {
        public double ZeroLineY { get; set; }

        public Brush AreaBrush { get; set; }
    }
}
