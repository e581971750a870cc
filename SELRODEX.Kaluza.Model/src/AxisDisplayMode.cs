namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// What the X axis of a Levey-Jennings plot shows.
    /// </summary>
    public enum AxisDisplayMode
    {
        Index,
        Date,
        // The LJ page sets Date and DataSetNumber; the presenter and the X axis read Time and Index.
        Time = Date,
        DataSetNumber = Index,
    }
}
