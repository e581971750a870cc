namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// The compensation of an old protocol file: the spillover matrix over its detectors.
    /// </summary>
    public interface ICompensation : SELRODEX.Kaluza.Core.ICompensation
    {
        string[] Detectors { get; }

        double[,] Spillover { get; }
    }
}
