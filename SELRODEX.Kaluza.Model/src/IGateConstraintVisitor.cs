namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Visits each kind of <see cref="GateConstraint"/>; every constraint calls the overload for its own type from Accept.
    /// </summary>
    public interface IGateConstraintVisitor
    {
        void Visit(HingedGateConstraint constraint);
        void Visit(LinkedGateConstraint constraint);
        void Visit(QuadrantGateConstraint constraint);
        void Visit(StaggeredGateConstraint constraint);
        void Visit(VerticalGateConstraint constraint);
        void Visit(LinkMultiQuadrantGatesConstraint constraint);
        void Visit(LinkVerticalAndStaggeredGatesConstraint constraint);
    }
}
