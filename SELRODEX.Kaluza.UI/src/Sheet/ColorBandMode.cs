namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// How a density plot is banded in colour.
    /// </summary>
    public enum ColorBandMode
    {
        Density,
        Contour,
        ContourDensity,
        ContourOutliers,
    }
}
