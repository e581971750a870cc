namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How an image fits its sheet item.
    /// </summary>
    public enum FitStyle
    {
        Fit,
        MaintainAspectRatio,
        // The names the image page and the stretch conversion give the style the analysis file saves.
        AspectFit = MaintainAspectRatio,
        Maintain = MaintainAspectRatio,
    }
}
