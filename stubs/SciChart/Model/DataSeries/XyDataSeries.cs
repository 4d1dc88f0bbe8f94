// Stand-in for SciChart's XyDataSeries<TX, TY> (Abt.Controls.SciChart.Model.DataSeries): the
// DateTime/double series of the trend chart, optionally a FIFO of FifoCapacity points.
// Compile-only: it keeps no points.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public class XyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();
        private readonly object syncRoot = new object();

        public int? FifoCapacity { get; set; }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public IList<TX> XValues
        {
            get { return xValues; }
        }

        public IList<TY> YValues
        {
            get { return yValues; }
        }

        IList IDataSeries.XValues
        {
            get { return xValues; }
        }

        public IComparable XMin
        {
            get { return null; }
        }

        public IComparable XMax
        {
            get { return null; }
        }

        /// <summary>
        /// Empty in this stub, so XValues stays empty; SciChart's XyDataSeries stores the point
        /// and, with FifoCapacity set, drops the oldest.
        /// </summary>
        public void Append(TX x, TY y)
        {
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
        }

        public int FindClosestPoint(IComparable x, IComparable y, double xTolerance, double yTolerance)
        {
            return -1;
        }

        public void Clear()
        {
        }
    }
}
