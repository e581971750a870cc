/*
 * Reads and edits an XML file that lists the ids of forbidden plugins as ID elements under
 * Forbidden/IDs. Every call reloads the file through LoadDocument. The two editing methods save
 * the file straight back and return 0 on success, or -1 when the target element is missing or
 * anything throws. LoadForbiddenIDs lets load errors propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
namespace SELRODEX.Kaluza.Plugin.Management
{
    public class PluginPackageBasicInfo
    {
        public string PluginId { get; set; }

        public long TotalSize { get; set; }
    }
    /// <summary>
    /// The class called when parsing forbidden configuration
    /// </summary>
    internal class PluginForbiddenConfiguration
    {
        /// <summary>
        /// Load forbidden plugins ids.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>All ids of forbidden plugins</returns>
        public static List<string> LoadForbiddenIDs(string filePath)
        {
            XDocument document = LoadDocument(filePath);

            // Collects the text of every ID element at any depth, not only those under
            // Forbidden/IDs; a file with none gives an empty list.
            var forbiddenIDs = from item in
                                   document.Descendants("ID")
                               select new string(item.Value.ToCharArray());

            List<string> result = forbiddenIDs.ToList<string>();
            return result;
        }

        /// <summary>
        /// Add a new forbidden plugin id.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="pluginId">New forbidden plugin id</param>
        /// <returns>0 - success, others - failed</returns>
        public static int AddNewForbiddenID(string filePath, string pluginId)
        {
            try
            {
                XDocument document = LoadDocument(filePath);
                var idsElement = from ids in
                                     document.Descendants("Forbidden").Elements("IDs")
                                 select ids;

                // SingleOrDefault throws when more than one IDs element exists, and the catch
                // turns that into -1; with none, nothing is added and -1 is returned. Existing ids
                // are not checked, so adding one twice writes a second entry.
                XElement element = idsElement.SingleOrDefault();
                if (element != null)
                {
                    XElement newElement = new XElement("ID", pluginId);
                    element.Add(newElement);
                    document.Save(filePath);
                    return 0;
                }
            }
            catch (System.Exception)
            {
            }

            return -1;
        }

        /// <summary>
        /// Clear forbidden plugin id
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="pluginId">Clear plugin id</param>
        /// <returns>0 - success, others - failed</returns>
        public static int RemoveForbiddenID(string filePath, string pluginId)
        {
            try
            {
                XDocument document = LoadDocument(filePath);

                // Matches exact, case-sensitive text anywhere in the document. If the id appears
                // twice, SingleOrDefault throws and the method returns -1 without removing either
                // entry.
                XElement element = document.Descendants("ID").Where(item => item.Value.Equals(pluginId)).SingleOrDefault();
                if (element != null)
                {
                    element.Remove();
                    document.Save(filePath);
                    return 0;
                }
            }
            catch (System.Exception)
            {
            }

            return -1;
        }

        private static XDocument LoadDocument(string filePath)
        {
            // DTDs are skipped, no external resources are resolved, and whitespace-only text nodes
            // are dropped while reading.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true };
            using (XmlReader reader = XmlReader.Create(filePath, settings))
            {
                // The reader is disposed before returning, which releases the file so the callers
                // can save to the same path.
                return XDocument.Load(reader);
            }
        }
    }
}
