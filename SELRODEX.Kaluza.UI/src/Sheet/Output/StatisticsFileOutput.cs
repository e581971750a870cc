namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    /// <summary>
    /// The kinds of statistics file that are written.
    /// </summary>
    public enum StatisticsFileOutput
    {
        PopulationAndParameterStatistics,
        InformationTableStatistics,
        InformationSheetStatistics,
        ComparisonPlotStatistics,
        CellCycleStatistics,
    }
}
