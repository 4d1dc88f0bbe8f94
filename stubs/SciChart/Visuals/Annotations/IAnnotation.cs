// Stand-in for SciChart's IAnnotation (Abt.Controls.SciChart.Visuals.Annotations): an item of a
// surface's AnnotationCollection. Compile-only; the callers use it as a type only.
namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public interface IAnnotation
    {
    }
}
