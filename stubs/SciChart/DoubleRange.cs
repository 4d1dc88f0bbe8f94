// Stand-in for SciChart's DoubleRange (Abt.Controls.SciChart): the temperature Y axis range
// (ChartViewModel.TemperatureYAxisRange). Compile-only.
using System;

namespace Abt.Controls.SciChart
{
    public class DoubleRange : IRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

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
