namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Where a node goes relative to another.
    /// </summary>
    public enum NodePlacement
    {
        Before,
        After,
    }
}
