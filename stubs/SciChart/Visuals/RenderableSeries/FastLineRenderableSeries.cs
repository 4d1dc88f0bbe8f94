// Stand-in for SciChart's FastLineRenderableSeries (Abt.Controls.SciChart.Visuals.RenderableSeries):
// the temperature and percentage lines. Compile-only.
namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
        public bool AntiAliasing { get; set; }
    }
}
