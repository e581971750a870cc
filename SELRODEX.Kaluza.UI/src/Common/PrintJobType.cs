namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// What a print or export job takes in. The print commands' default jobs and the combined
    /// export name the jobs that the processor and the enabling check know by other names.
    /// </summary>
    public enum PrintJobType
    {
        CurrentSheet,
        AllSheets,
        AllSheetsToOne,
        ReportSheets,
        ExportToLIS,
        Single = CurrentSheet,
        Report = ReportSheets,
        SheetsAndReports = AllSheets,
        Combined = AllSheetsToOne,
    }
}
