namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Which events a density plot draws as dots.
    /// </summary>
    public enum EventDisplayMode
    {
        None,
        All,
        Outliers,
        AllEvents,
        BackgroundDots,
        Contour,
        ContourOutliers,
        ContourPlot,
        DensityPlot,
        DotPlot,
    }
}
