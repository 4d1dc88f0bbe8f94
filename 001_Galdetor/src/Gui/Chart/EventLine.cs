/*
 * Places a supplied TeeChart ColorLine at an analysis event's time and colours its pen by the
 * event's state. The wrapper keeps both the line and the event so that callers can reach either
 * one.
 */
using System;
using Galdetor.Model;
using Steema.TeeChart.Tools;
using System.Drawing;

namespace Galdetor.Gui.Chart
{
    public class EventLine
    {
        /// <summary>
        /// Pen colours for the three recognised states, fixed for each instance.
        /// </summary>
        private Color riseColor = Color.FromArgb(90, 180, 255);
        private Color fallColor = Color.FromArgb(255, 180, 90);
        private Color errorColor = Color.FromArgb(255, 0, 0);

        private ColorLine colorLine;
        private AnalysisEvent analysisEvent;

        public ColorLine ColorLine
        {
            get
            {
                return colorLine;
            }
        }

        public AnalysisEvent AnalysisEvent
        {
            get
            {
                return analysisEvent;
            }
        }

        public EventLine(ColorLine colorLine, AnalysisEvent analysisEvent)
        {
            this.colorLine = colorLine;
            this.analysisEvent = analysisEvent;

            // The line's position is the event time as an OLE Automation date double, the numeric
            // form TeeChart uses for DateTime values on an axis.
            this.colorLine.Value = analysisEvent.DateTime.ToOADate();
            // The comparisons are exact and case-sensitive. Any other state leaves the pen colour
            // the ColorLine already had.
            if (analysisEvent.State == "rise")
            {
                this.colorLine.Pen.Color = riseColor;
            }
            else if (analysisEvent.State == "fall")
            {
                this.colorLine.Pen.Color = fallColor;
            }
            else if (analysisEvent.State == "error")
            {
                this.colorLine.Pen.Color = errorColor;
            }

        }


    }
}
