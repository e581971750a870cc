namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// When the pane side bar is shown.
    /// </summary>
    public enum SidebarVisibility
    {
        Always,
        Auto,
        SingleExpandedElement,
    }
}
