namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Where dropped entries go in a list.
    /// </summary>
    public enum InsertType
    {
        Standard,
        Home,
        End,
    }
}
