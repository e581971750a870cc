namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The kinds of sheet.
    /// </summary>
    public enum SheetType
    {
        Sheet,
        Plot,
        Report,
        ComparedReport,
        QCReport,
    }
}
