using System;
using System.Collections.Generic;
using TrendingChart;
using System.Windows.Forms;
using System.Drawing;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Model;

namespace Galdetor.Gui.Chart
{
    /// <summary>
    /// Class ChartPresentation
    /// 
    /// Encapsulates presentation in chart (added to chart when chart type is set to a valid ChartType)
    /// and in legend (added to a legend panel when visible)
    /// </summary>
    public class ChartPresentation
    {
        private int valueIndex = -1;

        // A presentation can be located in a number of chart components (IE LogChart, TrendingChart) 
        // that all must cooperate in a fair manner thus we need this in order to decide which chart
        // that is to be connected to this presentation.
        private ChartType chartType;
        protected TrendingChart.Chart chartForm;

        // There can be more series in a chart, seriesKey is for identifying this one
        private int seriesKey;

        // Nothing to do with line color
        protected DataCollectionItem sampleCollectionItem;

        // Control that displays the presentation on the left hand side of the trending chart
        protected ChartLegendControl legendControl;

        // This attribute controls if the presentation should break the series line or not (ie if any gaps are to be inserted)
        private bool doBreakSeries = false;

        // Controls if the presentation is visible or not
        private bool isVisible;

        // Same value for almost all instances
        private static int? maxXValues = null;

        public int SeriesKey
        {
            get
            {
                return seriesKey;
            }
            set
            {
                seriesKey = value;
            }
        }

        public ChartType ChartType
        {
            get
            {
                return chartType;
            }
            set
            {
                chartType = value;
            }
        }

        /// <summary>
        /// Causes gaps in the trending chart series line (but also dots are added so that isolated points are shown)
        /// </summary>
        public void BreakLine()
        {
            doBreakSeries = true;
        }
                

        public Color PresentationColor
        {
            get
            {
                return legendControl.LegendColor;
            }
            set
            {
                legendControl.LegendColor = value;
                // The legend and the chart line always get the same colour, converted from the
                // WinForms colour to the WPF media colour with alpha kept.
                chartForm.ChangeLineColor(chartType, seriesKey, System.Windows.Media.Color.FromArgb(value.A,value.R,value.G,value.B));
            }
        }

        public static int? MaxXValues
        {
            get
            {
                return maxXValues;
            }
            set
            {
                maxXValues = value;
            }
        }

        /// <summary>
        /// Decides if the presenatation should be shown, ie call the addSeriesMethod or not
        /// </summary>
        public bool Visible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                if (isVisible)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        public DataCollectionItem SampleCollectionItem
        {
            get
            {
                return sampleCollectionItem;
            }
        }

        public ChartLegendControl LegendControl
        {
            get
            {
                return legendControl;
            }
        }

        public int ValueIndex
        {
            get
            {
                return valueIndex;
            }
            set
            {
                valueIndex = value;
                // Indexes go in pairs: 0 and 1 white, 2 and 3 light yellow, 4 and 5 white again;
                // for example index 6 gives 6/2=3, 3%2=1, so yellow.
                if (valueIndex / 2 % 2 == 1)
                {
                    this.PresentationColor = System.Drawing.Color.FromArgb(255, 255, 128);
                }
                else
                {
                    this.PresentationColor = System.Drawing.Color.White;
                }
                this.OriginateSample();
            }
        }

        /// <summary>
        /// Constuctor, creates a beautiful sample presentation
        /// </summary>
        /// <param name="form">which chart which this should beawhere located</param>
        /// <param name="chartType">group nbr gives represented sample type</param>
        /// <param name="sampleCollectionItem">SampleCollection which features this sample</param>
        public ChartPresentation(TrendingChart.Chart form, ChartType chartType, DataCollectionItem sampleCollectionItem)
        {
            this.chartForm = form;
            this.chartType = chartType;
            this.sampleCollectionItem = sampleCollectionItem;
            this.legendControl = new ChartLegendControl(sampleCollectionItem);
            // The series is added in the chart at once, before any value is read, because
            // ReadModel below needs its seriesKey.
            this.seriesKey = chartForm.AddSeries(chartType, false);

            // Rows already in the model are plotted first, then later rows come through the
            // DataAdded event; the model must be a SampleModel or this throws.
            this.ReadModel(sampleCollectionItem.DataModel.TableRows.Keys);
            (sampleCollectionItem.DataModel as SampleModel).DataAdded += new DataAddedEventHandler(sampleModel_DataAdded);
        }

        public void UpdateLegend(long timeValue)
        {
            legendControl.Update(timeValue);
        }

        public virtual void Clear()
        {
            this.chartForm.Clear(this.chartType, this.seriesKey);
        }


        public void UpdateSeries(DateTime timeObject, long timeValue)
        {
            try
            {
                double? value = 0.0;               
                switch (this.chartType)
                {                    
                    case ChartType.Temperature:
                        value = this.sampleCollectionItem.GetValueDouble(timeValue);
                        if (value != null)
                        {
                            chartForm.AddTemperaturePoint(this.seriesKey, timeObject, value.Value);
                        }
                        else
                        {
                            chartForm.AddTemperaturePoint(this.seriesKey, timeObject, Double.NaN);
                        }
                        break;
                    case ChartType.Percentage:
                        // Without data limits every point is plotted as NaN; with limits, a
                        // missing value adds no point at all. With a range of 200, a value of 50
                        // plots as 25 percent.
                        if (this.sampleCollectionItem.ConfigurationItem.DataLimits != null)
                        {
                            double range = this.sampleCollectionItem.ConfigurationItem.DataLimits.GetRange();
                            value = this.sampleCollectionItem.GetValueDouble(timeValue);
                            if (value != null)
                            {
                                value = (value.Value / range * 100);
                                chartForm.AddPercentagePoint(this.seriesKey, timeObject, value.Value);
                            }
                        }
                        else
                        {
                            chartForm.AddPercentagePoint(this.seriesKey, timeObject, Double.NaN);
                        }
                        break;                   
                    case ChartType.Boolean:
                        value = this.sampleCollectionItem.GetValueDouble(timeValue);
                        if (value != null)
                        {
                            // Only exactly 1 counts as on; any other number counts as off, and a
                            // missing value is passed as null.
                            if (value.Value == 1)
                            {
                                chartForm.AddBooleanPoint(this.seriesKey, timeObject, true);
                            }
                            else
                            {
                                chartForm.AddBooleanPoint(this.seriesKey, timeObject, false);
                            }
                        }
                        else
                        {
                            chartForm.AddBooleanPoint(this.seriesKey, timeObject, null);
                        }
                        break;
                    
                }
            }
            catch (Exception)
            {
                throw;
            }          
        }

        protected void Show()
        {
            this.chartForm.EnableSeries(this.chartType, this.seriesKey, this.ValueIndex);
            this.legendControl.Visible = true;
        }

        protected void Hide()
        {
            if (this.chartType != TrendingChart.ChartType.Boolean)
            {
                // Boolean series are never disabled here, only their legend is hidden.
                this.chartForm.DisableSeries(this.chartType, this.seriesKey, this.ValueIndex);
            }
            this.legendControl.Visible = false;
        }

        protected void AddValueToLine(System.DateTime dateTime, double value)
        {
            if (doBreakSeries)
            {
                doBreakSeries = false;
                AddNullToLine(dateTime);
            }
        }

        protected void AddNullToLine(System.DateTime dateTime)
        {
            this.AddValueToLine(dateTime, -1000.0);
        }

        private void ReadModel(IEnumerable<long> keys)
        {
            // Each key is a file time and is used both as the chart's time and as the lookup key
            // for the value.
            foreach (long level in keys)
            {
                UpdateSeries(DateTime.FromFileTime(level), level);               
            }
        }

        private void sampleModel_DataAdded(object sender, IEnumerable<long> addedKeys)
        {
            ReadModel(addedKeys);
        }

        private void OriginateSample()
        {
        }
    }
}
