namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    /// <summary>
    /// Where copied sheet items come from, seen from the entry they are pasted into.
    /// </summary>
    public enum SheetItemSerializedDataSource
    {
        New,
        ThisEntry,
        ChildEntry,
        DifferentEntry,
    }
}
