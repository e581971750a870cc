namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// What a density plot in contour mode shows behind its contours.
    /// </summary>
    public enum ComputeEngineContourBackground
    {
        White,
        Density,
        Special,
    }
}
