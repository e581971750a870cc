namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Version of the FCS standard named in the HEADER segment.
    /// </summary>
    public enum FcsVersion
    {
        Unknown,
        FCS1,
        FCS2,
        FCS3,
        FCS31
    }
}
