namespace SELRODEX.License.Licensing.LicenseManagement.Internal
{
    using System.Linq;

    using Aladdin.HASP;

    /// <summary>
    /// A feature licence on a protection key (hardware, software, detached or network), reached
    /// through a ProtectionEngine. Every failure becomes a LicenseException with the message that
    /// LicenseMessageBuilder builds for the key status.
    /// </summary>
    internal class FeatureLicenseSentinelKey : FeatureLicenseBase
    {
        private readonly string _VendorCode;

        private ProtectionEngine _Engine;

        public FeatureLicenseSentinelKey(Feature protectedFeature, string vendorCode)
        {
            ProtectedFeature = protectedFeature;
            _VendorCode = vendorCode;
        }

        /// <summary>
        /// Logs in to the configured key and reads the feature's status; throws LicenseException
        /// when either fails.
        /// </summary>
        public override void ConnectToLicense()
        {
            DisconnectToLicense();
            Login();
            LastSuccessStatus = QueryFeatureStatus();
        }

        public override void DisconnectToLicense()
        {
            if (_Engine != null)
            {
                _Engine.Dispose();
                _Engine = null;
            }
        }

        /// <summary>
        /// A lost session is logged in again before the status is read, so a retry after the key
        /// came back succeeds.
        /// </summary>
        public override FeatureKeyStatus? QueryStatus(bool allowRaiseQueryStatusErrorOccured = true)
        {
            return QueryStatusWithRetry(() =>
            {
                if (_Engine == null || !_Engine.IsLoggedIn)
                {
                    DisconnectToLicense();
                    Login();
                }

                return QueryFeatureStatus();
            }, allowRaiseQueryStatusErrorOccured);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisconnectToLicense();
            }

            base.Dispose(disposing);
        }

        private void Login()
        {
            _Engine = new ProtectionEngine(ProtectedFeature, _VendorCode);
            HaspStatus status;
            switch (KeyConfig.KeyType)
            {
                case ProtectionKeyType.LocalHardwareKey:
                    status = _Engine.LoginLocalHardwareKey();
                    break;
                case ProtectionKeyType.NetworkConcurrentKey:
                    status = _Engine.LoginNetworkKey(KeyConfig.NetworkKeySrvAddress);
                    break;
                default:
                    status = _Engine.LoginLocalSoftwareKey(KeyConfig.HaspKeyId);
                    break;
            }

            if (status != HaspStatus.StatusOk)
            {
                throw CreateLicenseException(status);
            }
        }

        /// <summary>
        /// The best status of this feature on the logged-in key; a key without the feature counts
        /// as FeatureNotFound.
        /// </summary>
        private FeatureKeyStatus QueryFeatureStatus()
        {
            var result = _Engine.QureyFeatureStatus(KeyConfig.KeyType);
            if (result.Item1 != HaspStatus.StatusOk)
            {
                throw CreateLicenseException(result.Item1);
            }

            var featureStatuses = result.Item2.Where(status => status.FeatureId == ProtectedFeature.Id).ToList();
            if (!featureStatuses.Any())
            {
                throw CreateLicenseException(HaspStatus.FeatureNotFound);
            }

            featureStatuses.Sort();
            return featureStatuses.Last();
        }

        private LicenseException CreateLicenseException(HaspStatus status)
        {
            var lastStatus = LastSuccessStatus;
            var errorInfo = new KeyErrorInfo(
                status,
                KeyConfig.KeyType,
                KeyConfig.HaspKeyId,
                lastStatus.HasValue ? lastStatus.Value.LicenseTerms : string.Empty,
                lastStatus.HasValue && lastStatus.Value.IsNetworkKey ? lastStatus.Value.SeatsDescription : string.Empty);
            return new LicenseException(LicenseMessageBuilder.BuildLicenseMessage(errorInfo));
        }
    }
}
