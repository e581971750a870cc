namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the items of a plot sheet are grouped.
    /// </summary>
    public enum GroupingMode
    {
        Freeform,
        DataSet,
        ByDataSet,
        DataSets,
        Fixed,
        Flow,
        GroupBy,
        Keywords,
        NoGrouping,
        None,
    }
}
