// Stand-in for SciChart's AnnotationCollection (Abt.Controls.SciChart.Visuals.Annotations): the
// annotations of one surface (bound to SciChartSurface.Annotations). Compile-only.
using System.Collections.ObjectModel;

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }
}
