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
        // The names the legend page, the statistics presenter and a new statistics item give the three
        // orders the analysis file saves.
        AlternativeOrder = Hierarchical,
        Gate_Hierarchy = Hierarchical,
        AlphabeticalOrder = Alphabetical,
        Name = Alphabetical,
        Named = Alphabetical,
        ColorPrecedenceOrder = ColorPrecedence,
        Color_Precedence = ColorPrecedence,
    }
}
