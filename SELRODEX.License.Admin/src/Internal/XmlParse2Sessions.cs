/*
 * Parses an Admin API session listing into WorkstationSession objects, one per session element
 * directly under the root. Each field is read from a named child element through the
 * TryReadSingleChildNodeText extension with a fallback value, so a reply may omit children. Any
 * exception, including one from malformed XML, is swallowed, and the list built up to that point
 * is returned.
 */
using SELRODEX.License.Licensing.XmlNodeExtension;
using System;
using System.Collections.Generic;

namespace SELRODEX.License.Admin.Internal
{
    internal class XmlParse2Sessions
    {
        public static List<WorkstationSession> Parse(string xml)
        {
            List<WorkstationSession> list = new List<WorkstationSession>();
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // As in the restrictions parser, the null resolver keeps loading from resolving
                // external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);

                var doc = xmlDoc.DocumentElement;
                if (doc != null)
                {
                    // SelectNodes on the root matches only its direct session children. Session
                    // elements nested deeper in the tree are ignored.
                    var nodeList = doc.SelectNodes("session");
                    if (nodeList != null)
                    {                        
                        WorkstationSession session;
                        foreach (var node in nodeList)
                        {
                            System.Xml.XmlElement element = node as System.Xml.XmlElement;
                            // Several properties read elements with different names:
                            // ProductDescription from productname, FeatureDescription from
                            // featurename, WorkstationLocation from client and
                            // WorkstationRemainingTime from remainingtimetext. CanbeDisconnect is
                            // true only when disable_disconnect reads as 0. Since 0 is also the
                            // fallback, a session whose read falls back counts as disconnectable,
                            // while a value of 1 makes it false.
                            session = new WorkstationSession
                            {
                                SessionId = element.TryReadSingleChildNodeText("sessionid", string.Empty),
                                VendorId = element.TryReadSingleChildNodeText("vendorid", string.Empty),
                                HaspId = element.TryReadSingleChildNodeText("haspid", string.Empty),
                                ProductId = element.TryReadSingleChildNodeText("productid", string.Empty),
                                ProductDescription = element.TryReadSingleChildNodeText("productname", string.Empty),
                                FeatureId = element.TryReadSingleChildNodeText("featureid", string.Empty),
                                FeatureDescription = element.TryReadSingleChildNodeText("featurename", string.Empty),
                                WorkstationLocation = element.TryReadSingleChildNodeText("client", string.Empty),
                                WorkstationMachineName = element.TryReadSingleChildNodeText("machine", string.Empty),
                                WorkstationUsername = element.TryReadSingleChildNodeText("user", string.Empty),
                                WorkstationLicenseUsingProcessId = element.TryReadSingleChildNodeText("processid", string.Empty),
                                WorkstationLoginTime = element.TryReadSingleChildNodeText("logintime", string.Empty),
                                WorkstationRemainingTime = element.TryReadSingleChildNodeText("remainingtimetext", string.Empty),
                                CanbeDisconnect = element.TryReadSingleChildNodeText("disable_disconnect", 0) == 0,
                            };
                            // A session is added even when every field fell back to its default.
                            // The list thus has one entry for each session element processed
                            // before any exception.
                            list.Add(session);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return list;
        }


    }
}
