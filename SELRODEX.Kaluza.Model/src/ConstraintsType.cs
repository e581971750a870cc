namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the G1 and G2 peaks of a cell cycle fit are tied together.
    /// </summary>
    public enum ConstraintsType
    {
        unconstraints,
        ratio,
        range,
        // The names the cell-cycle data page gives the three constraints the analysis file saves.
        Unconstrained = unconstraints,
        Ratio = ratio,
        Range = range,
    }
}
