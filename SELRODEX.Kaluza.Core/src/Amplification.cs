namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Amplification of an FCS parameter ($PnE).
    /// </summary>
    public enum Amplification
    {
        Linear,
        Logarithmic
    }
}
