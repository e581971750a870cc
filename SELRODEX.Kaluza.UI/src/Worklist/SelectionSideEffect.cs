namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Which of the added entries get selected.
    /// </summary>
    public enum SelectionSideEffect
    {
        NoSelection,
        First,
        All,
    }
}
