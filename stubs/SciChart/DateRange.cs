// Stand-in for SciChart's DateRange (Abt.Controls.SciChart): the shared X range of the trend chart
// (ChartViewModel.SharedXVisibleRange). Compile-only.
using System;

namespace Abt.Controls.SciChart
{
    public class DateRange : IRange
    {
        public DateRange(DateTime min, DateTime max)
        {
            Min = min;
            Max = max;
        }

        public DateTime Min { get; set; }

        public DateTime Max { get; set; }

        /// <summary>
        /// The width as a DateTime counted from DateTime.MinValue (Chart.xaml.cs compares it with
        /// DateTime.MinValue.AddSeconds(5)).
        /// </summary>
        public DateTime Diff
        {
            get { return DateTime.MinValue + (Max - Min); }
        }

        IComparable IRange.Min
        {
            get { return Min; }
        }

        IComparable IRange.Max
        {
            get { return Max; }
        }
    }
}
