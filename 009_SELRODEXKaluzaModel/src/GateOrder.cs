namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The order in which gates are listed.
    /// </summary>
    public enum GateOrder
    {
        Hierarchical,
        Alphabetical,
        ColorPrecedence,
        AlphabeticalOrder,
        AlternativeOrder,
        ColorPrecedenceOrder,
        Color_Precedence,
        Gate_Hierarchy,
        Name,
        Named,
    }
}
