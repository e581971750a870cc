/*
 * Wraps the two EMS web-service calls used for activation and parses their XML replies.
 * LoginByProductKey posts the product key and turns the reply into an EmsLoginResponse;
 * GenerateActivationV2C wraps a C2V in an activation request, posts it under that login's session
 * id and extracts the protection key id and activation string. An HTTP error status, an unparsable
 * body or a missing field all surface as a LicenseException with code
 * CannotAccessActivationServer, and the message is picked from the HTTP status. The parsers return
 * null instead of throwing, so these callers choose the message.
 */
namespace SELRODEX.License.Activation.Internal
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Xml;
    using Aladdin.HASP;
    using SELRODEX.License.Licensing;
    using SELRODEX.License.Licensing.Properties;
    using SELRODEX.License.Licensing.XmlNodeExtension;

    internal static class EmsClient
    {
        public static EmsLoginResponse LoginByProductKey(string emsBaseUri, string productKey)
        {
            var sender = new EmsRequestsSender(emsBaseUri, productKey);
            var response = sender.Login();
            if (response.IsSuccessStatusCode)
            {
                var loginStatus = ParseLoginResultResponese(response.Content.ReadAsStringAsync().Result);
                // A 2xx reply still fails when it can't be parsed or lacks a session id or an ok
                // status, for example an HTML page, which ParseLoginResultResponese rejects.
                if (loginStatus == null || !loginStatus.IsValid)
                {
                    var msg = new LicenseMessage(LicenseResultCode.CannotAccessActivationServer, Resources.EmsClient_Msg_FailedToAccessActivationServer);
                    throw new LicenseException(msg) { DiagnoticsLog = "Parse login result error" };
                }

                return loginStatus;
            }
            else
            {
                string msg1;
                // A 400 maps to the InvalidProductKey message and every other non-success status
                // to the generic one; the result code is CannotAccessActivationServer either way.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        msg1 = Resources.EmsClient_Msg_InvalidProductKey;
                        break;
                    default:
                        msg1 = Resources.EmsClient_Msg_FailedToAccessActivationServer;
                        break;
                }

                var msg = new LicenseMessage(LicenseResultCode.CannotAccessActivationServer, msg1);
                // The diagnostics log holds the response's string form, with status and headers,
                // followed by the body text.
                throw new LicenseException(msg)
                {
                    DiagnoticsLog = string.Format(CultureInfo.CurrentCulture, "Activation failed. \r\nHeader: {0}. \r\ncontent: {1}", response, response.Content.ReadAsStringAsync().Result),
                };
            }
        }

        public static Tuple<string, string> GenerateActivationV2C(string emsBaseUri, string productKey, string jSessionId, string c2v)
        {
            var requestContent = GenerateLicenseRequestXml(c2v);
            var sender = new EmsRequestsSender(emsBaseUri, productKey);
            var response = sender.Activate(jSessionId, requestContent);
            if (response.IsSuccessStatusCode)
            {
                var v2c = ParseV2CResponseXml(response.Content.ReadAsStringAsync().Result);
                // Both the key id and the activation string must be non-empty; a reply without an
                // activation root parses to two empty strings and so fails here as well.
                if (v2c == null
                    || string.IsNullOrEmpty(v2c.Item1) || string.IsNullOrEmpty(v2c.Item2))
                {
                    var msg = new LicenseMessage(LicenseResultCode.CannotAccessActivationServer, Resources.EmsClient_Msg_FailedToAccessActivationServer);
                    throw new LicenseException(msg);
                }

                return v2c;
            }
            else
            {
                string msg1;
                switch (response.StatusCode)
                {
                    // Here a 400 maps to the NoMoreActivation message rather than the product key
                    // message.
                    case HttpStatusCode.BadRequest:
                        msg1 = Resources.EmsClient_Msg_NoMoreActivation;
                        break;
                    default:
                        msg1 = Resources.EmsClient_Msg_FailedToAccessActivationServer;
                        break;
                }

                var msg = new LicenseMessage(LicenseResultCode.CannotAccessActivationServer, msg1);
                throw new LicenseException(msg)
                {
                    DiagnoticsLog = string.Format(CultureInfo.CurrentCulture, "Activation failed. \r\nHeader: {0}. \r\ncontent: {1}", response, response.Content.ReadAsStringAsync().Result),
                };
            }
        }

        public static HaspStatus GetFingerprintXml(string vendorCode, out string responseFingerprint)
        {
            return ProtectionEngine.GetLocalComputerFingerprintXml(vendorCode, out responseFingerprint);
        }

        internal static EmsLoginResponse ParseLoginResultResponese(string responseXml)
        {
            // Blank bodies and bodies containing <html> in any letter case yield null, so a web
            // page returned with a 2xx status counts as a failed login instead of being parsed.
            if (string.IsNullOrWhiteSpace(responseXml))
            {
                return null;
            }

            if (responseXml.ToLower().Contains("<html>"))
            {
                return null;
            }

            var status = new EmsLoginResponse();
            try
            {
                var doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the reply are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml(responseXml);
                // The XPath is relative to the document, so it matches only a root element named
                // EMSResponse; any other root leaves every property null or 0, IsValid is false,
                // and the login fails.
                var nodeEmsResponse = doc.SelectSingleNode("EMSResponse");
                if (nodeEmsResponse != null)
                {
                    status.SessionId = nodeEmsResponse.TryReadSingleChildNodeText("sessionId", string.Empty);
                    status.RegRequired = nodeEmsResponse.TryReadSingleChildNodeText("regRequired", 0);
                    status.RedirectToUserReg = nodeEmsResponse.TryReadSingleChildNodeText("redirectToUserReg", string.Empty);
                    status.Status = nodeEmsResponse.TryReadSingleChildNodeText("stat", string.Empty);
                }

                return status;
            }
            catch
            {
                // Malformed XML gives null, which LoginByProductKey reports like an invalid login.
                return null;
            }
        }

        internal static Tuple<string, string> ParseV2CResponseXml(string responseXml)
        {
            // Returned unchanged when the root isn't activation; the caller treats the empty
            // strings as failure.
            var result = Tuple.Create(string.Empty, string.Empty);
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(responseXml);

                var activationNode = doc.SelectSingleNode("activation");
                if (activationNode != null)
                {
                    result = Tuple.Create(
                        activationNode.TryReadSingleChildNodeText("activationOutput/protectionKeyId", string.Empty),
                        activationNode.TryReadSingleChildNodeText("activationOutput/activationString", string.Empty));
                }
            }
            catch
            {
                // An empty or malformed body throws inside LoadXml and yields null, which the
                // caller treats the same as empty fields.
                return null;
            }

            return result;
        }

        private static string GenerateLicenseRequestXml(string c2v)
        {
            var xmlBuilder = new StringBuilder();
            // The C2V is wrapped in CDATA under the attribute name C2V; the surrounding request
            // markup is fixed.
            xmlBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n");
            xmlBuilder.Append("<activation xsi:noNamespaceSchemaLocation=\"License.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\n");
            xmlBuilder.Append("<activationInput>\n");
            xmlBuilder.Append("<activationAttribute>\n");
            xmlBuilder.Append("<attributeValue>\n");
            xmlBuilder.Append("<![CDATA[");
            xmlBuilder.Append(c2v);
            xmlBuilder.Append("]]> \n");
            xmlBuilder.Append("</attributeValue>\n");
            xmlBuilder.Append("<attributeName>C2V</attributeName> \n");
            xmlBuilder.Append(" </activationAttribute>\n");
            xmlBuilder.Append("<comments></comments> \n");
            xmlBuilder.Append("</activationInput>\n");
            xmlBuilder.Append("</activation>\n");
            return xmlBuilder.ToString();
        }
    }
}
