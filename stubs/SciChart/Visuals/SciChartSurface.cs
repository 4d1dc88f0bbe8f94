// Stand-in for SciChart's SciChartSurface (Abt.Controls.SciChart.Visuals): one chart pane of
// Chart.xaml (temperature, percentage and the nine on/off panes). Compile-only: it draws nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.Visuals
{
    public class SciChartSurface : Control
    {
        public static readonly DependencyProperty SeriesSourceProperty = DependencyProperty.Register(
            "SeriesSource", typeof(ObservableCollection<IChartSeriesViewModel>), typeof(SciChartSurface));

        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(
            "Annotations", typeof(AnnotationCollection), typeof(SciChartSurface));

        private readonly ObservableCollection<IRenderableSeries> renderableSeries = new ObservableCollection<IRenderableSeries>();

        /// <summary>
        /// This stub ignores the key; SciChart registers it as the runtime license.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public ObservableCollection<IChartSeriesViewModel> SeriesSource
        {
            get { return (ObservableCollection<IChartSeriesViewModel>)GetValue(SeriesSourceProperty); }
            set { SetValue(SeriesSourceProperty, value); }
        }

        public AnnotationCollection Annotations
        {
            get { return (AnnotationCollection)GetValue(AnnotationsProperty); }
            set { SetValue(AnnotationsProperty, value); }
        }

        public IAxis XAxis { get; set; }

        public IAxis YAxis { get; set; }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return renderableSeries; }
        }

        /// <summary>
        /// The plot area; Chart.xaml.cs takes mouse positions relative to it.
        /// </summary>
        public UIElement GridLinesPanel
        {
            // This stub returns null; SciChart returns the surface's grid-lines panel.
            get { return null; }
        }
    }
}
