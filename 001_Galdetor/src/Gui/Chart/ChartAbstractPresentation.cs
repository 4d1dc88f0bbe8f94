/*
 * Connects one chart series and its legend control to a single data collection item's model. The
 * constructor attaches the series to the given vertical axis and lets the subclass set the series
 * up in InitializeSeries. It then replays every existing row key through the abstract UpdateSeries
 * and subscribes to DataAdded, so later keys take the same path. Subclasses turn each key's value
 * into a point and pass it to AddValueToLine, which handles a pending break and drops the oldest
 * points once MaxXValues is exceeded. Colour and visibility are kept in step between the series
 * and the legend.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Steema.TeeChart.Styles;
using Steema.TeeChart;
using System.Drawing;
using Steema.TeeChart.Drawing;

#endregion

namespace Galdetor.Gui.Chart
{
    public abstract class ChartAbstractPresentation
    {
        #region Variables

        protected Series sampleSeries;
        protected Galdetor.Data.DataCollectionItem sampleCollectionItem;
        protected ChartLegendControl legendControl;

        /// <summary>
        /// Set by BreakLine and cleared by the next AddValueToLine call, which then adds the gap
        /// value instead of the value it was given.
        /// </summary>
        private bool doBreakSeries;
        private bool isVisible;
        private Galdetor.Data.SampleType sampleType;
        /// <summary>
        /// Shared by every presentation. It must hold a value before the first presentation is
        /// built, because the constructor replays existing rows into AddValueToLine, which reads
        /// MaxXValues.Value.
        /// </summary>
        private static int? maxXValues;

        #endregion

        protected abstract void UpdateSeries(DateTime timeObject, long timeValue);

        public void BreakLine()
        {
            doBreakSeries = true;
        }

        #region Properties

        public Galdetor.Data.SampleType SampleType
        {
            get { return sampleType; }
        }

        public Color PresentationColor
        {
            get
            {
                return legendControl.LegendColor;
            }
            set
            {
                // Both are set so that the legend swatch and the plotted series show the same
                // colour.
                legendControl.LegendColor = value;
                sampleSeries.Color = value;
            }
        }

        public static int? MaxXValues
        {
            get { return maxXValues; }
            set { maxXValues = value; }
        }

        public bool Visible
        {
            get
            {
                return isVisible;
            }
            set
            {
                // Show or Hide runs on every assignment, even when the value is unchanged.
                isVisible = value;
                if (isVisible)
                    Show();
                else
                    Hide();
            }
        }

        public Galdetor.Data.DataCollectionItem SampleCollectionItem
        {
            get { return sampleCollectionItem; }
        }

        public Series SampleLine
        {
            get { return sampleSeries; }
        }

        public ChartLegendControl LegendControl
        {
            get { return legendControl; }
        }
        #endregion

        #region Constructors

        protected ChartAbstractPresentation(Galdetor.Data.SampleType sampleType, Series sampleSeries, Steema.TeeChart.Axis axis, Galdetor.Data.DataCollectionItem sampleCollectionItem)
        {
            this.sampleType = sampleType;
            this.sampleSeries = sampleSeries;
            this.sampleCollectionItem = sampleCollectionItem;

            this.legendControl = new ChartLegendControl(sampleCollectionItem);

            this.sampleSeries.CustomVertAxis = axis;

            // This is a virtual call from the base constructor, so the override runs before the
            // derived constructor body. It must prepare the series before ReadModel feeds points
            // into it.
            InitializeSeries();

            // Rows already in the model are replayed before the DataAdded subscription, so each
            // key is added once: existing keys here, later ones through the event.
            ReadModel(sampleCollectionItem.DataModel.TableRows.Keys);
            Galdetor.Model.SampleModel sampleModel = (Galdetor.Model.SampleModel)(object)sampleCollectionItem.DataModel;
            sampleModel.DataAdded += new Galdetor.Model.DataAddedEventHandler(sampleModel_DataAdded);
        }

        #endregion

        #region Methods

        public void UpdateLegend(long timeValue)
        {
            legendControl.Update(timeValue);
        }

        public virtual void Clear()
        {
            sampleSeries.Clear();
        }

        protected virtual void InitializeSeries()
        {
            
        }

        protected void UseOpaqueZones()
        {
            sampleSeries.BeforeDrawValues += new PaintChartEventHandler(sampleLine_BeforeDrawValues);
            sampleSeries.AfterDrawValues += new PaintChartEventHandler(sampleLine_AfterDrawValues);
        }

        protected void Show()
        {
            sampleSeries.Visible = true;
            legendControl.Visible = true;
        }

        protected void Hide()
        {
            sampleSeries.Visible = false;
            legendControl.Visible = false;
        }

        protected void AddValueToLine(DateTime dateTime, double value)
        {
            if (doBreakSeries)
            {
                // The flag is cleared before AddNullToLine re-enters this method, so the recursion
                // stops after one level and adds exactly one gap point.
                doBreakSeries = false;
                AddNullToLine(dateTime);
            }
            else
            {
                sampleSeries.Add(dateTime, value);
            }

            // Example: with MaxXValues 100 and 101 points after the add, fromIndex is 1, so the
            // oldest X and Y values are removed together and stay aligned.
            if (sampleSeries.XValues.Count > maxXValues.Value)
            {
                int fromIndex = sampleSeries.XValues.Count - maxXValues.Value;
                sampleSeries.XValues.RemoveRange(0, fromIndex);
                sampleSeries.YValues.RemoveRange(0, fromIndex);
            }
        }

        protected void AddNullToLine(DateTime dateTime)
        {
            // The gap is added as the fixed value -1000 through AddValueToLine, so gap points are
            // also counted and trimmed.
            AddValueToLine(dateTime, -1000);
        }

        private void ReadModel(IEnumerable<long> keys)
        {
            foreach (long key in keys)
            {
                // Keys are file times. The key becomes the point's X DateTime, and the raw key is
                // passed on so the subclass can look up its value.
                UpdateSeries(DateTime.FromFileTime(key), key);
            }
        }

        private void sampleModel_DataAdded(object sender, IEnumerable<long> addedKeys)
        {
            ReadModel(addedKeys);
        }

        private void sampleLine_AfterDrawValues(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            // Removes the clip set in BeforeDrawValues, so drawing after this series is not
            // confined to the axis rectangle.
            sampleSeries.Chart.Graphics3D.ClearClipRegions();
        }

        private void sampleLine_BeforeDrawValues(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            // The axes' pixel start and end positions bound the plot area. The clip keeps the line
            // inside it while its values are drawn.
            int left = sampleSeries.GetHorizAxis.IStartPos;
			int right = sampleSeries.GetHorizAxis.IEndPos;
			int top = sampleSeries.GetVertAxis.IStartPos;
			int bottom = sampleSeries.GetVertAxis.IEndPos;

			sampleSeries.Chart.Graphics3D.ClipRectangle(left, top, right, bottom);
        }
        #endregion
    }
}
