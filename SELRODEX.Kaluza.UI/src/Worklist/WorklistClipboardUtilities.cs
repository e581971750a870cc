/*
 * Static helpers that copy worklist entries to and from the clipboard as
 * WorklistDataObjectContents. SetEntries serializes entries and places the result on the
 * clipboard. ContainsEntries checks for a payload in a loadable format without reading entries,
 * while RetrieveEntries and the two Contains queries deserialize the payload into a temporary
 * Analysis. Each helper disposes whatever it deserializes, except RetrieveEntries, whose caller
 * owns the returned Analysis.
 */
using System.Collections.Generic;

using Microsoft.Win32;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public static class WorklistClipboardUtilities
    {
        public static void SetEntries(AnalysisModel model, IEnumerable<WorklistEntry> entries)
        {
            // The clipboard is written from Build's callback, which runs before the temporary
            // analysis used for serializing is disposed.
            WorklistDataObjectContents.Build(
                model,
                entries,
                delegate(WorklistDataObjectContents contents)
                {
                    ClipboardUtilities.SetData(contents);
                });
        }

        public static bool ContainsEntries()
        {
            if (!ClipboardUtilities.IsDataPresent(typeof(WorklistDataObjectContents)))
            {
                return false;
            }

            WorklistDataObjectContents contents = ClipboardUtilities.GetData<WorklistDataObjectContents>();
            if (contents == null)
            {
                return false;
            }

            // A payload written by a newer serializer version is reported as absent.
            return contents.IsLoadableVersion;
        }
        
        /// <summary>
        /// Returns null when there is no payload or its version cannot be loaded; the contents are
        /// disposed either way.
        /// </summary>
        public static Analysis RetrieveEntries(AnalysisModel model)
        {
            WorklistDataObjectContents contents = ClipboardUtilities.GetData<WorklistDataObjectContents>();
            if (contents == null)
            {
                return null;
            }

            try
            {
                return WorklistDataObjectContents.GetAnalysis(model, contents);
            }
            finally
            {
                contents.Dispose();
            }
        }

        /// <summary>
        /// True only for a single entry that has compensation and is either a protocol or a
        /// compensation entry.
        /// </summary>
        public static bool ContainsCompensationInformation(AnalysisModel model)
        {
            Analysis analysis = RetrieveEntries(model);
            if (analysis == null)
            {
                return false;
            }
            try
            {
                return analysis.Worklist.Count == 1 &&
                    (
                        (analysis.Worklist[0].IsProtocol() && analysis.Worklist[0].HasCompensation) ||
                        (analysis.Worklist[0].IsCompensation() && analysis.Worklist[0].HasCompensation)
                    );
            }
            finally
            {
                analysis.Dispose();
            }
        }

        /// <summary>
        /// Like the query above, this deserializes the whole clipboard payload just to inspect the
        /// first entry.
        /// </summary>
        public static bool Contains1ProtocolEntry(AnalysisModel model)
        {
            Analysis analysis = RetrieveEntries(model);
            if (analysis == null)
            {
                return false;
            }
            try
            {
                return analysis.Worklist.Count == 1 && analysis.Worklist[0].IsProtocol();
            }
            finally
            {
                analysis.Dispose();
            }
        }
    }
}
