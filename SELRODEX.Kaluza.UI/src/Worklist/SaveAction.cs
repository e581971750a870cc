/*
 * Writes the selected worklist entries to a path through a repository save session. Before
 * writing, it can clear each entry's modified flag, copies in LIS export data and refreshes
 * date/time items. The storage unit then decides what is written: analysis entries may take the
 * path as their file name, a protocol takes its name from the path, and a compensation entry is
 * saved as a stripped copy inside a temporary analysis. After a successful save, the path goes to
 * the MRU list and the audit trail. On any failure, the cleared modified flags are restored and
 * the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.LIS;
using SELRODEX.Kaluza.UI.Sheet;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public class SaveAction : BaseAction
    {
        /// <summary>
        /// All fields are fixed at construction except Mode, which Execute overwrites for
        /// compensation saves.
        /// </summary>
        [NonSerialized]
        private readonly string Path;

        [NonSerialized]
        private readonly WorklistUnit WorklistUnit;

        [NonSerialized]
        private StorageMode Mode;

        [NonSerialized]
        private readonly MruManager MruManager;

        [NonSerialized]
        private readonly bool ClearModified;

        public SaveAction(WorklistModelSelection selection, WorklistUnit worklistUnit, string path, StorageMode mode,
            MruManager mruManager, bool clearModified) : base(selection)
        {
            // A null selection, or one with no entries, is rejected with ArgumentNullException;
            // the entries are copied to an array only when they are not already one.
            if (selection == null || (selection.Entries as WorklistEntry[] ?? selection.Entries.ToArray()).Length == 0)
            {
                throw new ArgumentNullException(nameof(selection));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (mruManager == null)
            {
                throw new ArgumentNullException(nameof(mruManager));
            }

            // A compensation save needs exactly one entry, because Execute saves only the first;
            // any other count throws InvalidOperationException.
            if (worklistUnit == WorklistUnit.Compensation)
            {
                if ((selection.Entries as WorklistEntry[] ?? selection.Entries.ToArray()).Length != 1)
                {
                    throw new InvalidOperationException();
                }
            }

            this.Path = path;
            this.WorklistUnit = worklistUnit;
            this.Mode = mode;
            this.MruManager = mruManager;
            this.ClearModified = clearModified;
        }

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public override bool CanUndo
        {
            get { return false; }
        }

        public override bool ModifiesWorklistEntry
        {
            get { return false; }
        }

        protected override void Execute(IModel model)
        {
            var analysisModel = model as AnalysisModel;
            IEnumerable<WorklistEntry> entries = Selection.Entries;
            Analysis exportAnalysis = null;
            // Holds only the entries that were modified before this save, so a failure restores
            // exactly those and leaves entries that were already clean as they were.
            var clearedEntries = new List<WorklistEntry>();

            try
            {
                foreach (WorklistEntry worklistEntry in entries)
                {
                    // Each entry's modified flag is cleared, and its LIS export data is copied in,
                    // before anything is written. A save that fails later restores the modified
                    // flags but leaves the LIS data in place.
                    if (this.ClearModified)
                    {
                        if (worklistEntry.IsModified)
                        {
                            clearedEntries.Add(worklistEntry);
                        }

                        worklistEntry.IsModified = false;
                    }

                    SynchLISItemToModel(worklistEntry);

                    // Date/time items, on the pages and the master page, show the time of the save;
                    // the model's change after this action redraws them.
                    foreach (var sheet in worklistEntry.Protocol.Sheets)
                    {
                        sheet.UpdateDateTimeItems(null);
                    }
                }

                switch (WorklistUnit)
                {
                    case WorklistUnit.Analysis:
                        // Outside acquisition, every saved entry is pointed at the new path; in
                        // acquisition, the file names are left alone.
                        if (!ApplicationState.CurrentState.IsAcquisition)
                        {
                            foreach (WorklistEntry worklistEntry in entries)
                            {
                                worklistEntry.FileName = Path;
                            }
                        }

                        break;
                    case WorklistUnit.Protocol:
                        // Only the first entry is renamed, using the file name without its
                        // extension, trimmed: a path ending in "Panel A .ext" gives "Panel A". The
                        // entry's file name changes only in acquisition, the reverse of the
                        // analysis case.
                        WorklistEntry protocolEntry = entries.ElementAt(0);
                        protocolEntry.Protocol.Name = System.IO.Path.GetFileNameWithoutExtension(Path).Trim();
                        if (ApplicationState.CurrentState.IsAcquisition)
                        {
                            protocolEntry.FileName = Path.Trim();
                        }

                        break;
                    case WorklistUnit.Compensation:
                        WorklistEntry compensationEntry = entries.ElementAt(0);
                        compensationEntry.Protocol.Name = System.IO.Path.GetFileNameWithoutExtension(Path).Trim();

                        // The entry is copied into a new Analysis and each container child of the
                        // copy is cleared, so the file gets the protocol without the children
                        // while the original entry keeps them.
                        exportAnalysis = new Analysis(analysisModel);
                        compensationEntry.CopyTo(exportAnalysis.Worklist.AddNew());
                        for (int i = 0; i < exportAnalysis.Worklist[0].Children.Count; i++)
                        {
                            WorklistUtilities.ClearContainerChild(analysisModel, exportAnalysis.Worklist[0], i);
                        }

                        entries = new List<WorklistEntry>()
                        {
                            exportAnalysis.Worklist[0]
                        };

                        // Overwriting the field also changes the mode that ShouldAllowAdd sees
                        // after the save.
                        Mode = StorageMode.ProtocolComponentOnly;
                        break;
                }

                using (RepositorySession session = analysisModel.Repository.PrepareSave(entries, Path, Mode))
                {
                    // Messages from preparation stop the save before anything is written.
                    if (session.Messages.Any())
                    {
                        throw BuildKaluzaException(session.Messages);
                    }

                    session.ClearMessages();
                    // Sessions over 5,000,000 bytes run inside a progress dialog; smaller ones
                    // execute directly.
                    if (session.TotalBytes > 5000000)
                    {
                        ProgressDialog.DoWork(new RepositoryProgressDialogConstituent(session, () => session.Execute()));
                    }
                    else
                    {
                        session.Execute();
                    }

                    // Messages from execution also fail the save; the using block disposes the
                    // session as the exception leaves it.
                    if (session.Messages.Any())
                    {
                        throw BuildKaluzaException(session.Messages);
                    }
                }

                // Emptied once the file is written, so a failure in the MRU or audit steps below
                // does not mark the entries modified again.
                clearedEntries.Clear();

                if (MruManager.ShouldAllowAdd(Mode))
                {
                    MruManager.AddToMru(Path);
                }

                if (ProtocolLevelAuditTrail.IsAuditTrailSupported)
                {
                    ProtocolLevelAuditTrail.AddAuditTrailForSaveDocument(Path);
                }
            }
            catch
            {
                foreach (WorklistEntry clearedEntry in clearedEntries)
                {
                    clearedEntry.IsModified = true;
                }

                throw;
            }
            finally
            {
                // The temporary analysis from a compensation save is disposed on both success and
                // failure.
                if (exportAnalysis != null)
                {
                    exportAnalysis.Dispose();
                }
            }
        }

        /// <summary>
        /// Each ModelMessage is added to a KaluzaMessage list, and the list becomes one exception
        /// that carries all of them.
        /// </summary>
        private static KaluzaException BuildKaluzaException(IEnumerable<ModelMessage> modelMessages)
        {
            var kaluzaMessages = new List<KaluzaMessage>();
            foreach (ModelMessage message in modelMessages)
            {
                kaluzaMessages.Add(message);
            }

            return new KaluzaException(kaluzaMessages);
        }

        private void SynchLISItemToModel(WorklistEntry entry)
        {
            // Entries with no LIS preview data for their unique id are left unchanged.
            LISExportItem entryData = LISPreviewData.GetExportItem(entry.UniqueId);
            if (entryData == null)
            {
                return;
            }

            entryData.CopyTo(entry.Protocol.LISExportItem);
        }
    }
}
