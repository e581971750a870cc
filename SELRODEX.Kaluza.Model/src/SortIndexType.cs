namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The sort index parameter of a data column.
    /// </summary>
    public enum SortIndexType
    {
        None,
        SortIndexX,
        SortIndexY,
        GateId,
        Population,
        SortLabel,
    }
}
