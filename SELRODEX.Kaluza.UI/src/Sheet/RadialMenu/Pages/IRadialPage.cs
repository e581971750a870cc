namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// A page shown in a leaf of the radial menu.
    /// </summary>
    public interface IRadialPage
    {
        /// <summary>
        /// Gets the localized name of the page.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets the pack URI of the page's icon.
        /// </summary>
        string IconPath { get; }

        /// <summary>
        /// Shows the settings of the selection; null when the page is left.
        /// </summary>
        void Update(SelectionState state);
    }
}
