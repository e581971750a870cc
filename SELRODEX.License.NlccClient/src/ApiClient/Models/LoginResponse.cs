/*
 * Body of a login reply: the session id, status, licenses, the computer already logged in and a
 * seat count. ToString prints the fields one per line and derives a success flag from whether a
 * session id is present. The extension maps login status codes to LicenseStatus; these codes are a
 * separate set from the heartbeat codes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace SELRODEX.License.NlccClient.ApiClient.Models
{
    internal class LoginResponse
    {
        /// <summary>
        /// ToString treats a null or empty value as a failed login.
        /// </summary>
        [DataMember(Name = "SessionId")]
        public string SessionId { get; set; }

        [DataMember(Name = "StatusCode")]
        public int StatusCode { get; set; }

        [DataMember(Name = "StatusDescription")]
        public string StatusDescription { get; set; }

        [DataMember(Name = "Licenses")]
        public IEnumerable<FeatureLicense> Licenses { get; set; }

        /// <summary>
        /// Together with LoggedInComputerIp, these describe the other computer named in the reply.
        /// </summary>
        [DataMember(Name = "LoggedInComputerName")]
        public string LoggedInComputerName { get; set; }

        [DataMember(Name = "LoggedInComputerIp")]
        public string LoggedInComputerIp { get; set; }

        /// <summary>
        /// Copied into LicenseInformation.SeatsCount by the client.
        /// </summary>
        [DataMember(Name = "SeatsCount")]
        public int SeatsCount { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("IsSuccessLogin: {0}\r\n", !string.IsNullOrEmpty(this.SessionId));
            sb.AppendFormat("SessionID: {0}\r\n", this.SessionId);
            if (this.Licenses != null)
            {
                foreach (var feature in this.Licenses)
                {
                    sb.AppendFormat("\tLicenseId: {0}, Expires: {1}\r\n", feature.FeatureId, feature.DueDateTime);
                }
            }
            sb.AppendFormat("StatusCode: {0}\r\n", this.StatusCode);
            sb.AppendFormat("StatusDescription: {0}\r\n", this.StatusDescription);
            sb.AppendFormat("LoggedInComputerName: {0}\r\n", this.LoggedInComputerName);
            sb.AppendFormat("LoggedInComputerIp: {0}\r\n", this.LoggedInComputerIp);
            return sb.ToString();
        }
    }

    internal static class LoginResponseExtensions
    {
        /// <summary>
        /// For example, 1 gives Online and 102 gives NoEmptySeat. Only Online makes the client
        /// start the heartbeat.
        /// </summary>
        public static LicenseStatus Status(this LoginResponse response)
        {
            LicenseStatus status = LicenseStatus.ImplemenationErrorInClientOrServer;
            switch (response.StatusCode)
            {
                // Zero is also the value when the field is missing from the reply.
                case 0:
                    status = LicenseStatus.ImplemenationErrorInClientOrServer;
                    break;
                case 1:
                    status = LicenseStatus.Online;
                    break;
                case 100:
                    status = LicenseStatus.InvalidAccount;
                    break;
                case 101:
                    status = LicenseStatus.NoKaluzaLicensePermission;
                    break;
                case 102:
                    status = LicenseStatus.NoEmptySeat;
                    break;
                case 103:
                    status = LicenseStatus.NotSupportedFeatureId;
                    break;
                case 104:
                    status = LicenseStatus.HasLoggedInFromAnother;
                    break;
                // Any unlisted code is treated as a client or server error.
                default:
                    status = LicenseStatus.ImplemenationErrorInClientOrServer;
                    break;
            }
            return status;
        }
    }
}
