// Stand-in for SciChart's AxisAlignment (Abt.Controls.SciChart.Visuals.Axes): the side an axis is
// drawn on; Chart.xaml sets Left. Compile-only.
namespace Abt.Controls.SciChart.Visuals.Axes
{
    public enum AxisAlignment
    {
        Left
    }
}
