/*
 * Draws a boolean sample as a stepped area in its own horizontal lane. A value of 1 is plotted 5
 * above the lane origin, any other value 1 above it, and a missing value as a gap. Setting
 * ValueIndex moves the lane to origin 90 − 10 × index, shifts the points already plotted by the
 * same amount and picks the lane colour.
 */
#region Using Directives

using System;
using Steema.TeeChart.Styles;
using Galdetor.Data;
using Galdetor.Gui.Chart;
using System.Drawing;
using Steema.TeeChart;

#endregion

namespace Galdetor.Gui.Chart
{
    public class ChartBooleanPresentation : ChartAbstractPresentation
    {
        #region Variables

        private Area sampleArea;
        /// <summary>
        /// Stays 0 until ValueIndex is set, so rows replayed during construction are plotted
        /// against origin 0, which InitializeSeries sets.
        /// </summary>
        private int valueIndex = 0;

        private static Color[] booleanColors = new Color[] {
                                                                Color.FromArgb(255, 255, 128),
                                                                Color.FromArgb(255, 255, 255)};

        #endregion

        #region Properties

        public int ValueIndex
        {
            get
            {
                return valueIndex;
            }
            set
            {
                valueIndex = value;
                OriginateSample();
            }
        }
        #endregion

        #region Constructors

        public ChartBooleanPresentation(Axis axis, DataCollectionItem sampleCollectionItem)
            : base(SampleType.boolean, new Area(axis.Chart), axis, sampleCollectionItem)
        {
            // The series and its legend start hidden until Visible is set to true.
            Hide();
        }
        #endregion

        protected override void InitializeSeries()
        {
            base.InitializeSeries();

            // The cast is valid because the constructor always passes a new Area as the series.
            sampleArea = (Area)sampleSeries;
            sampleArea.UseOrigin = true;
            sampleArea.Origin = 0;
            // Stairs keeps each level flat until the next sample, so on and off show as steps
            // instead of slopes.
            sampleArea.Stairs = true;
            sampleArea.AreaLines.Visible = false;
        }

        #region Methods

        protected override void UpdateSeries(DateTime timeObject, long timeValue)
        {
            float? value = sampleCollectionItem.GetValueFloat(timeValue);
            if(value != null)
            {
                if (value == 1)
                {
                    AddValueToLine(timeObject, sampleArea.Origin + 5);
                }
                else
                {
                    AddValueToLine(timeObject, sampleArea.Origin + 1);
                }
            }
            else
            {
                AddNullToLine(timeObject);
            }
        }

        private void OriginateSample()
        {
            // Example: indexes 0 and 1 give 0 and use the second colour, indexes 2 and 3 give 1
            // and use the first, so the colour alternates every two lanes.
            if((valueIndex / 2) % 2 == 1)
                PresentationColor = booleanColors[0];
            else
                PresentationColor = booleanColors[1];

            // Example: index 3 gives origin 60, and index 9 gives 0.
            double newOrigin = 90 - valueIndex * 10;

            // Each Y moves by newOrigin minus the old origin, so a point 5 above the old lane
            // stays 5 above the new one. Gap values are shifted as well.
            for(int count = 0; count < sampleArea.YValues.Count; count++)
                sampleArea.YValues[count] = sampleArea.YValues[count] - sampleArea.Origin + newOrigin;

            // The origin is updated only after the loop, because the loop subtracts the old
            // origin.
            sampleArea.Origin = newOrigin;            
        }
        #endregion
    }
}
