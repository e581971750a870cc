namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// The kind of key that reports a licence: a hardware dongle, a software key or an online
    /// account.
    /// </summary>
    public enum ProtectionKeyCategory
    {
        Unknown = 0,
        HASP_HL = 1,
        HASP_SL = 2,
        NlccNetwork = 3,
    }
}
