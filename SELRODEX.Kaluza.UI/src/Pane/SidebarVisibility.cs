namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// When the pane side bar is shown.
    /// </summary>
    public enum SidebarVisibility
    {
        Always,
        Auto,
        // The name the activity views give the mode other than the default Always.
        SingleExpandedElement = Auto,
    }
}
