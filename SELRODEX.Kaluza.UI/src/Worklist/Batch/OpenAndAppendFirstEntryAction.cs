/*
 * Loads a document through FileContents and inserts only its first worklist entry at position 0 of
 * the analysis model. The file is added to the MRU list after a successful insert and removed
 * again when loading reported errors. Those errors then go to the caller's display callback, and
 * the action is canceled. Without errors, the presenter's current entry index is reset and its
 * group highlight refreshed.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.LIS;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    [Serializable()]
    internal class OpenAndAppendFirstEntryAction : BaseAction
    {
        [NonSerialized]
        private readonly string FileName;

        [NonSerialized]
        private readonly Action<Exception> DisplayUnloadableFiles;

        public OpenAndAppendFirstEntryAction(BatchPresenter presenter, string fileName, Action<Exception> displayUnloadableFiles)
            : base(new BatchSelection(presenter))
        {
            // An empty file name is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (displayUnloadableFiles == null)
            {
                throw new ArgumentNullException(nameof(displayUnloadableFiles));
            }

            FileName = fileName;
            DisplayUnloadableFiles = displayUnloadableFiles;
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public BatchSelection Selection
        {
            get { return (BatchSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = WorklistUtilities.GetAnalysisModel(model);
            BatchPresenter presenter = this.Selection.Presenter;
            using (FileContents docContents = new FileContents(FileName, analysisModel.Repository, false))
            {
                docContents.MarkCompensationFilesAsErrors();
                docContents.ExecuteLoad();
                if (docContents.Worklist.Count > 0)
                {
                    WorklistEntry worklistEntry = docContents.Worklist[0];
                    // The file name is blanked before insertion, so the entry placed in the
                    // worklist does not record the opened path.
                    worklistEntry.FileName = string.Empty;
                    WorklistUtilities.DoInsert(analysisModel, WorklistUtilities.ApplyPostOpenFileDefaults(analysisModel, worklistEntry), 0, true);
                    presenter.MruManager.AddToMru(FileName);
                }

                // Every file name the load collected is logged in one bulk audit entry, whether or
                // not errors follow.
                if (ProtocolLevelAuditTrail.IsAuditTrailSupported && docContents.FileNames.Count > 0)
                {
                    ProtocolLevelAuditTrail.AddAuditTrailForOpenDocumentInBulk(docContents.FileNames);
                }

                // An entry inserted above stays in the worklist even when errors cancel the
                // action.
                if (docContents.ErrorMessages.Count() > 0)
                {
                    presenter.MruManager.RemoveFromMru(FileName);
                    DisplayUnloadableFiles((Exception)(new KaluzaException(docContents.ErrorMessages)));
                    this.IsCanceled = true;
                }
                else
                {
                    // This branch is reached only when the load gave no errors; the index is set
                    // to -1 before the group highlight is recomputed.
                    presenter.CurrentEntryIndex = -1;
                    presenter.UpdateGroupHighlight();
                }
            }
        }
    }
}
