// Stand-in for SciChart's SciChartScrollbar (Abt.Controls.SciChart.Visuals): the scrollbar under the
// trend chart that selects the visible time range of an axis. Compile-only: it draws nothing and
// never raises SelectedRangeChanged.
using System;
using System.Windows.Controls;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Abt.Controls.SciChart.Visuals
{
    public class SciChartScrollbar : Control
    {
        public IAxis Axis { get; set; }

        public IRange SelectedRange { get; set; }

        public event EventHandler<SelectedRangeChangedEventArgs> SelectedRangeChanged
        {
            add { }
            remove { }
        }
    }
}
