namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Whether a menu keeps one choice or several.
    /// </summary>
    public enum SelectionMode
    {
        SingleSelection,
        MultipleSelection,
    }
}
