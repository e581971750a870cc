/*
 * Builds and checks a small XML manifest that lists named entries with their lengths and
 * checksums. Callers fill an instance through Add and then Write it to a path. The static Check
 * reads a stream, expecting the same element sequence that Write produces, and reports any problem
 * as a ModelMessage keyed by the zip name. The two methods must stay in step: an element that
 * Write adds, renames or reorders has to be read at the same place in Check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SELRODEX.Kaluza.Model
{
    class AppHeader
    {
        class EntryInfo
        {
            public string Name { get; set; }
            public long Length { get; set; }
            public string Checksum { get; set; }
        }

        /// <summary>
        /// Kept in insertion order, and Write emits entries in that order; Add does not reject
        /// duplicate names.
        /// </summary>
        private List<EntryInfo> _Entries;

        public void Add(string name, long length, string checksum)
        {
            EntryInfo info = new EntryInfo();
            info.Name = name;
            info.Length = length;
            info.Checksum = checksum;
            _Entries.Add(info);
        }

        public AppHeader()
        {
            _Entries = new List<EntryInfo>();
        }

        /// <summary>
        /// Returns null when the header is well formed and at version 1, otherwise a message. Entry
        /// values are read and discarded, so lengths and checksums are not verified here. The
        /// stream stays open because CloseInput keeps its default.
        /// </summary>
        public static ModelMessage Check(Stream stream, string zip)
        {
            try
            {
                // An empty stream gets its own message rather than ending in an XML parse failure.
                if (stream.Length == 0)
                    return ModelMessages.AppHeaderEmpty(zip);

                bool empty;
                XmlReaderSettings rs = new XmlReaderSettings();
                // Character checking is off in both the reader and the writer, so text with
                // characters outside the XML range round-trips instead of throwing.
                rs.CheckCharacters = false;
                using (XmlReader xr = XmlReader.Create(stream, rs))
                {
                    xr.ReadStartElement("Kaluza");              // Node <Kaluza>

                    xr.ReadStartElement("Version");                 // Node <Version>
                    string version = xr.ReadString();               // Text:  1
                    xr.ReadEndElement();                            // Node </Version>

                    if (xr.IsStartElement("Entries"))
                    {
                        // Captured before ReadStartElement consumes the node. A self-closing
                        // <Entries /> has no end tag, so calling ReadEndElement on it would throw.
                        // Write produces that form when no entries were added.
                        empty = xr.IsEmptyElement;
                        xr.ReadStartElement();                          // Node <Entries>
                        if (!empty)
                        {
                            while (xr.IsStartElement("Entry"))
                            {
                                xr.ReadStartElement();                  // Node <Entry>

                                xr.ReadStartElement("Name");                // Node <Name>
                                xr.ReadString();                            // Text:   CytometerResult.xml
                                xr.ReadEndElement();                        // Node </Name>

                                xr.ReadStartElement("Length");              // Node <Length>
                                xr.ReadString();                            // Text:   727
                                xr.ReadEndElement();                        // Node </Length>

                                xr.ReadStartElement("Checksum");            // Node <Checksum>
                                xr.ReadString();                            // Text:   3212546565DD9898
                                xr.ReadEndElement();                        // Node </Checksum>

                                xr.ReadEndElement();                    // Node </Entry>
                            }
                            xr.ReadEndElement();                        // Node </Entries>
                        }
                    }

                    xr.ReadEndElement();                            // Node </Kaluza>

                    // Checked only after the whole document has parsed. A malformed header
                    // therefore reports Invalid even when its version is also wrong, while a
                    // well-formed header with version 2 yields UnknownVersion.
                    if (version != "1")
                        return ModelMessages.AppHeaderUnknownVersion(zip);
                }
            }
            catch (Exception e)
            {
                // XML errors and missing or misnamed elements all become the invalid-header
                // message, with the exception attached.
                ModelMessage message = ModelMessages.AppHeaderInvalid(zip);
                message.InnerException = e;
                return message;
            }

            return null;
        }

        public void Write(string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.CheckCharacters = false;
            // Entitize writes newlines in text as character references, so reading the file back
            // does not normalize them away.
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter xw = XmlWriter.Create(path, settings))
            {
                xw.WriteStartElement("Kaluza");                 // Node <Kaluza>

                xw.WriteStartElement("Version");                    // Node <Version>
                xw.WriteString("1");                                // Text:  1
                xw.WriteEndElement();                               // Node </Version>

                xw.WriteStartElement("Entries");                    // Node <Entries>
                foreach (EntryInfo info in _Entries)
                {
                    xw.WriteStartElement("Entry");                      // Node <Entry>

                    xw.WriteStartElement("Name");                           // Node <Name>
                    xw.WriteString(info.Name);                              // Text:   CytometerResult.xml
                    xw.WriteEndElement();                                   // Node </Name>

                    xw.WriteStartElement("Length");                         // Node <Length>
                    // WriteValue formats the long without depending on culture, for example 727.
                    xw.WriteValue(info.Length);                             // Text:   727
                    xw.WriteEndElement();                                   // Node </Length>

                    xw.WriteStartElement("Checksum");                       // Node <Checksum>
                    xw.WriteString(info.Checksum);                          // Text:   3212546565DD9898
                    xw.WriteEndElement();                                   // Node </Checksum>

                    xw.WriteEndElement();                               // Node </Entry>
                }
                xw.WriteEndElement();                           // Node </Entries>

                xw.WriteEndElement();                           // Node </Kaluza>
            }
        }
    }
}
