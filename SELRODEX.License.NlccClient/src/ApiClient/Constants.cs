/*
 * Shared constants for the license API: three relative routes built from one common prefix, the
 * JSON Accept header reused on every request, the name of the header that carries the session
 * token, and the feature id requested at login.
 */
using System.Net.Http.Headers;

namespace SELRODEX.License.NlccClient.ApiClient
{
    internal static class Constants
    {
        private const string NlccApiUriBase = @"api/license/";
        public const string LoginApiUri = NlccApiUriBase + @"login";
        public const string LogoutApiUri = NlccApiUriBase + @"logout";
        public const string HeartbeatApiUri = NlccApiUriBase + @"heartbeat";

        public const string HttpAcceptJsonHeader = @"application/json";
        public static readonly MediaTypeWithQualityHeaderValue AcceptJsonHeader = new MediaTypeWithQualityHeaderValue(HttpAcceptJsonHeader);
        public const string HttpNlccAccessTokenHeader = "nlcc-token";

        public const int KalzuaAnalysisFeatureId = 1000;
    }
}
