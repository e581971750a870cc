namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// What a drag onto a sheet does: move or copy items, gate a plot, or overlay a plot.
    /// </summary>
    public enum DragMode
    {
        Regular,
        Gating,
        Overlay,
    }
}
