using System;

namespace TrendingChart
{
    /// <summary>
    /// Handles Chart.SelectionDeleted: the measure and calculation lines were removed (delete is
    /// true); lastDateTime is the newest time of the first temperature series.
    /// </summary>
    public delegate void DeleteSelectionHandler(bool delete, DateTime lastDateTime);
}
