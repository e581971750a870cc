namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How the entries of a QC report are sorted.
    /// </summary>
    public enum SortStatus
    {
        NoSort,
        TimeAscending,
        TimeDescending,
        DateSetNameAscending,
        DateSetNameDescending,
        // The names the QC report's view, list and rows give the five sorts the analysis file
        // saves: the list in its own order, by data set name (the Data Set column) and by date
        // (the Assay column, whose header holds the date arrow).
        None = NoSort,
        NaturalOrder = NoSort,
        SortedByIndex = NoSort,
        DataSetAscending = DateSetNameAscending,
        NameAsce = DateSetNameAscending,
        ByDateNameAscending = DateSetNameAscending,
        DataSetDescending = DateSetNameDescending,
        NameDesc = DateSetNameDescending,
        ByDateNameDescending = DateSetNameDescending,
        AssayAscending = TimeAscending,
        DateAsce = TimeAscending,
        ByDateAscending = TimeAscending,
        AssayDescending = TimeDescending,
        DateDesc = TimeDescending,
        ByDateDescending = TimeDescending,
        // A drop on the QC report sorts the runs just dropped by date, ascending.
        RuntimeSorted = TimeAscending,
    }
}
