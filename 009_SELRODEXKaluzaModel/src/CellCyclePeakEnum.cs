namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The peaks of a cell cycle histogram.
    /// </summary>
    public enum CellCyclePeakEnum
    {
        None,
        G1,
        G2,
        G1Peak,
        G2Peak,
    }
}
