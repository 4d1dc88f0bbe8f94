using Galdetor.Configuration;

namespace Galdetor.Gui
{
    /// <summary>
    /// The legend settings view as its rows see it: the pool of items that no row shows, and
    /// moving a row up or down.
    /// </summary>
    public interface ILegendSettingsView
    {
        /// <summary>
        /// The items of the sample type that no row shows.
        /// </summary>
        SampleViewConfigurationItems GetOptionalItems();

        void SetOptionalItems(SampleViewConfigurationItems optionalItems);

        /// <summary>
        /// Moves the row at position from to position to; the row there takes the place of the
        /// moved one.
        /// </summary>
        void MoveLegendControl(int from, int to);
    }
}
