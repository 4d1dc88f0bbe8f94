namespace TrendingChart
{
    /// <summary>
    /// Handles Chart.VisibleRangeChanged: the visible time window is now seconds wide.
    /// </summary>
    public delegate void VisibleRangeChangedHandler(int seconds);
}
