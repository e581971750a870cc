/*
 * Body of a heartbeat reply: a numeric status code, a description and the licenses. ToString lists
 * them one per line, and an extension maps the status code to LicenseStatus. The executor converts
 * the license due times to local time before it reads the status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace SELRODEX.License.NlccClient.ApiClient.Models
{
    internal class HeartbeatResponse
    {
        [DataMember(Name = "StatusCode")]
        public int StatusCode { get; set; }

        [DataMember(Name = "StatusDescription")]
        public string StatusDescription { get; set; }

        [DataMember(Name = "Licenses")]
        public IEnumerable<FeatureLicense> Licenses { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("StatusCode: {0}\r\n", this.StatusCode);
            sb.AppendFormat("StatusDescription: {0}\r\n", this.StatusDescription);

            // Licenses may be absent from the reply, so it is checked before listing.
            if (this.Licenses != null)
            {
                foreach (var feature in this.Licenses)
                {
                    sb.AppendFormat("\tLicenseId: {0}, Expires: {1}\r\n", feature.FeatureId, feature.DueDateTime);
                }
            }

            return sb.ToString();
        }
    }

    internal static class HeartbeatResponseExtensions
    {
        /// <summary>
        /// Maps heartbeat codes, which differ from login codes: here 10 means Online, while the
        /// login mapping uses 1. For example, 30 gives Timeout and 1000 gives NotLoggedIn.
        /// </summary>
        public static LicenseStatus Status(this HeartbeatResponse response)
        {
            switch (response.StatusCode)
            {
                // Zero is also the value when the field is missing from the reply, and it is
                // treated as a client or server error.
                case 0:
                    return LicenseStatus.ImplemenationErrorInClientOrServer;
                case 10:
                    return LicenseStatus.Online;
                case 11:
                    return LicenseStatus.LoggedOut;
                case 20:
                    return LicenseStatus.KickedOff;
                case 30:
                    return LicenseStatus.Timeout;
                case 40:
                    return LicenseStatus.PasswordChanged;
                case 50:
                    return LicenseStatus.DeniedByAdministrator;
                case 60:
                    return LicenseStatus.Expired;
                case 1000:
                    return LicenseStatus.NotLoggedIn;
                // Any unlisted code is treated the same way; since it isn't Online, it ends the
                // heartbeat loop.
                default:
                    return LicenseStatus.ImplemenationErrorInClientOrServer;
            }
        }
    }
}
