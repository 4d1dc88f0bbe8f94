// Stand-in for SciChart's IChildPane (Abt.Controls.SciChart): marks a pane view model of a chart
// group (TrendingChart.BaseChartPaneViewModel). Compile-only; the callers use it as a type only.
namespace Abt.Controls.SciChart
{
    public interface IChildPane
    {
    }
}
