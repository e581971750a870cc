namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How overlaid histograms are drawn.
    /// </summary>
    public enum OverlayHistogramType
    {
        Overlaid,
        Offset,
        HalfOffset,
        Stagger,
    }
}
