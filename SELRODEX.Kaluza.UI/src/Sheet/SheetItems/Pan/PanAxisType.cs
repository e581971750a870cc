namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan
{
    /// <summary>
    /// The axes a pan moves.
    /// </summary>
    public enum PanAxisType
    {
        Axis_X,
        Axis_Y,
        Axis_XY,
    }
}
