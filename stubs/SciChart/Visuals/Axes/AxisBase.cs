// Stand-in for SciChart's AxisBase (Abt.Controls.SciChart.Visuals.Axes): what DateTimeAxis and
// NumericAxis share in Chart.xaml (VisibleRange, bound TwoWay; AxisAlignment; AxisTitle).
// Compile-only: it draws nothing and converts no coordinates.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            "VisibleRange", typeof(IRange), typeof(AxisBase));

        public IRange VisibleRange
        {
            get { return (IRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        public AxisAlignment AxisAlignment { get; set; }

        public object AxisTitle { get; set; }

        public IComparable GetDataValue(double pixelCoordinate)
        {
            return null;
        }
    }
}
