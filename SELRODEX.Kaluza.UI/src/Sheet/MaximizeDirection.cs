namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Which neighbour of the maximized item is maximized next.
    /// </summary>
    public enum MaximizeDirection
    {
        Previous,
        Next,
    }
}
