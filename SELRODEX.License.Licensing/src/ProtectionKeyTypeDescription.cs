using SELRODEX.License.Licensing.Properties;

namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// The words shown to the user for a key type.
    /// </summary>
    public static class ProtectionKeyTypeDescription
    {
        /// <summary>
        /// The text is read from Resources on every call, so it follows the current resource
        /// culture.
        /// </summary>
        public static string GetDescription(ProtectionKeyType keyType)
        {
            switch (keyType)
            {
                case ProtectionKeyType.LocalHardwareKey:
                    return Resources.ProtectionKeyType_LocalHardwareKey;
                case ProtectionKeyType.LocalSoftwareKey:
                    return Resources.ProtectionKeyType_LocalSoftwareKey;
                case ProtectionKeyType.NetworkConcurrentKey:
                    return Resources.ProtectionKeyType_NetworkConcurrentKey;
                case ProtectionKeyType.SiteDetachedKey:
                    return Resources.ProtectionKeyType_SiteDetachedKey;
                case ProtectionKeyType.TrialKey:
                    return Resources.ProtectionKeyType_TrialKey;
                case ProtectionKeyType.NlccAccountKey:
                    return Resources.ProtectionKeyType_NlccAccountKey;
                // Any value without a case, including a key type added later or a cast number that
                // is not defined, gives the Unknown text rather than throwing.
                default:
                    return Resources.ProtectionKeyType_Unknown;
            }
        }
    }
}
