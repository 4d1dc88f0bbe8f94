// Stand-in for SciChart's NumericAxis (Abt.Controls.SciChart.Visuals.Axes): the value axis of each
// pane of the trend chart. Compile-only.
namespace Abt.Controls.SciChart.Visuals.Axes
{
    public class NumericAxis : AxisBase
    {
    }
}
