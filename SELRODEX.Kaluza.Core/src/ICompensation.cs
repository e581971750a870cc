namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Spillover and autofluorescence of the detectors.
    /// </summary>
    public interface ICompensation
    {
        double DefaultAutofluorescence { get; }
    }
}
