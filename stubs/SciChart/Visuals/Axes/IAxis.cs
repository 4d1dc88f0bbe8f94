// Stand-in for SciChart's IAxis (Abt.Controls.SciChart.Visuals.Axes): an axis that turns a pixel
// coordinate into a data value (Chart.xaml.cs casts it to DateTime). Compile-only.
using System;

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public interface IAxis
    {
        IComparable GetDataValue(double pixelCoordinate);
    }
}
