/*
 * Process-wide defaults: a client id generated once per process, and the list of feature ids sent
 * at login.
 */
using System.Collections.Generic;

namespace SELRODEX.License.NlccClient.ApiClient
{
    internal static class GlobalDefaults
    {
        public static readonly System.Guid InstanceGuid = System.Guid.NewGuid();
        public static readonly IEnumerable<int> FeatureIds = new int[] { Constants.KalzuaAnalysisFeatureId };
     }
}
