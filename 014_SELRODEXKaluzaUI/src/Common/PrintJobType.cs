namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// What a print or export job takes in.
    /// </summary>
    public enum PrintJobType
    {
        Single,
        CurrentSheet,
        AllSheets,
        AllSheetsToOne,
        ReportSheets,
        Report,
        SheetsAndReports,
        Combined,
        ExportToLIS,
    }
}
