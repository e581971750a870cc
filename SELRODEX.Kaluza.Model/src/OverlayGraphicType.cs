namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The graphic of an overlay layer.
    /// </summary>
    public enum OverlayGraphicType
    {
        None,
        Dot,
        Histogram,
        Density,
        Bivariate,
        OverlayImage,
        SingleParameterImage,
        Unknown,
    }
}
