/*
 * Drives a WPF trending chart made of a temperature chart, a percentage chart and nine boolean
 * strips that share one time axis through the view model's SharedXVisibleRange. Callers add series
 * with AddSeries and stream points through the Add...Point methods. Each point then passes through
 * UpdateVisibleRange, which widens the firstTime–lastTime span and, while sampling with autoscroll
 * on, slides the window to end at that point. Mouse wheel, keyboard, scrollbar and the move
 * buttons change the window width (RangeTime) or its position, and every window change reaches
 * ViewModel_PropertyChanged, which updates the axis labels, drops lines that left the window and
 * syncs the scrollbar. Left clicks place measure lines, shift-clicks place calculation lines and
 * right clicks remove both, with changes reported through SelectionChanged and SelectionDeleted.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace TrendingChart
{
    /// <summary>
    /// Interaction logic for Chart.xaml
    /// </summary>
    public partial class Chart : UserControl, ITrendingChart
    {
        #region members

        /// <summary>
        /// FIFO capacity given to series created by AddSeries and to copies made by SetMaxCapacity;
        /// null gives series with no FIFO limit, and it is only non-null after SetMaxCapacity ran
        /// while sampling.
        /// </summary>
        private int? dataSerieSize = null;

        /// <summary>
        /// Width of the visible window in seconds; the default 360 is six minutes. ResetChart
        /// writes this field directly, so a reset does not raise VisibleRangeChanged.
        /// </summary>
        private int rangeTime = 360;
        /// <summary>
        /// The setter raises VisibleRangeChanged on every assignment, even when the value is
        /// unchanged; SetTimeRange filters out equal values itself.
        /// </summary>
        public int RangeTime
        {
            get { return rangeTime; }
            set
            {
                rangeTime = value;
                if (VisibleRangeChanged != null)
                    VisibleRangeChanged(rangeTime);
            }
        }

        /// <summary>
        /// True while live data is arriving. Only then does UpdateVisibleRange track times and move
        /// the window, and only then can EnableAutoScroll turn autoscroll back on. SetDataComplete
        /// sets it to false.
        /// </summary>
        private bool sampling = false;
        public bool Sampling
        {
            get { return sampling; }
            set { sampling = value; }
        }

        /// <summary>
        /// Earliest and latest point times seen; DateTime.MinValue means no data yet. dayLabel
        /// starts at MinValue.Date so that the first real window always writes the axis title.
        /// </summary>
        private DateTime firstTime = DateTime.MinValue;
        private DateTime lastTime = DateTime.MinValue;
        private DateTime dayLabel = DateTime.MinValue.Date;
        /// <summary>
        /// Each list holds one copy of its line per annotation collection, added in collection
        /// order; the Remove... methods pair copies with collections by that index.
        /// eventAnnotations gets one entry per collection for every event added.
        /// </summary>
        private List<VerticalLineAnnotation> measuerLines = new List<VerticalLineAnnotation>();
        private List<VerticalLineAnnotation> calculationLines = new List<VerticalLineAnnotation>();
        private List<VerticalLineAnnotation> eventAnnotations = new List<VerticalLineAnnotation>();

        /// <summary>
        /// When true, new points and SetTimeRange anchor the right edge of the window to the newest
        /// time instead of keeping the user's position.
        /// </summary>
        private bool autoScroll = true;
        private ChartViewModel ViewModel;

        #endregion

        #region constructors

        /// <summary>
        /// Registers the runtime license key before InitializeComponent builds the XAML charts,
        /// creates the view model before the XAML so it exists when DataContext is set, and
        /// subscribes to its PropertyChanged last so window changes drive the axis, line and
        /// scrollbar updates.
        /// </summary>
        public Chart()
        {
            SciChartSurface.SetRuntimeLicenseKey("YOUR_SCICHART_RUNTIME_LICENSE_KEY");
            ViewModel = new ChartViewModel();
            InitializeComponent();
            DataContext = ViewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        #endregion

        #region helpers

        /// <summary>
        /// Creates a new XyDataSeries with a given fifo capacity of a given size
        /// </summary>
        private XyDataSeries<TX, TY> ResizeFifoSeries<TX, TY>(XyDataSeries<TX, TY> original, int? fifoCapacity) where TX : System.IComparable where TY : System.IComparable
        {
            // Holds the original's SyncRoot while copying, so the X and Y values are read as a
            // consistent pair against any writer that locks the same object. The original is left
            // unchanged; callers must swap in the returned series. With a capacity smaller than
            // the point count, the FIFO keeps only the newest points.
            lock (original.SyncRoot)
            {
                var xyDataSeries = new XyDataSeries<TX, TY>();
                xyDataSeries.FifoCapacity = fifoCapacity;
                xyDataSeries.Append(original.XValues, original.YValues);
                return xyDataSeries;
            }
        }

        /// <summary>
        /// Enable autoscroll if sampling
        /// </summary>
        private void EnableAutoScroll()
        {
            // Has no effect once sampling is false, so after SetDataComplete the history view
            // never scrolls automatically again.
            if (sampling)
                autoScroll = true;
        }

        /// <summary>
        /// Disable autoscroll
        /// </summary>
        private void DisableAutoScroll()
        {
            autoScroll = false;
        }

        #endregion

        #region event handler

        /// <summary>
        /// Ctrl plus wheel zooms the time window by about 10% per notch. Wheel down widens it (360
        /// becomes 360 + 36 = 396 s), and wheel up narrows it (360 becomes 324 s). Below 10 s,
        /// integer division yields 0, so plus adds one second to keep the step moving: 9 becomes 10
        /// or 8. The result is clamped to 1 s through 86400 s (one day).
        /// </summary>
        public void chartUserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Zooming needs at least one temperature series; without one, only the handled flag
            // below is set.
            if (ViewModel.TemperatureChartSeries.Count > 0)
            {
                if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    var newInterval = RangeTime;

                    var min = 1;
                    var max = 24 * 60 * 60;
                    var plus = 0;
                    if (newInterval < 10)
                        plus = 1;

                    if (e.Delta < 0)
                        newInterval = newInterval + (newInterval / 10) + plus;
                    else if (e.Delta > 0)
                        newInterval = newInterval - (newInterval / 10) - plus;

                    if (newInterval < min)
                        newInterval = min;
                    if (newInterval > max)
                        newInterval = max;

                    SetTimeRange(newInterval);
                }
            }

            // Handling the preview event, with or without Ctrl, stops the matching bubbling
            // MouseWheel event from reaching the charts and parents.
            if (e.RoutedEvent != null)
                e.Handled = true;
        }

        /// <summary>
        /// Scrollbar event for Autoscroll
        /// </summary>
        private void scrollBar_SelectedRangeChanged(object sender, SelectedRangeChangedEventArgs e)
        {
            // The window follows the scrollbar, and RangeTime is recomputed from the selected span
            // in whole seconds (90.7 s becomes 90), which also raises VisibleRangeChanged.
            ViewModel.SharedXVisibleRange = e.SelectedRange as DateRange;
            RangeTime = (int)((DateTime)e.SelectedRange.Max).Subtract((DateTime)e.SelectedRange.Min).TotalSeconds;

            // Scrolling is only enabled when the window is no wider than the recorded span; for
            // example, a 360 s window over 300 s of data disables it.
            if (RangeTime > (lastTime - firstTime).TotalSeconds)
                ViewModel.IsScrollEnabled = false;
            else
                ViewModel.IsScrollEnabled = true;

            if (sampling)
            {
                // While sampling, dragging the right edge to within one millisecond of the newest
                // time turns autoscroll back on. Any other position turns it off, so live points
                // no longer move the window.
                if (((DateTime)((SciChartScrollbar)sender).SelectedRange.Max).AddMilliseconds(1) >= lastTime)
                    EnableAutoScroll();
                else
                    DisableAutoScroll();
            }
        }

        /// <summary>
        /// Adds calculation lines
        /// </summary>
        /// <param name="line"></param>
        private void addCalculationLines(VerticalLineAnnotation line)
        {
            // A separate annotation is created for each chart's collection, and every copy is
            // recorded in collection order so RemoveCalculationLines can remove copy i from
            // collection i.
            foreach (var coll in ViewModel.AnnotationCollections)
            {
                var drawnLine = new VerticalLineAnnotation() { X1 = line.X1, Style = line.Style };
                coll.Add(drawnLine);
                calculationLines.Add(drawnLine);
            }
        }

        /// <summary>
        /// Adds measure lines
        /// </summary>
        /// <param name="line"></param>
        private void addMeasureLines(VerticalLineAnnotation line)
        {
            // Same per-collection copying as addCalculationLines, tracked in measuerLines for
            // RemoveMeasureLines.
            foreach (var coll in ViewModel.AnnotationCollections)
            {
                var drawnLine = new VerticalLineAnnotation() { X1 = line.X1, Style = line.Style };
                coll.Add(drawnLine);
                measuerLines.Add(drawnLine);
            }
        }

        /// <summary>
        /// Removes the measure and calculation lines
        /// </summary>
        private void chart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs only when all three series lists have entries. It clears calculation lines,
            // then measure lines, and reports the deletion with the first temperature series'
            // newest X, even if no lines existed.
            if (0 < ViewModel.TemperatureChartSeries.Count && 0 < ViewModel.PercentageChartSeries.Count && 0 < ViewModel.BooleanChartSeries.Count)
            {
                if (0 < calculationLines.Count)
                    RemoveCalculationLines();
                if (0 < measuerLines.Count)
                    RemoveMeasureLines();
                if (SelectionDeleted != null)
                    SelectionDeleted(true, (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMax);
            }
            // The right click is always marked handled, whether or not anything was removed.
            e.Handled = true;
        }

        /// <summary>
        /// Adds a line at the closest point to the x value selected in each chart
        /// </summary>
        private void chart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Three modes: shift-click sets the calculation line, but only once a measure line
            // exists; a plain click sets the first measure line or moves an existing one. Nothing
            // happens unless all three series lists have entries.
            if (0 < ViewModel.TemperatureChartSeries.Count && 0 < ViewModel.PercentageChartSeries.Count && 0 < ViewModel.BooleanChartSeries.Count)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                { 
                    if (measuerLines.Count == 0)
                    {
                        e.Handled = true;
                        return;
                    }

                    // The mouse position relative to the temperature chart's grid panel is
                    // converted to a time through its X axis; that axis is shared by all charts.
                    var xPos1 = Mouse.GetPosition(temperatureChart.GridLinesPanel).X;
                    var x1Value = (DateTime)temperatureChart.XAxis.GetDataValue(xPos1);

                    // Clicks outside the shared visible range are ignored, so a line is never
                    // placed off-screen.
                    if (x1Value < ViewModel.SharedXVisibleRange.Min || x1Value > ViewModel.SharedXVisibleRange.Max)
                    {
                        e.Handled = true;
                        return;
                    }
                    // The old calculation line is removed before the XMin test, so a shift-click
                    // at or before the first sample clears it without placing a new one.
                    if (0 < calculationLines.Count)
                        RemoveCalculationLines();

                    if ((DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMin < x1Value)
                    {
                        // Snaps to the nearest sample of the first temperature series, so every
                        // chart's copy sits at a real sample time of that series rather than at
                        // the raw click time.
                        var index = ViewModel.TemperatureChartSeries[0].DataSeries.FindClosestPoint(x1Value, 0, 0.0, 0.0);
                        var closestXValue = (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XValues[index];
                        var line = new VerticalLineAnnotation() { X1 = closestXValue, Style = (Style)chartUserControl.Resources["calculationLineStyle"] };
                        addCalculationLines(line);

                        // The false flag tells listeners this selection is a calculation line, not
                        // a measure line.
                        if (SelectionChanged != null)
                            SelectionChanged((DateTime)line.X1, false);
                    }
                }
                else
                {
                    // A first measure line needs the click to fall within the first temperature
                    // series' XMin to XMax, inclusive at both ends.
                    if (measuerLines.Count == 0)
                    {
                        var xPos1 = e.GetPosition(temperatureChart.GridLinesPanel).X;
                        var x1Value = (DateTime)temperatureChart.XAxis.GetDataValue(xPos1);

                        if (x1Value < ViewModel.SharedXVisibleRange.Min || x1Value > ViewModel.SharedXVisibleRange.Max)
                        {
                            e.Handled = true;
                            return;
                        }

                        if ((DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMin <= x1Value && (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMax >= x1Value)
                        {
                            var index = ViewModel.TemperatureChartSeries[0].DataSeries.FindClosestPoint(x1Value, 0, 0.0, 0.0);
                            var closestXValue = (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XValues[index];

                            var line = new VerticalLineAnnotation() { X1 = closestXValue, Style = (Style)chartUserControl.Resources["measureLineStyle"] };
                            addMeasureLines(line);

                            if (SelectionChanged != null)
                                SelectionChanged((DateTime)line.X1, true);
                        }
                    }
                    else if (0 < measuerLines.Count)
                    {
                        // Moving removes the old measure copies first, while existing calculation
                        // lines stay. A click at or before the first sample therefore leaves no
                        // measure line.
                        var xPos1 = e.GetPosition(temperatureChart.GridLinesPanel).X;
                        var x1Value = (DateTime)temperatureChart.XAxis.GetDataValue(xPos1);

                        if (x1Value < ViewModel.SharedXVisibleRange.Min || x1Value > ViewModel.SharedXVisibleRange.Max)
                        {
                            e.Handled = true;
                            return;
                        }
                        RemoveMeasureLines();

                        if ((DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMin < x1Value)
                        {
                            var index = ViewModel.TemperatureChartSeries[0].DataSeries.FindClosestPoint(x1Value, 0, 0.0, 0.0);
                            var closestXValue = (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XValues[index];

                            var line = new VerticalLineAnnotation() { X1 = closestXValue, Style = (Style)chartUserControl.Resources["measureLineStyle"] };
                            addMeasureLines(line);

                            if (SelectionChanged != null)
                                SelectionChanged((DateTime)line.X1, true);
                        }
                    }
                }
            }
            // Every left click is marked handled, including ones that changed nothing.
            e.Handled = true;
        }

        #endregion

        #region interface implementations

        /// <summary>
        /// Scrolls to the end of the history
        /// </summary>
        public void SetDataComplete()
        {
            // Autoscroll is turned off and sampling cleared, so later EnableAutoScroll calls do
            // nothing. The span is taken from the first temperature series' bounds, not from
            // tracked point times. Example: with data from 10:00:00 to 10:30:00, the window
            // becomes 10:24:00 to 10:30:00 and scrolling is enabled, because 360 < 1800.
            DisableAutoScroll();
            sampling = false;
            if (ViewModel.TemperatureChartSeries.Count == 0)
                return;
            
            firstTime = (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMin; 
            lastTime = (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMax;
            // Going through the property resets the width and raises VisibleRangeChanged.
            RangeTime = 360;
            if (RangeTime > (lastTime - firstTime).TotalSeconds)
                ViewModel.IsScrollEnabled = false;
            else
                ViewModel.IsScrollEnabled = true;

            ViewModel.SharedXVisibleRange = new DateRange(lastTime.AddSeconds(-RangeTime), lastTime);
        }

        /// <summary>
        /// Updates the visible Range
        /// </summary>
        private void UpdateVisibleRange(DateTime t)
        {
            // Does nothing unless sampling. The first point initialises firstTime, and because
            // lastTime is still MinValue it also sets lastTime. Later points only push out
            // whichever end they exceed.
            if (sampling)
            {
                if (firstTime == DateTime.MinValue)
                    firstTime = t;
                if (t < firstTime)
                {
                    firstTime = t;
                }
                else if (lastTime < t)
                {
                    lastTime = t;
                }

                // With autoscroll on, the window ends at t, the point just appended, not at
                // lastTime. An older, out-of-order point therefore pulls the window back. The
                // 24-hour window applies only while lastTime is still MinValue.
                if (autoScroll)
                {
                    if (DateTime.MinValue != lastTime)
                        ViewModel.SharedXVisibleRange = new DateRange(t.AddSeconds(-RangeTime), t);
                    else
                        ViewModel.SharedXVisibleRange = new DateRange(t.AddHours(-24), t);
                }

                // Recomputed on each point, because the span grows as data arrives: a 360 s window
                // enables scrolling once more than six minutes of data exist.
                if (RangeTime > (lastTime - firstTime).TotalSeconds)
                    ViewModel.IsScrollEnabled = false;
                else
                    ViewModel.IsScrollEnabled = true;
            }
        }

        /// <summary>
        /// Runs on every SharedXVisibleRange change, whatever its source: scrollbar, keys, wheel,
        /// buttons, new points or SetTimeRange.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SharedXVisibleRange"))
            {
                // The axis title shows the date of the window's left edge in the current culture's
                // short date pattern, and is rewritten only when that date changes.
                if (ViewModel.SharedXVisibleRange.Min.Date != dayLabel)
                {
                    dayLabel = ViewModel.SharedXVisibleRange.Min.Date;
                    dateTimeAxis.AxisTitle = dayLabel.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
                }
                // Diff is compared with a DateTime counted from DateTime.MinValue, so this tests
                // for a window shorter than five seconds. A 3 s window shows milliseconds; a 10 s
                // window shows whole seconds.
                var diff = ViewModel.SharedXVisibleRange.Diff;
                if (diff < DateTime.MinValue.AddSeconds(5))
                    dateTimeAxis.SubDayTextFormatting = "HH:mm:ss.fff";
                else
                    dateTimeAxis.SubDayTextFormatting = "HH:mm:ss";
                // All copies share one X1, so checking the first one is enough. When the measure
                // line leaves the window, calculation lines go with it and listeners get
                // SelectionDeleted once.
                if (measuerLines.Count > 0)
                {
                    if ((DateTime)measuerLines[0].X1 < ViewModel.SharedXVisibleRange.Min || ViewModel.SharedXVisibleRange.Max < (DateTime)measuerLines[0].X1)
                    {
                        RemoveMeasureLines();
                        if (calculationLines.Count > 0)
                            RemoveCalculationLines();
                        if (SelectionDeleted != null)
                            SelectionDeleted(true, (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMax);
                    }
                }
                // Reached with lines still present only when the measure line stayed visible; then
                // a calculation line that scrolled out is removed alone. Because the block above
                // empties calculationLines, no second SelectionDeleted is raised.
                if (calculationLines.Count > 0)
                {
                    if ((DateTime)calculationLines[0].X1 < ViewModel.SharedXVisibleRange.Min || ViewModel.SharedXVisibleRange.Max < (DateTime)calculationLines[0].X1)
                    {
                        RemoveCalculationLines();
                        if (SelectionDeleted != null)
                            SelectionDeleted(true, (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMax);
                    }
                }
                // Syncing the scrollbar comes last, so its selection matches the window set by any
                // source.
                scrollBar.SelectedRange = ViewModel.SharedXVisibleRange;
            }
        }

        /// <summary>
        /// Clears all charts and resets their visibility etc.
        /// </summary>
        public void ResetChart()
        {
            // The field is written directly, so no VisibleRangeChanged is raised. Autoscroll is
            // re-enabled only while sampling. Annotations, dataSerieSize and the
            // BooleanChartSeries list are kept, while the boolean strips' bound series are emptied
            // in place.
            rangeTime = 360;
            firstTime = DateTime.MinValue;
            lastTime = DateTime.MinValue;
            EnableAutoScroll();
            ViewModel.TemperatureChartSeries.Clear();
            ViewModel.PercentageChartSeries.Clear();
            if (booleanChart01.RenderableSeries[0].DataSeries != null)
                booleanChart01.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart02.RenderableSeries[0].DataSeries != null)
                booleanChart02.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart03.RenderableSeries[0].DataSeries != null)
                booleanChart03.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart04.RenderableSeries[0].DataSeries != null)
                booleanChart04.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart05.RenderableSeries[0].DataSeries != null)
                booleanChart05.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart06.RenderableSeries[0].DataSeries != null)
                booleanChart06.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart07.RenderableSeries[0].DataSeries != null)
                booleanChart07.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart08.RenderableSeries[0].DataSeries != null)
                booleanChart08.RenderableSeries[0].DataSeries.Clear();
            if (booleanChart09.RenderableSeries[0].DataSeries != null)
                booleanChart09.RenderableSeries[0].DataSeries.Clear();
        }

        /// <summary>
        /// Setzt den Zeitbereich, der in History angezeigt wird.
        /// </summary>
        /// <param name="timeRange"></param>
        public void SetTimeRange(int timeRange)
        {
            // An unchanged width returns early, without raising VisibleRangeChanged or touching
            // the window.
            if (RangeTime == timeRange)
                return;

            RangeTime = timeRange;
            
            // Without any recorded point, only the width is stored; the window is applied when
            // data arrives.
            if (lastTime == DateTime.MinValue || firstTime == DateTime.MaxValue)
                return;

            // Under autoscroll, the new width is anchored to the newest time.
            if (autoScroll)
            {
                ViewModel.SharedXVisibleRange = new DateRange(lastTime.AddSeconds(-RangeTime), lastTime);
            }
            else
            {
                // Otherwise, the window is resized around a centre: the measure line if one
                // exists, else the midpoint of the current window. Example: with a 10:00–10:06
                // window and a new width of 120 s, the centre is 10:03 and the result is
                // 10:02–10:04.
                DateTime middle;
                if (measuerLines.Count > 0)
                {
                    DisableAutoScroll();
                    middle = (DateTime)measuerLines[0].X1;
                }
                else
                    middle = ViewModel.SharedXVisibleRange.Min.AddMilliseconds((ViewModel.SharedXVisibleRange.Max - ViewModel.SharedXVisibleRange.Min).TotalMilliseconds / 2);
                var min = middle.AddSeconds(-RangeTime * 0.5);
                // Zeitbereich passt nicht mehr in die startZeit - endZeit
                if (middle.AddSeconds(RangeTime * 0.5) >= lastTime || firstTime.AddSeconds(RangeTime) >= lastTime)
                {
                    // When the resized window would reach past lastTime, or the data span is
                    // shorter than the width, it snaps to the end. Autoscroll resumes only if no
                    // measure line holds the centre.
                    ViewModel.SharedXVisibleRange = new DateRange(lastTime.AddSeconds(-RangeTime), lastTime);
                    // aktiviert autoscroll
                    if (measuerLines.Count == 0)
                        EnableAutoScroll();
                }
                // Zeitbereich passt nicht mehr in die firstTime - neuestesDatum
                else if (min < firstTime)
                {
                    // When the left edge would fall before the first point, the window starts at
                    // firstTime instead.
                    ViewModel.SharedXVisibleRange = new DateRange(firstTime, firstTime.AddSeconds(RangeTime));
                }
                // passt
                else
                {
                    ViewModel.SharedXVisibleRange = new DateRange(middle.AddSeconds(-RangeTime * 0.5),
                                                        middle.AddSeconds(RangeTime * 0.5));
                }
            }

            // Scrolling is enabled only when the new width fits within the recorded span.
            if (RangeTime > (lastTime - firstTime).TotalSeconds)
                ViewModel.IsScrollEnabled = false;
            else
                ViewModel.IsScrollEnabled = true;
        }

        /// <summary>
        /// Sets the y axis (temperature chart) range
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetTemperatureYAxisRange(double min, double max)
        {
            // Sets the bounds of the existing range object in place instead of assigning a new
            // range.
            ViewModel.TemperatureYAxisRange.Min = min;
            ViewModel.TemperatureYAxisRange.Max = max;
        }

        /// <summary>
        /// Clears all event annotations
        /// </summary>
        public void ClearEventAnnotations()
        {
            if (0 < eventAnnotations.Count)
            {
                foreach (var coll in ViewModel.AnnotationCollections)
                {
                    // Only the event annotations are removed from each chart; measure and
                    // calculation lines stay. It runs only when at least one event annotation exists.
                    foreach (var annotation in eventAnnotations)
                        coll.Remove(annotation);
                }
                // The list is emptied only after every collection dropped its copies, so a later
                // clear finds nothing to remove.
                eventAnnotations.Clear();
            }
        }

        /// <summary>
        /// Sets Annotations of events
        /// </summary>
        public void AddAnnotation(DateTime time, string name, string state)
        {
            // The state text picks the line style; states other than rise, fall and error get an
            // empty Style. Each chart gets its own line with the same time, tooltip and style, and
            // every copy is tracked for ClearEventAnnotations.
            Style style = null;
            string msg = string.Format("Time: {0}\nName: {1}\nState: {2}", time.ToString(), name, state);
            switch (state)
            {
                case "rise":
                    style = (Style)chartUserControl.Resources["riseLineStyle"];
                    break;
                case "fall":
                    style = (Style)chartUserControl.Resources["fallLineStyle"];
                    break;
                case "error":
                    style = (Style)chartUserControl.Resources["errorLineStyle"];
                    break;
                default:
                    style = new Style();
                    break;
            }
            foreach (var coll in ViewModel.AnnotationCollections)
            {
                VerticalLineAnnotation line = new VerticalLineAnnotation() { X1 = time, ToolTip = msg, Style = style };
                coll.Add(line);
                eventAnnotations.Add(line);
            }
        }

        /// <summary>
        /// Sets the max capacity of the data series
        /// </summary>
        /// <param name="capacity"></param>
        public void SetMaxCapacity(int? capacity = null)
        {
            // A capacity applies only while sampling; otherwise series become unlimited, so
            // history loaded after sampling keeps every point. Each series is replaced by a copy
            // holding the new capacity, and each is assumed to be an XyDataSeries of DateTime and
            // double.
            if (sampling)
                dataSerieSize = capacity;
            else
                dataSerieSize = null;

            foreach (var item in ViewModel.TemperatureChartSeries)
            {
                item.DataSeries = ResizeFifoSeries(item.DataSeries as XyDataSeries<DateTime, double>, dataSerieSize);
            }
            foreach (var item in ViewModel.PercentageChartSeries)
            {
                item.DataSeries = ResizeFifoSeries(item.DataSeries as XyDataSeries<DateTime, double>, dataSerieSize);
            }
            foreach (var item in ViewModel.BooleanChartSeries)
            {
                item.DataSeries = ResizeFifoSeries(item.DataSeries as XyDataSeries<DateTime, double>, dataSerieSize);
                // The boolean strips are still bound to the old series objects, so positioned
                // series are re-enabled to bind their strip to the new copy. Unpositioned ones
                // (-1) are skipped.
                if (item.Position > -1)
                    EnableSeries(ChartType.Boolean, ViewModel.BooleanChartSeries.IndexOf(item), item.Position);
            }
        }

        /// <summary>
        /// Removes lines for calculation
        /// </summary>
        public void RemoveCalculationLines()
        {
            // Pairs collection i with copy i, which relies on addCalculationLines having added
            // exactly one copy per collection in the same order.
            if (0 < calculationLines.Count)
            {
                int i = 0;
                foreach (var coll in ViewModel.AnnotationCollections)
                {
                    coll.Remove(calculationLines[i]);
                    i++;
                }
                calculationLines.Clear();
            }
        }

        /// <summary>
        /// Removes measure lines
        /// </summary>
        public void RemoveMeasureLines()
        {
            // Same index pairing as RemoveCalculationLines, relying on addMeasureLines'
            // per-collection order.
            if (0 < measuerLines.Count)
            {
                int i = 0;
                foreach (var coll in ViewModel.AnnotationCollections)
                {
                    coll.Remove(measuerLines[i]);
                    i++;
                }
                measuerLines.Clear();
            }
        }

        /// <summary>
        /// Change the color the displayed series
        /// </summary>
        public void ChangeLineColor(ChartType chartType, int key, System.Windows.Media.Color color)
        {
            // The key is the list index that AddSeries returned for that chart type. For boolean
            // series, only the view model's renderable series is recoloured.
            switch (chartType)
            {
                case ChartType.Temperature:
                    ViewModel.TemperatureChartSeries[key].RenderSeries.SeriesColor = color;
                    break;
                case ChartType.Percentage:
                    ViewModel.PercentageChartSeries[key].RenderSeries.SeriesColor = color;
                    break;
                case ChartType.Boolean:
                    ViewModel.BooleanChartSeries[key].RenderSeries.SeriesColor = color;
                    break;
            }
        }

        /// <summary>
        /// Moves the window back by half its width, keeping the width. Example: 10:00–10:06 at 360
        /// s becomes 9:57–10:03, or firstTime to firstTime plus the width if 9:57 precedes
        /// firstTime. It does nothing until a first point is recorded, but always turns autoscroll
        /// off.
        /// </summary>
        private void ScrollLeft()
        {
            DisableAutoScroll();
            var min = ViewModel.SharedXVisibleRange.Min;

            if (firstTime != DateTime.MinValue)
            {
                if (min.AddSeconds(-(RangeTime * 0.5)) >= firstTime)
                    ViewModel.SharedXVisibleRange = new DateRange(ViewModel.SharedXVisibleRange.Min.AddSeconds(-(RangeTime * 0.5)), ViewModel.SharedXVisibleRange.Max.AddSeconds(-(RangeTime * 0.5)));
                else
                    ViewModel.SharedXVisibleRange = new DateRange(firstTime, firstTime.AddSeconds(rangeTime));
            }
        }

        /// <summary>
        /// Moves the window forward by half its width. When that would pass lastTime, it snaps to
        /// end at lastTime and resumes autoscroll, which takes effect only while sampling.
        /// </summary>
        private void ScrollRight()
        {
            DisableAutoScroll();
            var max = ViewModel.SharedXVisibleRange.Max;
            if (lastTime != DateTime.MinValue)
            {
                if (max.AddSeconds(RangeTime * 0.5) <= lastTime)
                    ViewModel.SharedXVisibleRange = new DateRange(ViewModel.SharedXVisibleRange.Min.AddSeconds(RangeTime * 0.5), ViewModel.SharedXVisibleRange.Max.AddSeconds(RangeTime * 0.5));
                else
                {
                    ViewModel.SharedXVisibleRange = new DateRange(lastTime.AddSeconds(-rangeTime), lastTime);
                    EnableAutoScroll();
                }
            }
        }

        /// <summary>
        /// Arrow state is read from Keyboard rather than e.Key, so a held arrow scrolls on any key
        /// press; Up acts as Left and Down as Right. Arrows are tested first, so Ctrl plus an arrow
        /// also scrolls.
        /// </summary>
        public void ChartUserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Up))
            {
                ScrollLeft();
                if (e.RoutedEvent != null)
                    e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.Right) || Keyboard.IsKeyDown(Key.Down))
            {
                ScrollRight();
                if (e.RoutedEvent != null)
                    e.Handled = true;
            }
            else if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl plus a digit picks a preset width in seconds: 1 to 3 give 1–3 minutes, 4
                // gives 10 minutes, 5 gives 30 minutes, 6 gives one hour, 7 to 9 give 3, 6 and 12
                // hours, and 0 gives 24 hours. Other keys with Ctrl leave the event unhandled.
                int? timeRange = null;
                switch (e.Key)
                {
                    case Key.D1:
                        timeRange = 1 * 60;
                        break;
                    case Key.D2:
                        timeRange = 2 * 60;
                        break;
                    case Key.D3:
                        timeRange = 3 * 60;
                        break;
                    case Key.D4:
                        timeRange = 10 * 60;
                        break;
                    case Key.D5:
                        timeRange = 30 * 60;
                        break;
                    case Key.D6:
                        timeRange = 60 * 60;
                        break;
                    case Key.D7:
                        timeRange = 3 * 60 * 60;
                        break;
                    case Key.D8:
                        timeRange = 6 * 60 * 60;
                        break;
                    case Key.D9:
                        timeRange = 12 * 60 * 60;
                        break;
                    case Key.D0:
                        timeRange = 24 * 60 * 60;
                        break;
                }
                if (timeRange != null)
                {
                    SetTimeRange((int)timeRange);
                    if (e.RoutedEvent != null)
                        e.Handled = true;
                }
            }
        }
        

        /// <summary>
        /// Appends a percentage point
        /// </summary>
        public void AddPercentagePoint(int key, DateTime t, double value)
        {
            // The key must be a valid index once any percentage series exists. The window update
            // runs even when nothing was appended.
            if (ViewModel.PercentageChartSeries.Count != 0)
                (ViewModel.PercentageChartSeries[key].DataSeries as XyDataSeries<DateTime, double>).Append(t, value);
            UpdateVisibleRange(t);
        }

        /// <summary>
        /// Appends a temperature point
        /// </summary>
        public void AddTemperaturePoint(int key, DateTime t, double value)
        {
            // The scrollbar is bound to the temperature X axis on the first temperature point, so
            // it only starts working once such data arrives.
            if (scrollBar.Axis == null)
                scrollBar.Axis = temperatureXAxis;
            if (ViewModel.TemperatureChartSeries.Count != 0)
                (ViewModel.TemperatureChartSeries[key].DataSeries as XyDataSeries<DateTime, double>).Append(t, value);
            UpdateVisibleRange(t);
        }

        /// <summary>
        /// Appends a boolean point
        /// </summary>
        public void AddBooleanPoint(int key, DateTime t, bool? value)
        {
            // A null value becomes NaN, which leaves a gap. True and false map to 1 and 0 against
            // the mountain series' zero line at 0.
            if (ViewModel.BooleanChartSeries.Count != 0)
            {
                var dataSeries = ViewModel.BooleanChartSeries[key].DataSeries as XyDataSeries<DateTime, double>;
                if (value == null)
                    dataSeries.Append(t, double.NaN);
                else if (true == value)
                    dataSeries.Append(t, 1);
                else if (false == value)
                    dataSeries.Append(t, 0);
            }
            UpdateVisibleRange(t);
        }

        /// <summary>
        /// Sets the Visible Range
        /// </summary>
        public void SetVisibleRange()
        {
            // Only under autoscroll: it moves the window to end at the first temperature series'
            // newest X with the current width.
            if (ViewModel.TemperatureChartSeries.Count > 0 && autoScroll)
                ViewModel.SharedXVisibleRange = new DateRange(((DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMax).AddSeconds(-RangeTime), (DateTime)ViewModel.TemperatureChartSeries[0].DataSeries.XMax);
        }

        /// <summary>
        /// Enables a series
        /// </summary>
        public void EnableSeries(ChartType chartType, int key, int position)
        {
            // The key indexes the list for the chart type. For boolean series, position picks one
            // of nine strips (0–8); that strip's single renderable series is given this series'
            // data and shown. The Position is stored so that SetMaxCapacity and
            // ResetBooleanPositions can find the strip later. Other positions store the value but
            // bind no strip.
            switch (chartType)
            {
                case ChartType.Temperature:
                    ViewModel.TemperatureChartSeries[key].RenderSeries.IsVisible = true;
                    break;
                case ChartType.Percentage:
                    ViewModel.PercentageChartSeries[key].RenderSeries.IsVisible = true;
                    break;
                case ChartType.Boolean:
                    ViewModel.BooleanChartSeries[key].Position = position;
                    ViewModel.BooleanChartSeries[key].RenderSeries.IsVisible = true;
                    switch (position)
                    {
                        case 0:
                            booleanChart01.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart01.RenderableSeries[0].IsVisible = true;
                            renderableSeries01 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 1:
                            booleanChart02.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart02.RenderableSeries[0].IsVisible = true;
                            renderableSeries02 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 2:
                            booleanChart03.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart03.RenderableSeries[0].IsVisible = true;
                            renderableSeries03 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 3:
                            booleanChart04.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart04.RenderableSeries[0].IsVisible = true;
                            renderableSeries04 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 4:
                            booleanChart05.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart05.RenderableSeries[0].IsVisible = true;
                            renderableSeries05 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 5:
                            booleanChart06.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart06.RenderableSeries[0].IsVisible = true;
                            renderableSeries06 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 6:
                            booleanChart07.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart07.RenderableSeries[0].IsVisible = true;
                            renderableSeries07 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 7:
                            booleanChart08.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart08.RenderableSeries[0].IsVisible = true;
                            renderableSeries08 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                        case 8:
                            booleanChart09.RenderableSeries[0].DataSeries = ViewModel.BooleanChartSeries[key].DataSeries;
                            booleanChart09.RenderableSeries[0].IsVisible = true;
                            renderableSeries09 = ViewModel.BooleanChartSeries[key].RenderSeries as FastMountainRenderableSeries;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Disables a series
        /// </summary>
        public void DisableSeries(ChartType chartType, int key, int position)
        {
            // Position -1 marks the boolean series as placed on no strip. The strip is hidden but
            // keeps its data series bound, so ResetChart still clears that data.
            switch (chartType)
            {
                case ChartType.Temperature:
                    ViewModel.TemperatureChartSeries[key].RenderSeries.IsVisible = false;
                    break;
                case ChartType.Percentage:
                    ViewModel.PercentageChartSeries[key].RenderSeries.IsVisible = false;
                    break;
                case ChartType.Boolean:
                    ViewModel.BooleanChartSeries[key].Position = -1;
                    ViewModel.BooleanChartSeries[key].RenderSeries.IsVisible = false;
                    switch (position)
                    {
                        case 0:
                            booleanChart01.RenderableSeries[0].IsVisible = false;
                            break;
                        case 1:
                            booleanChart02.RenderableSeries[0].IsVisible = false;
                            break;
                        case 2:
                            booleanChart03.RenderableSeries[0].IsVisible = false;
                            break;
                        case 3:
                            booleanChart04.RenderableSeries[0].IsVisible = false;
                            break;
                        case 4:
                            booleanChart05.RenderableSeries[0].IsVisible = false;
                            break;
                        case 5:
                            booleanChart06.RenderableSeries[0].IsVisible = false;
                            break;
                        case 6:
                            booleanChart07.RenderableSeries[0].IsVisible = false;
                            break;
                        case 7:
                            booleanChart08.RenderableSeries[0].IsVisible = false;
                            break;
                        case 8:
                            booleanChart09.RenderableSeries[0].IsVisible = false;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides every boolean series that is placed on a strip, using its list index as the key
        /// DisableSeries expects.
        /// </summary>
        public void ResetBooleanPositions()
        {
            if (0 < ViewModel.BooleanChartSeries.Count)
            {
                foreach (SeriesViewModel item in ViewModel.BooleanChartSeries)
                {
                    if (item.Position > -1)
                        DisableSeries(ChartType.Boolean, ViewModel.BooleanChartSeries.IndexOf(item), item.Position);
                }
            }
        }

        /// <summary>
        /// Removes all points of a given type
        /// </summary>
        public void Clear(ChartType type, int key)
        {
        }

        /// <summary>
        /// Adds a series with given parameters in chart object
        /// </summary>
        public int AddSeries(ChartType chartType, bool enabled)
        {
            // Autoscroll resumes only while sampling. The first value colour is read up front, so
            // ValueColors needs at least one entry even for boolean series, and System.Drawing
            // colours are converted to WPF colours.
            EnableAutoScroll();
            int key = -1;
            System.Drawing.Color color = ViewModel.ValueColors[0];
            System.Windows.Media.Color customColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            try
            {
                if (chartType == ChartType.Temperature)
                {
                    // The Nth temperature series gets the Nth value colour when one exists; later
                    // ones fall back to the first colour.
                    if (ViewModel.ValueColors.Count() > ViewModel.TemperatureChartSeries.Count)
                    {
                        color = ViewModel.ValueColors[ViewModel.TemperatureChartSeries.Count];
                        customColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
                    }
                    ViewModel.TemperatureChartSeries.Add(new ChartSeriesViewModel(
                      new XyDataSeries<DateTime, double>()
                      {
                          FifoCapacity = dataSerieSize
                      },
                      new FastLineRenderableSeries()
                      {
                          SeriesColor = customColor,
                          IsVisible = enabled,
                          StrokeThickness = 1,
                          AntiAliasing = false,
                          SnapsToDevicePixels = true
                      }));
                    // The returned key is the new series' index, which all key-based methods
                    // expect. It stays -1 for an unknown chart type.
                    if (ViewModel.TemperatureChartSeries.Count != 0)
                        key = ViewModel.TemperatureChartSeries.Count - 1;
                }
                else if (chartType == ChartType.Percentage)
                {
                    // Colour choice follows the same rule as temperature series, indexed by the
                    // percentage series count.
                    if (ViewModel.ValueColors.Count() > ViewModel.PercentageChartSeries.Count)
                    {
                        color = ViewModel.ValueColors[ViewModel.PercentageChartSeries.Count];
                        customColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
                    }
                    ViewModel.PercentageChartSeries.Add(new ChartSeriesViewModel(
                      new XyDataSeries<DateTime, double>()
                      {
                          FifoCapacity = dataSerieSize
                      },
                      new FastLineRenderableSeries()
                      {
                          SeriesColor = customColor,
                          IsVisible = enabled,
                          StrokeThickness = 1,
                          AntiAliasing = false,
                          SnapsToDevicePixels = true
                      }));
                    if (ViewModel.PercentageChartSeries.Count != 0)
                        key = ViewModel.PercentageChartSeries.Count - 1;
                }
                else if (chartType == ChartType.Boolean)
                {
                    // Boolean colours alternate in pairs of series: counts 0 and 1 give (0/2) % 2
                    // = 0 and colour 255,255,128; counts 2 and 3 give 1 and white; counts 4 and 5
                    // give colour 255,255,128 again.
                    if ((ViewModel.BooleanChartSeries.Count / 2) % 2 == 1)
                        customColor = System.Windows.Media.Color.FromRgb(255, 255, 255);
                    else
                        customColor = System.Windows.Media.Color.FromRgb(255, 255, 128);
                    ViewModel.BooleanChartSeries.Add(new SeriesViewModel(
                      new XyDataSeries<DateTime, double>()
                      {
                          FifoCapacity = dataSerieSize
                      },
                      new FastMountainRenderableSeries()
                      {
                          SeriesColor = customColor,
                          IsVisible = enabled,
                          ZeroLineY = 0.0,
                          StrokeThickness = 1,
                          AreaBrush = new SolidColorBrush(customColor)
                      }));
                    if (ViewModel.BooleanChartSeries.Count != 0)
                        key = ViewModel.BooleanChartSeries.Count - 1;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return key;
        }

            #endregion

        #region events

        /// <summary>
        /// Raised with the snapped time and true for a measure line, false for a calculation line.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Raised after lines are removed, by a right click or by scrolling them out of view, with
        /// the newest temperature time.
        /// </summary>
        public event DeleteSelectionHandler SelectionDeleted;

        /// <summary>
        /// Raised by the RangeTime setter with the new width in seconds.
        /// </summary>
        public event VisibleRangeChangedHandler VisibleRangeChanged;

        #endregion

        #region "button events"

        /// <summary>
        /// moves the chart left on buttonclick
        /// </summary>
        private void btnMoveLeftClick(object sender, RoutedEventArgs e)
        {
            // Same half-window shift back as the Left and Up keys.
            ScrollLeft();
            e.Handled = true;
        }

        /// <summary>
        /// moves the chart right on buttonclick
        /// </summary>
        private void btnMoveRightClick(object sender, RoutedEventArgs e)
        {
            // Same half-window shift forward as the Right and Down keys, which can resume
            // autoscroll at the end.
            ScrollRight();
            e.Handled = true;
        }

        #endregion

    }
}
