/*
 * Reads access restrictions back out of an Admin API XML reply. It expects access_restriction
 * elements inside a config element directly under the root. Each element's text has the form
 * keyword=value, the same shape XmlComposer writes, and only allow or deny keywords produce an
 * AccessRestriction. Any exception during loading or parsing is swallowed. The caller then gets
 * whatever was collected so far, possibly an empty list, and never an error.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.License.Admin.Internal
{
    internal class XmlParse2Restrictions
    {
        public static List<AccessRestriction> Parse(string xml)
        {
            List<AccessRestriction> list = new List<AccessRestriction>();
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // A null resolver stops the document from fetching external DTDs or entities while
                // it loads.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);

                var doc = xmlDoc.DocumentElement;
                if (doc != null)
                {                    
                    // The XPath is relative to the root element, so only a config child of the
                    // root is searched, not one nested deeper.
                    var configSeg = doc.SelectSingleNode("config");
                    if (configSeg != null)
                    {
                        var alliedListNodes = configSeg.SelectNodes("access_restriction");
                        if (alliedListNodes != null)
                        {
                            string restrictionInnerText;
                            string[] splits;
                            bool? isEqualAllow;
                            string computerNameOrAddress;
                            foreach (var node in alliedListNodes)
                            {
                                System.Xml.XmlElement element = node as System.Xml.XmlElement;
                                restrictionInnerText = element.InnerText;

                                //    -> allow=192.168.237.26
                                splits = restrictionInnerText.Split(new char[] { '=' });
                                // Exactly one '=' is required. "allow=host" passes, while "allow"
                                // or "allow=a=b" is silently skipped.
                                if (splits != null && splits.Length == 2)
                                {
                                    isEqualAllow = null;
                                    // Keyword matching ignores case and surrounding spaces, so "
                                    // Deny " counts as deny. Any other keyword leaves isEqualAllow
                                    // null, and the element is dropped.
                                    switch (splits[0].Trim().ToLower())
                                    {
                                        case "allow":
                                            isEqualAllow = true;
                                            break;
                                        case "deny":
                                            isEqualAllow = false;
                                            break;
                                    }

                                    if (isEqualAllow != null)
                                    {
                                        // The value is kept untrimmed, unlike the composer, which
                                        // trims it before writing.
                                        computerNameOrAddress = splits[1];
                                        list.Add(new AccessRestriction { ComputerNameOrAddress = computerNameOrAddress, IsAllowed = isEqualAllow.Value });
                                    }
                                }
                                
                            }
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
