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
        Unconstrained,
        Ratio,
        Range,
    }
}
