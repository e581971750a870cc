namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the items of a plot sheet are grouped.
    /// </summary>
    public enum GroupingMode
    {
        Freeform,
        DataSet,
        // The names the views give the two modes the analysis file saves: the hit test and the
        // drop targets span all items under None and NoGrouping; the buttons, the sort by data set
        // and the drag kept inside one data set read the others.
        None = Freeform,
        NoGrouping = Freeform,
        ByDataSet = DataSet,
        DataSets = DataSet,
        GroupBy = DataSet,
        Fixed = DataSet,
        Flow = DataSet,
        Keywords = DataSet,
    }
}
