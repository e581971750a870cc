namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// A radial page that ignores its own change events while the model fills it, and finishes
    /// its update once it is shown.
    /// </summary>
    public interface IDelayUpdate
    {
        bool IsUpdatingFromModel { get; set; }

        void UpdateAfterShown(SelectionState state);
    }
}
