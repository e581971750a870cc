namespace SELRODEX.Kaluza.UI.Common
{
    using System.Collections.Generic;
    using System.Linq;

    using Aladdin.HASP;
    using SELRODEX.Kaluza.UI.AnalysisLicense;
    using SELRODEX.License.Licensing;

    /// <summary>
    /// The acquisition licence: the hardware protection key on this computer, asked through the
    /// HASP API. Query logs in to the key and reads its features; without a key, or without a
    /// usable feature on it, it answers false and the serial number and features are empty.
    /// </summary>
    public static class Dongle
    {
        /// <summary>
        /// Feature 0 is the key's default feature, which every key holds, so the login finds the
        /// key whatever features it licenses.
        /// </summary>
        private static readonly Feature _DefaultFeature = new Feature { Id = 0 };

        private static ProtectionEngine _Engine;

        private static List<FeatureKeyStatus> _LicensedFeatures = new List<FeatureKeyStatus>();

        public static string SerialNumber { get; private set; } = string.Empty;

        /// <summary>
        /// The usable features that the last query read from the key.
        /// </summary>
        public static IEnumerable<FeatureKeyStatus> LicensedFeatures
        {
            get { return _LicensedFeatures; }
        }

        /// <summary>
        /// Logs in to the local hardware key unless a session is still open, and reads its
        /// features. True when the key answers and licenses at least one usable feature.
        /// </summary>
        public static bool Query()
        {
            if (_Engine == null || !_Engine.IsLoggedIn)
            {
                Terminate();
                _Engine = new ProtectionEngine(_DefaultFeature, LicensesProvider.VendorCode);
                if (_Engine.LoginLocalHardwareKey() != HaspStatus.StatusOk)
                {
                    Terminate();
                    return false;
                }
            }

            var result = _Engine.QureyFeatureStatus(ProtectionKeyType.LocalHardwareKey);
            if (result.Item1 != HaspStatus.StatusOk)
            {
                Terminate();
                return false;
            }

            _LicensedFeatures = result.Item2.Where(status => status.Usable).ToList();
            SerialNumber = result.Item2.Any() ? result.Item2[0].Key.KeyId : string.Empty;
            return _LicensedFeatures.Any();
        }

        /// <summary>
        /// Logs out of the key and forgets what the last query read.
        /// </summary>
        public static void Terminate()
        {
            if (_Engine != null)
            {
                _Engine.Dispose();
                _Engine = null;
            }

            _LicensedFeatures = new List<FeatureKeyStatus>();
            SerialNumber = string.Empty;
        }
    }
}
