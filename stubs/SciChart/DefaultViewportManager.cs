// Stand-in for SciChart's DefaultViewportManager (Abt.Controls.SciChart). Compile-only: it is not
// attached to any surface here, so zooming does nothing.
using System;

namespace Abt.Controls.SciChart
{
    public class DefaultViewportManager : IViewportManager
    {
        public void AnimateZoomExtents(TimeSpan duration)
        {
        }
    }
}
