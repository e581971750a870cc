namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Visits each kind of <see cref="SheetItemConstraint"/>.
    /// </summary>
    public interface ISheetItemConstraintVisitor
    {
        void Visit(LinkedSheetItemConstraint constraint);
    }
}
