/*
 * Plots a sample's raw value on a fast line that is clipped to the axis area. The series starts
 * hidden, and a missing value is added as a gap.
 */
#region Using Directives

using System;
using Steema.TeeChart.Styles;
using Galdetor.Model;
using Galdetor.Gui.Chart;
using Galdetor.Data;
using Steema.TeeChart;

#endregion

namespace Galdetor.Gui.Chart
{
    public class ChartTemperaturePresentation : ChartAbstractPresentation
    {
        public ChartTemperaturePresentation(Axis axis, DataCollectionItem sampleCollectionItem) : base(SampleType.temperature, new FastLine(axis.Chart), axis, sampleCollectionItem)
        {
            UseOpaqueZones();
            Hide();
        }

        protected override void UpdateSeries(DateTime timeObject, long timeValue)
        {
            float? value = sampleCollectionItem.GetValueFloat(timeValue);
            if(value != null)
            {
                // The nullable float is unwrapped, which is possible because the null case goes to
                // the else branch, then widened to the double that AddValueToLine takes.
                AddValueToLine(timeObject, (float)value);
            }
            else
            {
                AddNullToLine(timeObject);
            }
        }
    }
}
