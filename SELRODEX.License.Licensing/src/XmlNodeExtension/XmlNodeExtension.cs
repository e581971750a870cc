/*
 * Extension methods for building and reading XML with System.Xml: creating child elements, reading
 * the text of a child found by an XPath name, and getting or setting attributes as strings,
 * integers or versions. The Try readers report a missing node, child or attribute through their
 * bool result or by returning a default. The child-text readers all rest on the private string
 * reader at the end.
 */
using System;
using System.Globalization;
using System.Xml;

namespace SELRODEX.License.Licensing.XmlNodeExtension
{
    public static class XmlNodeExtension
    {
        /// <summary>
        /// parent must belong to a document: on an XmlDocument itself OwnerDocument is null and
        /// this throws NullReferenceException. The new element is appended as the last child.
        /// </summary>
        public static XmlElement CreateChildElement(this XmlNode parent, string elmentName)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(elmentName);
            parent.AppendChild(child);
            return child as XmlElement;
        }

        /// <summary>
        ///  Create a element with specified childs' name and inner text
        /// </summary>
        public static XmlElement CreateChildElement(this XmlNode parent, string elmentName, string innerText)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(elmentName);
            child.InnerText = innerText;
            parent.AppendChild(child);
            return child as XmlElement;
        }

        /// <summary>
        /// Returns defaultValue only when parent or the child is missing; a child that exists with
        /// no text returns an empty string.
        /// </summary>
        public static string TryReadSingleChildNodeText(this XmlNode parent, string childNodeName, string defaultValue = "")
        {
            string innerText;
            if (!TryReadSingleChildNodeText(parent, childNodeName, out innerText))
            {
                return defaultValue;
            }

            return innerText;
        }

        /// <summary>
        /// Falls back to defaultValue both when the child is missing and when its text is not an
        /// integer; for example &lt;Count&gt;abc&lt;/Count&gt; yields 0 by default.
        /// </summary>
        public static int TryReadSingleChildNodeText(this XmlNode parent, string childNodeName, int defaultValue = 0)
        {
            int intValue;
            if (!TryReadSingleChildNodeText(parent, childNodeName, out intValue))
            {
                return defaultValue;
            }

            return intValue;
        }

        public static bool TryReadSingleChildNodeText(this XmlNode parent, string childNodeName, out Guid guidValue)
        {
            guidValue = Guid.Empty;

            string innerText;
            return TryReadSingleChildNodeText(parent, childNodeName, out innerText)
                   && Guid.TryParse(innerText, out guidValue);
        }

        /// <summary>
        /// When the child is missing, version stays the 0.0 Version set here; when the text does
        /// not parse, Version.TryParse sets it to null, so callers must check the result before
        /// using it.
        /// </summary>
        public static bool TryReadSingleChildNodeText(this XmlNode parent, string childNodeName, out Version version)
        {
            version = new Version();

            string innerText;
            return TryReadSingleChildNodeText(parent, childNodeName, out innerText)
                    && Version.TryParse(innerText, out version);
        }

        /// <summary>
        /// version is left untouched when the node or attribute is missing, but set to null if the
        /// attribute text does not parse.
        /// </summary>
        public static bool TryGetAttributeValue(this XmlElement thisNode, string attributeName, ref Version version)
        {
            if(thisNode == null)
            {
                return false;
            }
            return thisNode.Attributes[attributeName] != null && Version.TryParse(thisNode.Attributes[attributeName].Value, out version);
        }

        public static bool TryGetAttributeValue(this XmlElement thisNode, string attributeName, ref int intValue)
        {
            intValue = 0;
            if (thisNode == null)
            {
                return false;
            }
            return thisNode.Attributes[attributeName] != null && Int32.TryParse(thisNode.Attributes[attributeName].Value, out intValue);
        }

        /// <summary>
        /// Always true for a non-null node: GetAttribute returns an empty string for a missing
        /// attribute, so a missing and an empty attribute look the same here, unlike the XmlNode
        /// overload below.
        /// </summary>
        public static bool TryGetAttributeValue(this XmlElement thisNode, string attributeName, ref string strValue)
        {
            if (thisNode == null)
            {
                return false;
            }
            strValue = thisNode.GetAttribute(attributeName);
            return true;
        }

        public static bool SetAttributeValue(this XmlElement thisNode, string attributeName, int value)
        {
            if (thisNode == null)
            {
                return false;
            }
            // Written with the invariant culture, independent of the current number settings.
            thisNode.SetAttribute(attributeName, value.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public static bool SetAttributeValue(this XmlElement thisNode, string attributeName, Version version)
        {
            if (thisNode == null)
            {
                return false;
            }
            // A null version throws NullReferenceException from ToString.
            thisNode.SetAttribute(attributeName, version.ToString());
            return true;
        }

        /// <summary>
        /// Unlike the XmlElement string overload, this returns false and an empty string when the
        /// attribute is absent, and it also accepts nodes with no attribute collection, such as
        /// text nodes.
        /// </summary>
        public static bool TryGetAttributeValue(this XmlNode thisNode, string arrtibuteName, out string stringValue)
        {
            stringValue = string.Empty;
            if (thisNode != null && thisNode.Attributes != null && thisNode.Attributes[arrtibuteName] != null)
            {
                stringValue = thisNode.Attributes[arrtibuteName].Value;
                return true;
            }
            return false;
        }

        private static bool TryReadSingleChildNodeText(this XmlNode parent, string childNodeName, out int intValue)
        {
            intValue = 0;
            string innerText;
            return TryReadSingleChildNodeText(parent, childNodeName, out innerText)
                   && Int32.TryParse(innerText, out intValue);
        }

        private static bool TryReadSingleChildNodeText(this XmlNode parent, string childNodeName,
            out string innerText)
        {
            innerText = String.Empty;

            if (parent == null)
            {
                return false;
            }
            // childNodeName is an XPath expression evaluated relative to parent, and only the
            // first matching node is read; its InnerText includes the text of all its descendants.
            XmlNode child = parent.SelectSingleNode(childNodeName);
            if (child == null)
            {
                return false;
            }

            innerText = child.InnerText;
            return true;
        }
    }
}
