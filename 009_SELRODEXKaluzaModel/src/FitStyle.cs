namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How an image fits its sheet item.
    /// </summary>
    public enum FitStyle
    {
        Fit,
        MaintainAspectRatio,
        AspectFit,
        Maintain,
    }
}
