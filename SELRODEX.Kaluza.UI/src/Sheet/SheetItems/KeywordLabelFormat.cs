namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// How a keyword is labelled.
    /// </summary>
    public enum KeywordLabelFormat
    {
        Name,
        Description,
        Both,
    }
}
