/*
 * Keeps the license manager's list of remote server addresses by sending XML requests through the
 * Sentinel AdminApi. Each public method creates and connects its own AdminApi, so calls share no
 * state and need no order. AddAndScanRemoteServer adds one address, GetRemoteServers reads the
 * configured addresses back through ParseGetRemoteServersXml, and
 * ResetAllRemoteServersWithoutScanTo replaces the whole list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System;
using SafeNet.Sentinel;
using System.Xml;

namespace SELRODEX.License.Admin
{
    static public class ServerAddressAdmin
    {
        /// <summary>
        /// A failed connect throws the exception from AdminStatus2LicenseExceptionConverter, but a
        /// failed adminSet does not throw: its status is returned and its text is written into
        /// returnStatus.
        /// </summary>
        [CLSCompliant(false)]
        static public AdminStatus AddAndScanRemoteServer(string newServerAddress, ref string returnStatus)
        {
            AdminApi lmw = new AdminApi();

            AdminStatus status = lmw.connect();
            if (status != AdminStatus.OK)
            {
                throw Internal.AdminStatus2LicenseExceptionConverter.ToException(status);
            }

            // The config request sets aggressive to 1, puts the address in server_select and
            // includes writeconfig. SecurityElement.Escape keeps the XML well formed, so "a&b" is
            // sent as "a&amp;b".
            string xmlRequest = string.Format(
@"<?xml version=""1.0"" encoding=""UTF-8""?><config>
 <aggressive>1</aggressive>
 <server_select>{0}</server_select>
 <writeconfig />
</config>", SecurityElement.Escape(newServerAddress));
            return lmw.adminSet(xmlRequest, ref returnStatus);
        }

        /// <summary>
        /// Unlike AddAndScanRemoteServer, this never throws on a failed status. A failed connect, a
        /// non-OK adminGet, or a blank response each give an empty list.
        /// </summary>
        static public List<string> GetRemoteServers()
        {
            List<string> result = new List<string>();

            AdminApi lmw = new AdminApi();
            AdminStatus status = lmw.connect();
            if (status == AdminStatus.OK)
            {
                string xmlResponse = string.Empty;
                // The scope is the bare haspscope element, and the format asks only for the
                // serveraddr element of the config.
                if (lmw.adminGet("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><haspscope/>",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><admin>" +
                    "  <config>" +
                    "    <element name=\"serveraddr\" />" +
                    "  </config>" +
                    "</admin>"
                    , ref xmlResponse
                    ) == AdminStatus.OK)
                {
                    if (!string.IsNullOrWhiteSpace(xmlResponse))
                    {
                        ParseGetRemoteServersXml(xmlResponse, ref result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A null list does nothing. Any exception is caught and dropped, and the final status is
        /// not returned, so the caller gets no sign of failure.
        /// </summary>
        static public void ResetAllRemoteServersWithoutScanTo(List<string> remoteServers)
        {
            if (remoteServers == null)
            {
                return;
            }

            try
            {
                AdminApi lmw = new AdminApi();

                AdminStatus status = lmw.connect();
                if (status == AdminStatus.OK)
                {
                    string returnStatus = string.Empty;
                    // serveraddrs_clear comes before the new entries, so the request replaces the
                    // stored list rather than adding to it. An empty list sends only the clear,
                    // which leaves no addresses.
                    if (remoteServers.Any())
                    {
                        StringBuilder serverLines = new StringBuilder();
                        foreach (string serverIp in remoteServers)
                        {
                            serverLines.AppendFormat(@"<serveraddr>{0}</serveraddr>", SecurityElement.Escape(serverIp));
                            serverLines.AppendLine();
                        }
                        string xmlRequest = string.Format(
@"<?xml version=""1.0"" encoding=""UTF-8""?><config><serveraddrs_clear/>{0}<writeconfig /></config>", serverLines.ToString());
                        status = lmw.adminSet(xmlRequest, ref returnStatus);
                    }
                    else
                    {
                        status = lmw.adminSet(@"<?xml version=""1.0"" encoding=""UTF-8""?><config><serveraddrs_clear/><writeconfig /></config>", ref returnStatus);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Expects a root element with a config child that holds serveraddr children. If parsing
        /// fails, parseResult keeps whatever it already had. The parameter is ref because
        /// de-duplication builds a new list and assigns it back to the caller's variable.
        /// </summary>
        static void ParseGetRemoteServersXml(string xmlResponse, ref List<string> parseResult)
        {
            try
            {
                XmlDocument xRead = new XmlDocument();
                xRead.LoadXml(xmlResponse);
                XmlElement root = xRead.DocumentElement;
                if (root == null)
                {
                    return;
                }
                XmlNode xConfig = root.SelectSingleNode("config");
                if (xConfig != null)
                {
                    XmlNodeList xNodeServers = xConfig.SelectNodes("serveraddr");
                    if (xNodeServers == null)
                    {
                        return;
                    }
                    // SelectNodes("serveraddr") matches only elements, so the Cast to XmlElement
                    // holds.
                    parseResult.AddRange(xNodeServers.Cast<XmlElement>().Select(node => node.InnerText));
                    if(parseResult.Any())
                    {
                        // The comparison ignores case and keeps the first spelling, so "Srv1",
                        // "srv1", "Srv2" becomes "Srv1", "Srv2".
                        parseResult = parseResult.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
