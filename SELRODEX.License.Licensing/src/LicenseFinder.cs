namespace SELRODEX.License.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Picks local protection keys for a feature. Every lookup needs VendorCode to be set first.
    /// </summary>
    static public class LicenseFinder
    {
        #region Properties

        public static string VendorCode { get; set; }

        #endregion

        #region Public methods (Local machine)

        /// <summary>
        /// Find the most usable local key of the feature
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns>Null if there's no deployed key on the local machine for the feature</returns>
        public static FeatureKeyCfg FindLocalMostUsableKeyCfg(int featureId)
        {
            return FindLocalMostUsableKeyCfgImpl(featureId, FindLocalFeatureKeys_SoftwareAndHardware);
        }

        /// <summary>
        /// Find the most usable local software key of the feature
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns>Null if there's no deployed software key on the local machine for the feature</returns>
        public static FeatureKeyCfg FindLocalMostUsableSoftwareKeyCfg(int featureId)
        {
            return FindLocalMostUsableKeyCfgImpl(featureId, FindLocalFeatureKeys_Software);
        }

        /// <summary>
        /// Find the most usable local hardware key of the feature
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns>Null if there's no deployed hardware key on the local machine for the feature</returns>
        public static FeatureKeyCfg FindLocalMostUsableHardwareKeyCfg(int featureId)
        {
            return FindLocalMostUsableKeyCfgImpl(featureId, FindLocalFeatureKeys_Hardware);
        }
        
        /// <summary>
        /// Find a specific key that is to used for the feature.
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="haspId"></param>
        /// <returns>
        /// Null, if there's no such key with that hasp Id. Otherwise FeatureKeyConfiguration where
        /// FeatureId = featureId, KeyType = Hardware/Software depending on key category read out from the key itself
        /// , NetworkKeySrvAddress = String.Empty, PersitenceScope = AllUsers and HaspKeyId = haspId
        /// </returns>
        public static FeatureKeyCfg FindLocalKey(int featureId, string haspId)
        {
            var featureKeys = FindLocalFeatureKeys_SoftwareAndHardware(featureId);
            // Key ids are compared ordinally and with case. When several statuses share the id,
            // the first one decides the key type.
            var findResults = featureKeys.Where(key => key.Key.KeyId == haspId).ToList();
            if (findResults.Any())
            {
                return new FeatureKeyCfg
                {
                    FeatureId = featureId,
                    KeyType = findResults[0].Key.KeyCategory == ProtectionKeyCategory.HASP_HL
                        ? ProtectionKeyType.LocalHardwareKey
                        : ProtectionKeyType.LocalSoftwareKey,
                    NetworkKeySrvAddress = String.Empty,
                    PersistenceScope = UserScope.AllUsers,
                    HaspKeyId = findResults[0].Key.KeyId
                };
            }

            return default(FeatureKeyCfg);
        }
        
        /// <summary>
        /// Returns null when no usable trial licence exists for the feature.
        /// </summary>
        public static FeatureKeyCfg FindLocalMostUsableTrailKeyCfg(int featureId)
        {
            FeatureKeyCfg keyCfg = null;
            var featureKeys = FindLocalFeatureKeys_Software(featureId);
            // Only software keys are searched, so the HASP_HL branch below never applies to keys
            // found here.
            var usableTrialKeys = featureKeys.Where(key => key.Usable && key.LicenseType == LicenseType.Trial).ToList();
            if (usableTrialKeys.Any())
            {
                usableTrialKeys.Sort();
                var recentTrial = usableTrialKeys.Last();
                if (recentTrial.Usable)
                {
                    keyCfg = new FeatureKeyCfg
                    {
                        FeatureId = featureId,
                        KeyType = recentTrial.Key.KeyCategory == ProtectionKeyCategory.HASP_HL
                        ? ProtectionKeyType.LocalHardwareKey
                        : ProtectionKeyType.LocalSoftwareKey,
                        NetworkKeySrvAddress = String.Empty,
                        PersistenceScope = UserScope.AllUsers,
                        HaspKeyId = recentTrial.Key.KeyId
                    };
                }
            }

            return keyCfg;
        }

        /// <summary>
        /// Returns null when the finder yields no usable key for the feature.
        /// </summary>
        private static FeatureKeyCfg FindLocalMostUsableKeyCfgImpl(
            int featureId, 
            Func<int, List<FeatureKeyStatus>> finder)
        {
            FeatureKeyCfg keyCfg = null;
            var featureKeys = finder(featureId);
            var usableKeys = featureKeys.Where(key => key.Usable).ToList();
            if (usableKeys.Any())
            {
                // Sort uses the ordering defined by FeatureKeyStatus, and Last takes the highest
                // key in that order as the most usable one.
                usableKeys.Sort();
                var recentKey = usableKeys.Last();
                if (recentKey.Usable)
                {
                    keyCfg = new FeatureKeyCfg
                    {
                        FeatureId = featureId,
                        KeyType = recentKey.Key.KeyCategory == ProtectionKeyCategory.HASP_HL
                        ? ProtectionKeyType.LocalHardwareKey
                        : ProtectionKeyType.LocalSoftwareKey,
                        NetworkKeySrvAddress = String.Empty,
                        PersistenceScope = UserScope.AllUsers,
                        HaspKeyId = recentKey.Key.KeyId
                    };
                }
            }

            return keyCfg;
        }

        #endregion

        #region Implementation (Local)

        internal static List<FeatureKeyStatus> FindLocalFeatureKeys_SoftwareAndHardware(int featureId)
        {
            return FindLocalInstalledFeatureKeys(featureId, ProtectionEngine.QueryLocalInstalledKeys);
        }

        internal static List<FeatureKeyStatus> FindLocalFeatureKeys_Hardware(int featureId)
        {
            return FindLocalInstalledFeatureKeys(featureId, ProtectionEngine.QueryLocalInstalledHardwareKeys);
        }

        internal static List<FeatureKeyStatus> FindLocalFeatureKeys_Software(int featureId)
        {
            return FindLocalInstalledFeatureKeys(featureId, ProtectionEngine.QueryLocalInstalledSoftwareKeys);
        }
        
        /// <summary>
        /// The query returns every feature on every key, so the results are filtered down to the
        /// requested feature here.
        /// </summary>
        private static List<FeatureKeyStatus> FindLocalInstalledFeatureKeys(
            int featureId,
            Func<string, Tuple<Aladdin.HASP.HaspStatus, List<FeatureKeyStatus>>> finder)
        {
            // Fails fast when VendorCode is null or empty, before the protection engine is
            // queried.
            if (string.IsNullOrEmpty(VendorCode))
            {
                throw new NotSupportedException("Unspported due to the VendorVode is not set,");
            }
            
            var result = finder(VendorCode);
            var allKeys = new List<FeatureKeyStatus>();
            // Any status other than StatusOk is treated as "no keys", so query failures give an
            // empty list and no exception.
            if (result.Item1 == Aladdin.HASP.HaspStatus.StatusOk)
            {
                allKeys.AddRange(result.Item2);
            }

            // filter key by featureId
            var featureKeys = from key in allKeys where key.FeatureId == featureId select key;
            return featureKeys.ToList();
        }

        #endregion
    }
}
