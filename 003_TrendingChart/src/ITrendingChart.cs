using System;
using System.Windows.Input;

namespace TrendingChart
{
    /// <summary>
    /// The trend chart as the WinForms side drives it (Galdetor.Gui.Chart: SamplesChart,
    /// ChartPresentationsControl, ChartPresentation, ChartAnalysisEventsControl). Series are
    /// addressed by ChartType and the key AddSeries returned.
    /// </summary>
    public interface ITrendingChart
    {
        /// <summary>
        /// True while samples are being recorded: the window follows the newest point and
        /// SetMaxCapacity limits the series.
        /// </summary>
        bool Sampling { get; set; }

        /// <summary>
        /// Adds a series and returns its key, or -1 for an unknown chart type.
        /// </summary>
        int AddSeries(ChartType chartType, bool enabled);

        void AddTemperaturePoint(int key, DateTime t, double value);

        void AddPercentagePoint(int key, DateTime t, double value);

        /// <summary>
        /// Appends an on/off point; null leaves a gap.
        /// </summary>
        void AddBooleanPoint(int key, DateTime t, bool? value);

        /// <summary>
        /// Shows a series; a boolean series is placed on the on/off pane at position (0 to 8).
        /// </summary>
        void EnableSeries(ChartType chartType, int key, int position);

        void DisableSeries(ChartType chartType, int key, int position);

        void ResetBooleanPositions();

        void ChangeLineColor(ChartType chartType, int key, System.Windows.Media.Color color);

        void Clear(ChartType type, int key);

        /// <summary>
        /// Clears all series and the time window.
        /// </summary>
        void ResetChart();

        /// <summary>
        /// Recording has ended: stops following and shows the last six minutes.
        /// </summary>
        void SetDataComplete();

        /// <summary>
        /// Limits every series to the newest capacity points while sampling; null means no limit.
        /// </summary>
        void SetMaxCapacity(int? capacity = null);

        void SetVisibleRange();

        /// <summary>
        /// Sets the width of the visible time window in seconds.
        /// </summary>
        void SetTimeRange(int timeRange);

        void SetTemperatureYAxisRange(double min, double max);

        /// <summary>
        /// Adds an event line; state "rise", "fall" or "error" selects its style.
        /// </summary>
        void AddAnnotation(DateTime time, string name, string state);

        void ClearEventAnnotations();

        void RemoveMeasureLines();

        void RemoveCalculationLines();

        /// <summary>
        /// Keyboard entry point: arrows scroll, Ctrl+0..9 choose the time window.
        /// </summary>
        void ChartUserControl_KeyDown(object sender, KeyEventArgs e);

        event SelectionChangedHandler SelectionChanged;

        event DeleteSelectionHandler SelectionDeleted;

        event VisibleRangeChangedHandler VisibleRangeChanged;
    }
}
