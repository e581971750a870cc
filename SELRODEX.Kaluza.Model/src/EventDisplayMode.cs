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
        // The names the views give the three modes the analysis file saves: the colouring page and its
        // action pair Contour and ContourOutliers with None and Outliers, the density image mode reads
        // DensityPlot, DotPlot and ContourPlot as all, outliers and none, and a new contour plot draws
        // its outliers as dots behind the contours.
        AllEvents = All,
        DensityPlot = All,
        ContourOutliers = Outliers,
        DotPlot = Outliers,
        BackgroundDots = Outliers,
        Contour = None,
        ContourPlot = None,
    }
}
