/*
 * Declares the status codes a license session can report and the client contract: Login takes a
 * base URL, credentials, a force flag and feature ids, and LicenseInfo and IsLoggedIn expose the
 * resulting state.
 */
using SELRODEX.License.NlccClient.ApiClient.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace SELRODEX.License.NlccClient
{
    # region LicenseStatus enum

    public enum LicenseStatus
    {
        /// <summary>
        /// Zero makes this the default of any uninitialized LicenseStatus.
        /// </summary>
        NotLoggedIn = 0,
        Online = 10,

        NoEmptySeat = 11,

        LoggedOut = 20,
        InvalidAccount = 30,
        PasswordChanged = 40,
        KickedOff = 50,
        Timeout = 60,
        Expired = 70,
        DeniedByAdministrator = 80,
        InvalidNlccSrvUrl = 89,

        CannotConnectToServer = 90,
        NoKaluzaLicensePermission = 91,
        HasLoggedInFromAnother = 92,

        /// <summary>
        /// Not supportedFeatureId which is not included in supportedFeatureIds.
        /// </summary>
        NotSupportedFeatureId = 93,

        /// <summary>
        /// The explicit values leave gaps, so casting an unlisted number yields a status with no
        /// name.
        /// </summary>
        ImplemenationErrorInClientOrServer = 1000,
    }


    # endregion


    public interface INlccLicenseClient
    {
        void Login(string nlccBaseUrl, string usernameOrEmail, string password, bool forceLogin, IEnumerable<int> featureIds);

        void Logout();

        LicenseInformation LicenseInfo { get; }

        bool IsLoggedIn { get; }

    }


}
