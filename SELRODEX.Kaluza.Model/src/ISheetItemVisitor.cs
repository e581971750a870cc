namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Visits each kind of <see cref="SheetItem"/>; every sheet item calls the overload for its own type from Accept.
    /// </summary>
    public interface ISheetItemVisitor
    {
        void Visit(CorrelationSheetItem item);
        void Visit(DateTimeSheetItem item);
        void Visit(HistogramPlotSheetItem item);
        void Visit(CellCyclePlotSheetItem item);
        void Visit(ImageSheetItem item);
        void Visit(CytoSettingsSheetItem item);
        void Visit(InformationSheetItem item);
        void Visit(InformationExSheetItem item);
        void Visit(OverlaySheetItem item);
        void Visit(PageNumberSheetItem item);
        void Visit(RadarPlotSheetItem item);
        void Visit(ScatterPlotSheetItem item);
        void Visit(StatisticsSheetItem item);
        void Visit(TextSheetItem item);
        void Visit(QCSheetItem item);
        void Visit(TreePlotSheetItem item);
    }
}
