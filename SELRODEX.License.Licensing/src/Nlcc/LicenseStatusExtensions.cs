/*
 * Translates NLCC client license statuses into the licensing library's status codes, and supplies
 * a localized description for either kind of status. All three extension methods delegate to one
 * shared table built once, when the class is first used, so adding a status means adding one tuple
 * there.
 */
namespace SELRODEX.License.Licensing.Nlcc
{
    using System;
    using System.Collections.Generic;

    using SELRODEX.License.Licensing.Properties;
    using SELRODEX.License.NlccClient;

    internal static class LicenseStatusExtensions
    {
        /// <summary>
        /// Each tuple pairs a client status with its library code and a resource text; KickedOff
        /// and HasLoggedInFromAnother share the same description. The two arguments after the list
        /// are the internal-error code and text, the same pair as the table's last entry.
        /// </summary>
        private static readonly LibStatusMapAndDescription<LicenseStatus, NlccLicenseStatusCode> _StatusMap = 
            new LibStatusMapAndDescription<LicenseStatus, NlccLicenseStatusCode>(
            new List<System.Tuple<LicenseStatus, NlccLicenseStatusCode, string>>
            {
                Tuple.Create(LicenseStatus.NotLoggedIn, NlccLicenseStatusCode.NotLoggedIn, Resources.Nlcc_Status_NeedLogin),
                Tuple.Create(LicenseStatus.Online, NlccLicenseStatusCode.Online, Resources.Nlcc_Status_AccountIsOnline),
                Tuple.Create(LicenseStatus.NoEmptySeat, NlccLicenseStatusCode.NoEmptySeat, Resources.Nlcc_Status_NoEmptySeat),
                Tuple.Create(LicenseStatus.LoggedOut, NlccLicenseStatusCode.LoggedOut, Resources.Nlcc_Status_AccountLoggedOut),
                Tuple.Create(LicenseStatus.InvalidAccount, NlccLicenseStatusCode.InvalidAccount, Resources.Nlcc_Status_InvalidNlccAccount_Details),
                Tuple.Create(LicenseStatus.PasswordChanged, NlccLicenseStatusCode.PasswordChanged, Resources.Nlcc_Status_PasswordChangedAfterLogin),
                Tuple.Create(LicenseStatus.KickedOff, NlccLicenseStatusCode.KickedOff, Resources.Nlcc_Status_Account_KickedOff_Or_LoggedInAnotherPlace),
                Tuple.Create(LicenseStatus.Timeout, NlccLicenseStatusCode.Timeout, Resources.Nlcc_Status_LostNlccSrvConnection),
                Tuple.Create(LicenseStatus.Expired, NlccLicenseStatusCode.Expired, Resources.Nlcc_Status_AccountExpired),
                Tuple.Create(LicenseStatus.DeniedByAdministrator, NlccLicenseStatusCode.DeniedByAdministrator, Resources.Nlcc_Status_AccountIsDeniedByAdmin),
                Tuple.Create(LicenseStatus.InvalidNlccSrvUrl, NlccLicenseStatusCode.InvalidNlccSrvUrl, Resources.Nlcc_Status_InvalidNlccSrvURL),
                Tuple.Create(LicenseStatus.CannotConnectToServer, NlccLicenseStatusCode.CannotConnectToServer, Resources.Nlcc_Status_CannotAccessToNlccSrv),
                Tuple.Create(LicenseStatus.NoKaluzaLicensePermission, NlccLicenseStatusCode.NoKaluzaLicensePermission, Resources.Nlcc_Statusg_NoPermissionToUseKaluza),
                Tuple.Create(LicenseStatus.HasLoggedInFromAnother, NlccLicenseStatusCode.HasLoggedInFromAnother, Resources.Nlcc_Status_Account_KickedOff_Or_LoggedInAnotherPlace),
                Tuple.Create(LicenseStatus.NotSupportedFeatureId, NlccLicenseStatusCode.NotSupportedFeatureId, Resources.Nlcc_Status_NotSupportedFeatureId),
                Tuple.Create(LicenseStatus.ImplemenationErrorInClientOrServer, NlccLicenseStatusCode.ImplemenationErrorInClientOrServer, Resources.Nlcc_Status_InternalError)                
            },
            NlccLicenseStatusCode.ImplemenationErrorInClientOrServer,
            Resources.Nlcc_Status_InternalError
            );

        /// <summary>
        /// The shared map does the lookup from client status to library code.
        /// </summary>
        public static NlccLicenseStatusCode Convert2LicensingLibStatus(this LicenseStatus nlccClientLibStatus)
        {
            return _StatusMap.Convert2LicensingLibStatus(nlccClientLibStatus);
        }

        /// <summary>
        /// This overload takes a client status; the next one takes a library code, so descriptions
        /// in both directions come from the same table.
        /// </summary>
        public static string Description(this LicenseStatus nlccClientLibStatus)
        {
            return _StatusMap.GetStatusDescription(nlccClientLibStatus);
        }

        public static string Description(this NlccLicenseStatusCode status)
        {
            return _StatusMap.GetStatusDescription(status);
        }
    }
}
