// Stand-in for SciChart's SelectedRangeChangedEventArgs (Abt.Controls.SciChart.Visuals): arguments
// of SciChartScrollbar.SelectedRangeChanged. Compile-only.
using System;

namespace Abt.Controls.SciChart.Visuals
{
    public class SelectedRangeChangedEventArgs : EventArgs
    {
        public IRange SelectedRange { get; private set; }
    }
}
