namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// What the X axis of a Levey-Jennings plot shows.
    /// </summary>
    public enum AxisDisplayMode
    {
        Index,
        Date,
        Time,
        DataSetNumber,
    }
}
