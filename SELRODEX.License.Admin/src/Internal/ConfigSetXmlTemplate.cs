/*
 * Holds XML documents for adminSet that change the license manager's configuration, sessions and
 * stored settings. Names ending in 1Arg carry one {0} slot that the caller fills with
 * string.Format, often with XML composed from a list; the others are sent unchanged. Every
 * template rooted at config ends with a writeconfig element, while the session deletion is rooted
 * at admin and has none.
 */
namespace SELRODEX.License.Admin.Internal
{
    internal static class ConfigSetXmlTemplate
    {
        private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        #region Configuration

        /// <summary>
        /// Unlike the other config templates, this one puts newline characters between elements,
        /// and it sets aggressive to 1 next to the server_select value taken from {0}.
        /// </summary>
        public const string AddNewServerAddressAndRescanImmediately1Arg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                                          "<config>\n" +
                                                                          " <aggressive>1</aggressive>\n" +
                                                                          " <server_select>{0}</server_select>\n" +
                                                                          " <writeconfig />\n" +
                                                                          "</config>";

        /// <summary>
        /// Clears the server address list before {0}, so the addresses inserted there replace the
        /// whole list rather than adding to it.
        /// </summary>
        public const string UpdateAllRemoteServersWithoutScan1Arg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                                    "<config>" +
                                                                    "<serveraddrs_clear/>" +
                                                                    "{0}" +
                                                                    "<writeconfig />" +
                                                                    "</config>";

        /// <summary>
        /// A bare element with no XML declaration, shaped to be repeated inside the {0} of the
        /// template above, once per address.
        /// </summary>
        public const string UpdateWithoutScanRemoteServerEntry1Arg = "<serveraddr>{0}</serveraddr>";

        public const string ClearAllRemoteServersWithoutScan = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                               "<config>" +
                                                               "<serveraddrs_clear/>" +
                                                               "<writeconfig />" +
                                                               "</config>";

        #endregion Configuration

        #region Access Restrictions

        public const string AddRestrictions1Arg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                  "<config>" +
                                                  "{0}" +
                                                  " <writeconfig />" +
                                                  "</config>";

        public const string DeleteAllRestrictionsNoArg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                         "<config>" +
                                                         " <access_restrictions_clear/>" +
                                                         " <writeconfig />" +
                                                         "</config>";

        /// <summary>
        /// Clears every access restriction and then writes back the {0} fragment, so the fragment
        /// must hold the complete list. The engine fills it with the whole existing list with the
        /// change applied, reordered so the 'all' entries come last.
        /// </summary>
        public const string ResetAndAddNewRestrictions1Arg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                             "<config>" +
                                                             " <access_restrictions_clear/>" +
                                                             "{0}" +
                                                             " <writeconfig />" +
                                                             "</config>";

        #endregion Access Restrictions

        #region Session managemnet

        /// <summary>
        /// Rooted at admin rather than config and has no writeconfig; {0} takes the composed
        /// session XML.
        /// </summary>
        public const string DeleteSessionWith1Arg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                    "<admin>" +
                                                    " <deletesession>" +
                                                    "{0}" +
                                                    " </deletesession>" +
                                                    "</admin>";

        #endregion Session managemnet

        #region Backup and Restore

        /// <summary>
        /// Clears server addresses, user restrictions and access restrictions in one call. Restore
        /// sends this before it reapplies the backed-up config.
        /// </summary>
        public const string DeleteAllSettings = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                "<config>" +
                                                " <serveraddrs_clear/>" +
                                                " <user_restrictions_clear/>" +
                                                " <access_restrictions_clear/>" +
                                                " <writeconfig/>" +
                                                "</config>";

        #endregion Backup and Restore
    }
}
