/*
 * Connection settings for the admin engine: VendorId fills each query's scope, and the other
 * fields build the API client.
 */
namespace SELRODEX.License.Admin
{
    public struct SentinelLmsConfig
    {
        public const string LocalHostName = "localhost";
        public const int DefaultPort = 1947;
        public const string DefaulPassword = "";

        public string VendorCode;
        public int VendorId;
        public string HostName;
        public int Port;
        public string Password;
    }
}
