using Galdetor.Configuration;

namespace Galdetor.Gui
{
    /// <summary>
    /// One row of the legend settings view: an item of the legend with its colour, visibility and
    /// position.
    /// </summary>
    public interface ILegendSettingsRowControl
    {
        /// <summary>
        /// The position of the row, which is also the position of its item in the legend.
        /// </summary>
        int Order { get; set; }

        /// <summary>
        /// Offers the row's item and the optional items again after the pool changed.
        /// </summary>
        void Update();

        SampleViewConfigurationItem SelectedItem { get; }
    }
}
