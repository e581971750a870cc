/*
 * Holds the result of a logout call, with DataMember names fixing the serialized member names, and
 * renders both fields on one line.
 */
using System.Runtime.Serialization;

namespace SELRODEX.License.NlccClient.ApiClient.Models
{
    internal class LogoutResponse
    {
        [DataMember(Name = "LogoutDescription")]
        public string LogoutDescription { get; set; }

        [DataMember(Name = "IsLoggedOut")]
        public bool IsLoggedOut { get; set; }

        public override string ToString()
        {
            return string.Format("IsLoggedOut: {0}, LogoutDescription: {1} ", IsLoggedOut, LogoutDescription);
        }
    }

}
