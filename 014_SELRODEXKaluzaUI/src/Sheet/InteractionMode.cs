namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// How a sheet and its items take user input.
    /// </summary>
    public enum InteractionMode
    {
        None,
        Normal,
        Interactive,
        Template,
        Print,
        // The name the gate configuration gives the interactive mode in which selected items are
        // highlighted.
        Select = Interactive,
    }
}
