/*
 * Holds fixed XML query documents that the admin engine passes to adminGet. Each one names, under
 * an admin root, which config or session elements the reply should contain. None of them takes
 * format arguments, so they are sent as they are.
 */
namespace SELRODEX.License.Admin.Internal
{
    internal static class ConfigGetXmlTemplate
    {
        private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        /// <summary>
        /// Asks only for the access_restriction config elements. The engine parses the reply into
        /// its restriction list, and every restriction edit rereads this list before it writes.
        /// </summary>
        public const string GetAllRestrictionsNoArg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<admin>" +
            " <config>"+
            "  <element name=\"access_restriction\" />" +
            " </config>" +
            "</admin>";

        public const string GetAllSessionsNoArg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<admin>" +
            " <session>" +
            "  <element name=\"*\" />" +
            " </session>" +
            "</admin>";

        public const string AllSettings = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                           "<admin>" +
                                           " <config>" +
                                           "  <element name=\"*\"/>" +
                                           " </config>" +
                                           "</admin>";

        public const string RemoteServersSettings = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                    "<admin>" +
                                                    "  <config>" +
                                                    "    <element name=\"serveraddr\" />" +
                                                    "  </config>" +
                                                    "</admin>";
    }
}
