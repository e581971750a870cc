/*
 * Scope documents for admin queries: one is filled with a vendor id through string.Format, the
 * other is an empty scope.
 */
namespace SELRODEX.License.Admin.Internal
{
    internal static class ScopeXmlTemplate
    {
        public const string ScopeWithVendorId = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope>" +
                                                "  <vendor id=\"{0}\"/>" +
                                                "</haspscope>";

        public const string ScopeDefault = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope/>";
    }
}
