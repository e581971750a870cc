namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// What an information row shows.
    /// </summary>
    public enum InformationResultCategory
    {
        Description,
        Value,
        Both,
    }
}
