using System;

namespace TrendingChart
{
    /// <summary>
    /// Handles Chart.SelectionChanged: a measure line (isMeasureLine true) or a calculation line
    /// (false) was placed at the sample time selectionChangedTime.
    /// </summary>
    public delegate void SelectionChangedHandler(DateTime selectionChangedTime, bool isMeasureLine);
}
