namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// How a sheet and its items take user input.
    /// </summary>
    public enum InteractionMode
    {
        // The working sheet, which the sheet manager keeps at its default value: the acquisition
        // voltage sliders show on it as None, the radial menu, adorners, selection and text tools
        // work on it as Normal, the plot items' interaction tools as Interactive, and the drawing
        // tools create items on it as Template.
        None,
        Normal = None,
        Interactive = None,
        Template = None,
        Print,
        // The name the gate configuration gives the interactive mode in which selected items are
        // highlighted.
        Select = Interactive,
    }
}
