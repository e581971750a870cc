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
        AssayAscending,
        AssayDescending,
        ByDateAscending,
        ByDateDescending,
        ByDateNameAscending,
        ByDateNameDescending,
        DataSetAscending,
        DataSetDescending,
        DateAsce,
        DateDesc,
        NameAsce,
        NameDesc,
        NaturalOrder,
        None,
        RuntimeSorted,
        SortedByIndex,
    }
}
