/*
 * Plots a sample as a percentage of its configured data-limit range on a fast line that is clipped
 * to the axis area. It starts hidden, and a missing value is added as a gap.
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
    public class ChartPercentagePresentation : ChartAbstractPresentation
    {
        public ChartPercentagePresentation(Axis axis, DataCollectionItem sampleCollectionItem) : base(SampleType.percentage, new FastLine(axis.Chart), axis, sampleCollectionItem)
        {
            UseOpaqueZones();
            Hide();
        }

        protected override void UpdateSeries(DateTime timeObject, long timeValue)
        {
            // The range is read on every call, so a changed limit affects points added afterwards
            // but not points already plotted.
            int range = sampleCollectionItem.ConfigurationItem.DataLimits.GetRange();

            float? value = sampleCollectionItem.GetValueFloat(timeValue);
            if(value != null)
            {
                // The cast to float makes the division fractional. Example: value 25 with range
                // 200 gives 12.5.
                float value2 = ((float)value / range) * 100;
                AddValueToLine(timeObject, value2);
            }
            else
            {
                AddNullToLine(timeObject);
            }
        }
    }
}
