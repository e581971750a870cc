/*
 * Reads the licence of one feature from an online account, through a client that the library
 * factory creates on the first connect and that all later calls share. ConnectToLicense logs in
 * with the configured server, account, password and force-login flag, asking for the protected
 * feature's id. It then reads the account status and keeps it as the last success status.
 * QueryStatus reads the same status through the base class's QueryStatusWithRetry. Disposing logs
 * the client out when it is still logged in.
 */
namespace SELRODEX.License.Licensing.LicenseManagement.Internal
{
    using System;

    using SELRODEX.License.Licensing.Nlcc;
    using SELRODEX.License.NlccClient;

    /// <summary>
    /// A feature licence served to an online account by the licence service. Any state but online
    /// becomes a LicenseException that carries the account status.
    /// </summary>
    internal class FeatureLicenseNlccAccountKey : FeatureLicenseBase
    {
        private INlccLicenseClient _Client;

        /// <summary>
        /// Signs in with the configured account and reads the licence; throws LicenseException
        /// unless the account is online.
        /// </summary>
        public override void ConnectToLicense()
        {
            // The client is kept across reconnects, so a later connect logs in again on the same
            // client.
            if (_Client == null)
            {
                _Client = LibFactory.CreateNlccClient();
            }

            _Client.Login(KeyConfig.NlccServerUrl, KeyConfig.NlccAccountNameOrEmail, KeyConfig.NlccAccountPassword,
                KeyConfig.NlccAccountForceLogin, new[] { ProtectedFeature.Id });
            // When the account is not online, QueryAccountStatus throws before this assignment, so
            // LastSuccessStatus keeps its earlier value.
            LastSuccessStatus = QueryAccountStatus();
        }

        public override void DisconnectToLicense()
        {
            if (_Client != null && _Client.IsLoggedIn)
            {
                _Client.Logout();
            }
        }

        public override FeatureKeyStatus? QueryStatus(bool allowRaiseQueryStatusErrorOccured = true)
        {
            return QueryStatusWithRetry(QueryAccountStatus, allowRaiseQueryStatusErrorOccured);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisconnectToLicense();
            }

            base.Dispose(disposing);
        }

        private FeatureKeyStatus QueryAccountStatus()
        {
            var info = _Client == null ? null : _Client.LicenseInfo;
            // A missing client or missing licence info counts as NotLoggedIn. A query before
            // ConnectToLicense therefore throws a LicenseException carrying that status instead of
            // a null reference error.
            var status = info == null ? LicenseStatus.NotLoggedIn : info.Status;
            if (status != LicenseStatus.Online)
            {
                var message = new LicenseMessage(HaspCommonMessages.License_NLccAccount_Unusable, "{0}", status.Description());
                throw new LicenseException(message) { NlccLicenseStatus = status.Convert2LicensingLibStatus() };
            }

            // A due date makes a time licence that expires on that date. Without one, the licence
            // is perpetual with DateTime.MaxValue as its expiry and is never expired. For example,
            // a due date of yesterday gives Time, that date and IsExpired true, while Usable stays
            // true.
            var dueDate = info.KaluzaAnalysisLicenseDueDateTime;
            return new FeatureKeyStatus
            {
                Key = new ProtectionKeyProfile
                {
                    KeyId = KeyConfig.NlccAccountNameOrEmail,
                    KeyCategory = ProtectionKeyCategory.NlccNetwork,
                    KeyHostName = KeyConfig.NlccServerUrl
                },
                FeatureId = ProtectedFeature.Id,
                FeatureName = ProtectedFeature.Description,
                LicenseType = dueDate.HasValue ? LicenseType.Time : LicenseType.Perpetual,
                ExpirationDate = dueDate ?? DateTime.MaxValue,
                IsExpired = dueDate.HasValue && dueDate.Value < DateTime.Now,
                Seats = info.SeatsCount,
                IsNetworkKey = true,
                Usable = true
            };
        }
    }
}
