namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Visits each kind of <see cref="Sheet"/>; every sheet calls the overload for its own type from Accept.
    /// </summary>
    public interface ISheetVisitor
    {
        void Visit(PlotSheet sheet);
        void Visit(ReportSheet sheet);
        void Visit(ComparedSheet sheet);
    }
}
