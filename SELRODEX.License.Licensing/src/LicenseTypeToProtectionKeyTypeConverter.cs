/*
 * Chooses a protection key type for a feature status. The Detached and Trial license types map
 * directly. Any other type becomes a network concurrent key when the feature is exported to the
 * network, otherwise a local hardware key for HASP-HL keys and a local software key for every
 * other category.
 */
namespace SELRODEX.License.Licensing
{
    public static class LicenseTypeToProtectionKeyTypeConverter
    {
        public static ProtectionKeyType GetKeyTypeFrom(FeatureKeyStatus featureKeyStatus)
        {
            switch (featureKeyStatus.LicenseType)
            {
                case LicenseType.Detached:
                    return ProtectionKeyType.SiteDetachedKey;

                case LicenseType.Trial:
                    return ProtectionKeyType.TrialKey;

                default:
                    if (featureKeyStatus.IsNetworkKey)
                    {
                        return ProtectionKeyType.NetworkConcurrentKey;
                    }

                    return featureKeyStatus.Key.KeyCategory == ProtectionKeyCategory.HASP_HL ? 
                        ProtectionKeyType.LocalHardwareKey : 
                        ProtectionKeyType.LocalSoftwareKey;
            }
        }
    }
}
