// Stand-in for SciChart's DateTimeAxis (Abt.Controls.SciChart.Visuals.Axes): the time axis of the
// trend chart. Compile-only.
namespace Abt.Controls.SciChart.Visuals.Axes
{
    public class DateTimeAxis : AxisBase
    {
        /// <summary>
        /// Label format for ranges within one day, e.g. "HH:mm:ss".
        /// </summary>
        public string SubDayTextFormatting { get; set; }
    }
}
