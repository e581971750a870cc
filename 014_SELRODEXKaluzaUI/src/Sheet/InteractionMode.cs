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
        Select,
        Template,
        Print,
    }
}
