// Stand-in for SciChart's IRange (Abt.Controls.SciChart): an axis or selection range whose ends are
// read as IComparable (Chart.xaml.cs casts them to DateTime). Compile-only.
using System;

namespace Abt.Controls.SciChart
{
    public interface IRange
    {
        IComparable Min { get; }
        IComparable Max { get; }
    }
}
