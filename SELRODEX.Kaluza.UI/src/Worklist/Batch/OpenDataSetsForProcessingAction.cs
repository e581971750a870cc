/*
 * Opens data set files and either inserts them into the batch input list or replaces the list with
 * them, as one model action. The three static entry points differ in where the files go and
 * whether processing restarts afterwards. Files are read under a progress dialog before the list
 * is touched, so a cancel there leaves the list unchanged. When an insertion lands before or
 * within the entry being processed, processing state is rolled back so the following Next pass
 * follows the new order. Load errors and the batch size limit are reported through callbacks after
 * the insert.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    [Serializable]
    public sealed class OpenDataSetsForProcessingAction : BaseBatchAction
    {
        [NonSerialized]
        List<KaluzaMessage> FileOpenErrors = new List<KaluzaMessage>();
        [NonSerialized]
        bool ClearList;
        [NonSerialized]
        int InsertAt;
        [NonSerialized]
        string[] FileNames;
        [NonSerialized]
        Func<bool> ConfirmClearBatchList;
        [NonSerialized]
        Action<Exception> DisplayUnloadableFiles;
        [NonSerialized]
        Action DisplayLimitReached;
        [NonSerialized]
        private bool _CurrentEntryIndexMoved;

        public static void ExecuteInsertIntoBatchInputList(
            BatchPresenter presenter,
            string[] fileNames,
            int insertAt,
            Action<Exception> displayUnloadableFiles,
            Action displayLimitReached)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            // Computed before the action runs, because running it changes the list and the current
            // index. Processing restarts only when a template is configured and either no entry
            // has been processed yet (CurrentEntryIndex -1) or the insert reaches the processing
            // entry. Inserting behind it leaves processing alone.
            var isSetupRequired =
                presenter.IsAnalysisTemplateConfigured &&
                (presenter.CurrentEntryIndex == -1 || presenter.IsBeforeOrWithinProcessingEntry(insertAt));
            var action = new OpenDataSetsForProcessingAction(
                presenter,
                fileNames,
                false,
                insertAt,
                null,
                displayUnloadableFiles,
                displayLimitReached);
            presenter.Model.Execute(action);
            if (isSetupRequired && !action.IsCanceled)
                BatchProcessor.Process(presenter, BatchProcessType.Next, false); // will wait, then plot
        }

        public static void ExecuteAppendToBatchInputList(
            BatchPresenter presenter,
            string[] fileNames,
            Action<Exception> displayUnloadableFiles,
            Action displayLimitReached)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            // Appending is an insert at the current Count, after the last entry.
            ExecuteInsertIntoBatchInputList(
                presenter,
                fileNames,
                presenter.BatchInputList.Count,
                displayUnloadableFiles,
                displayLimitReached);
        }

        public static void ExecuteClearAndAppendToBatchInputList(
            BatchPresenter presenter,
            string[] fileNames,
            Func<bool> confirmClearBatchList,
            Action<Exception> displayUnloadableFiles,
            Action displayLimitReached)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            // Clearing always inserts at 0 and, unless canceled, always restarts processing.
            var action = new OpenDataSetsForProcessingAction(
                presenter,
                fileNames,
                true,
                0,
                confirmClearBatchList,
                displayUnloadableFiles,
                displayLimitReached);
            presenter.Model.Execute(action);
            if (!action.IsCanceled)
                BatchProcessor.Process(presenter, BatchProcessType.Next, false); // will wait, then plot
        }

        private OpenDataSetsForProcessingAction(
            BatchPresenter presenter,
            string[] fileNames,
            bool clearList,
            int insertAt,
            Func<bool> confirmClearBatchList,
            Action<Exception> displayUnloadableFiles,
            Action displayLimitReached) :
            base(presenter)
        {
            // An empty array is rejected with the same exception as null. The confirmation
            // callback is required only when clearing; both display callbacks are always required.
            if (fileNames == null || fileNames.Length == 0)
                throw new ArgumentNullException("fileNames");
            if (clearList && confirmClearBatchList == null)
                throw new ArgumentNullException("confirmClearBatchList");
            if (displayUnloadableFiles == null)
                throw new ArgumentNullException("displayUnloadableFiles");
            if (displayLimitReached == null)
                throw new ArgumentNullException("displayLimitReached");

            FileNames = fileNames;
            ClearList = clearList;
            InsertAt = insertAt;
            ConfirmClearBatchList = confirmClearBatchList;
            DisplayUnloadableFiles = displayUnloadableFiles;
            DisplayLimitReached = displayLimitReached;

            // Not set when clearing, because in that case Execute empties the list and resets the
            // processing state instead.
            if (!this.ClearList && presenter.IsBeforeOrWithinProcessingEntry(this.InsertAt))
            {
                this._CurrentEntryIndexMoved = true;
            }
        }

        public override string Description
        {
            get { return BatchResources.Batch_ActionDescription_AppendToBatchInputList; }
        }

        public bool CurrentEntryIndexMoved
        {
            get { return this._CurrentEntryIndexMoved; }
        }

        public new BatchSelection Selection
        {
            get { return (BatchSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            var presenter = this.Selection.Presenter;

            // Confirmation is asked only when there are outputs to lose. Declining cancels before
            // any file is opened.
            if (ClearList && presenter.HasMoreOutputs && !ConfirmClearBatchList())
            {
                IsCanceled = true;
                return;
            }

            var isOpenCanceled = false;
            var isMaxBatchCountHit = false;
            var fileContentsList = new List<FileContents>();
            // The progress work reports through this callback whether the user canceled and
            // whether the maximum batch count was hit. The callback sets the captured locals that
            // are read below.
            Action<bool, bool> action = (canceled, maximumHit) =>
                {
                    isOpenCanceled = canceled;
                    isMaxBatchCountHit = maximumHit;
                };
            // The last argument is the current entry count, or 0 when the list is about to be
            // cleared.
            ProgressDialog.DoWork(
                new OpenBatchDataSetsConstituent(
                    presenter.Model,
                    FileNames,
                    ref fileContentsList,
                    ref FileOpenErrors,
                    action,
                    ClearList ? 0 : presenter.BatchInputList.Count));

            if (isOpenCanceled)
            {
                this.IsCanceled = true;
                return;
            }

            // Reached only after a successful open, so a canceled open leaves cascaded values and
            // the list untouched.
            presenter.PersistCascadedValues();

            if (ClearList)
            {
                presenter.BatchInputList.Clear();
                presenter.ResetBatchProcessingState();
            }

            if (this.CurrentEntryIndexMoved)
            {
                for (int i = presenter.StartCurrentEntryIndex;
                    i < presenter.BatchInputList.Count &&
                    presenter.BatchInputList[i].ProcessedState == ProcessedState.Processing;
                    ++i)
                {
                    presenter.BatchInputList[i].ProcessedState = ProcessedState.NotProcessed;
                }

                presenter.SetCurrentEntryIndexToPrevious();
            }

            // Insert returns how many entries it added, and InsertAt advances by that amount so
            // the files keep their order. For example, if a file inserted at 2 yields 3 entries,
            // the next file goes in at 5.
            foreach (var fileContents in fileContentsList)
                this.InsertAt += presenter.BatchInputList.Insert(this.InsertAt, fileContents);
            presenter.UpdateGroupHighlight();

            // Errors are shown after the list update, so the files that did load stay inserted.
            if (0 < FileOpenErrors.Count)
            {
                DisplayUnloadableFiles(new KaluzaException(FileOpenErrors));
            }

            if (isMaxBatchCountHit)
            {
                DisplayLimitReached();
            }
        }
    }
}
