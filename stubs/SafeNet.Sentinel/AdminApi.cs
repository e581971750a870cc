// Stand-in for the licence-manager admin API (SafeNet.Sentinel), which no registry serves.
// It stands in for a licence server, so it always refuses: no licence manager is ever found,
// whatever the vendor code, host, port, password, request or date.
namespace SafeNet.Sentinel
{
    /// <summary>
    /// Vendor code handed to the admin API connection.
    /// </summary>
    public class VendorCodeType
    {
        public VendorCodeType(string vendorCode)
        {
        }
    }

    /// <summary>
    /// One admin connection to a licence manager. Every call answers that no licence manager was found.
    /// </summary>
    public class AdminApi
    {
        public AdminApi()
        {
        }

        public AdminApi(VendorCodeType vendorCode, string hostName, ushort port, string password)
        {
        }

        public AdminStatus connect()
        {
            return AdminStatus.API_STATUS_LM_NOT_FOUND;
        }

        public AdminStatus adminGet(string scope, string format, ref string output)
        {
            output = string.Empty;
            return AdminStatus.API_STATUS_LM_NOT_FOUND;
        }

        public AdminStatus adminSet(string input, ref string output)
        {
            output = string.Empty;
            return AdminStatus.API_STATUS_LM_NOT_FOUND;
        }
    }
}
