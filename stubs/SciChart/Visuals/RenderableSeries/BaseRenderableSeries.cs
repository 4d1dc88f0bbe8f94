// Stand-in for SciChart's BaseRenderableSeries (Abt.Controls.SciChart.Visuals.RenderableSeries): what
// the line and mountain series of the trend chart share. Compile-only: it draws nothing.
using System.Windows.Controls;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public IDataSeries DataSeries { get; set; }

        /// <summary>
        /// Settable, unlike UIElement.IsVisible, which it hides (Chart.xaml sets IsVisible="False").
        /// </summary>
        public new bool IsVisible { get; set; }

        public Color SeriesColor { get; set; }

        public int StrokeThickness { get; set; }
    }
}
