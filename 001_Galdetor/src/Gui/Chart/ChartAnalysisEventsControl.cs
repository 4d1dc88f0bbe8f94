/*
 * Keeps the chart's event annotations in step with the events model. It registers for that model
 * when constructed. On each change it removes all event annotations and adds one annotation per
 * event in the current model.
 */
using System;
using System.Windows.Forms;
using Galdetor.Data;
using Galdetor.Configuration;
using Galdetor.Language;
using Galdetor.Framework;
using Galdetor.Model;
using TrendingChart;
using System.Windows;
using System.Web;

namespace Galdetor.Gui.Chart
{
    /// <summary>
    /// Class ChartAnalysisEventsControl
    /// 
    /// Control for marking analysis events in a trending chart component
    /// </summary>
    public class ChartAnalysisEventsControl : IModelListener
    {
        IModelCache modelCache;
        private TrendingChart.Chart chartForm;

        public ChartAnalysisEventsControl(IModelCache modelCache, TrendingChart.Chart chartForm)
        {
           this.modelCache = modelCache;
           this.chartForm = chartForm;
           modelCache.RegisterModelListener(this, ModelIdentifier.EVENTS);
        }

        public void OnModelChangeEvent(ModelIdentifier modelIdentifier)
        {
            // Clearing first rebuilds the whole set on every change. Events dropped from the model
            // disappear, and kept events are not drawn twice.
            Clear();
            // A missing model, or one of another type, leaves the chart with no event annotations.
            EventsModel eventsModel = modelCache.GetModel(ModelIdentifier.EVENTS) as EventsModel;
            if (eventsModel != null)
            {
                //add events to chart
                foreach (AnalysisEvent analysisEvent in eventsModel.Events)
                {
                    chartForm.AddAnnotation(analysisEvent.DateTime, analysisEvent.Name, analysisEvent.State);
                }
            }
        }

        private void Clear()
        {
            chartForm.ClearEventAnnotations();
        }
    }
}
