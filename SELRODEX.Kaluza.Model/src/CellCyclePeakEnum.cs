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
        // The names the peak selection and the cell-cycle presenter give the peaks the move
        // action reads.
        G1Peak = G1,
        G2Peak = G2,
    }
}
