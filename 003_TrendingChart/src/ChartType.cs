namespace TrendingChart
{
    /// <summary>
    /// The kind of a series, which selects the pane it is drawn in: the temperature pane, the
    /// percentage pane, or one of the nine on/off (boolean) panes. The values are those of the
    /// matching Galdetor.Data.SampleType (the sample group number), which the WinForms side
    /// compares and looks up by a presentation's ChartType.
    /// </summary>
    public enum ChartType
    {
        Temperature = 1,
        Percentage = 2,
        Boolean = 3
    }
}
