// Stand-in for SciChart's IViewportManager (Abt.Controls.SciChart): zoom-to-fit of a chart
// (ChartViewModel.ZoomExtentsCommand). Compile-only.
using System;

namespace Abt.Controls.SciChart
{
    public interface IViewportManager
    {
        void AnimateZoomExtents(TimeSpan duration);
    }
}
