// Stand-in for SciChart's IDataSeries (Abt.Controls.SciChart.Model.DataSeries): the points of one
// series, read untyped by Chart.xaml.cs (XValues, XMin, XMax, FindClosestPoint). Compile-only.
using System;
using System.Collections;

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public interface IDataSeries
    {
        IList XValues { get; }
        IComparable XMin { get; }
        IComparable XMax { get; }

        /// <summary>
        /// Index of the point closest to (x, y). Chart.xaml.cs calls it as (time, 0, 0.0, 0.0).
        /// </summary>
        int FindClosestPoint(IComparable x, IComparable y, double xTolerance, double yTolerance);

        void Clear();
    }
}
