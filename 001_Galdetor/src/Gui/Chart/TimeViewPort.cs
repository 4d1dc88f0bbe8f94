namespace Galdetor.Gui.Chart
{
    /// <summary>
    /// Class TimeViewPort
    /// 
    /// The width of the chart's time axis in seconds, as the application model held it when the
    /// chart was made. Later changes reach the chart through SetTimeRange.
    /// </summary>
    public class TimeViewPort
    {
        private int timeAxisSeconds;

        public int TimeAxisSeconds
        {
            get
            {
                return timeAxisSeconds;
            }
        }

        public TimeViewPort(int timeAxisSeconds)
        {
            this.timeAxisSeconds = timeAxisSeconds;
        }
    }
}
