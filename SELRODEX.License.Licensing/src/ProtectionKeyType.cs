namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// How a feature is licensed: which kind of key a configuration logs in to. Stored in the key
    /// configuration file as its number.
    /// </summary>
    public enum ProtectionKeyType
    {
        Unknown = 0,
        LocalHardwareKey = 1,
        LocalSoftwareKey = 2,
        NetworkConcurrentKey = 3,
        SiteDetachedKey = 4,
        TrialKey = 5,
        NlccAccountKey = 6,

        /// <summary>
        /// The licence wizard's options to continue a trial for a week or to extend it, which its
        /// Next step groups with TrialKey; no page of the wizard offers them.
        /// </summary>
        Trial7Days = 7,
        ExtendedTrial = 8,
    }
}
