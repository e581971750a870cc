namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    /// <summary>
    /// Which sheets statistics are exported from.
    /// </summary>
    public enum StatisticExportType
    {
        CurrentSheet,
        AllSheets,
    }
}
