// Stand-in for SciChart's VerticalLineAnnotation (Abt.Controls.SciChart.Visuals.Annotations): the
// measure, calculation and event lines of the trend chart, placed at X1 and styled through Stroke
// and StrokeThickness (Chart.xaml styles). Compile-only: it draws nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public class VerticalLineAnnotation : Control, IAnnotation
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(VerticalLineAnnotation));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(VerticalLineAnnotation), new PropertyMetadata(1.0));

        public IComparable X1 { get; set; }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
    }
}
