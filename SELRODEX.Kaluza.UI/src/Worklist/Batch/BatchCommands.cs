/*
 * Holds the batch view's command logic. Three routed command bindings (clear input list, reset and
 * delete) are attached to and detached from an element as a group. Public CanExecute/Execute pairs
 * are called directly with a BatchPresenter or AnalysisModel. The bound handlers take the
 * BatchView from the sender, read its Presenter and hand the work to action classes such as
 * ClearBatchInputListAction, ResetBatchAction and DeleteFromBatchInputListAction. BatchView and
 * WorklistView static methods are passed along as confirmation and error callbacks. Enablement
 * depends on the processed state of the input list entries and on the list's maximum size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    public static class BatchCommands
    {
        /// <summary>
        /// Routed commands exposed for other code to bind; no binding or handler for
        /// ProcessMoreFiles or SetupBatch is defined in this class.
        /// </summary>
        public static readonly RoutedCommand ProcessMoreFiles = new RoutedCommand("ProcessMoreFiles", typeof(BatchCommands));
        public static readonly RoutedCommand SetupBatch = new RoutedCommand("SetupBatch", typeof(BatchCommands));

        /// <summary>
        /// One static set of binding instances, shared by every element passed to AddLocalBindings.
        /// The handlers cast the sender to BatchView, so the element these are added to is expected
        /// to be a BatchView.
        /// </summary>
        private static List<CommandBinding> _LocalCommandBindings = new List<CommandBinding>
                                                                        {
                                                                            new CommandBinding(
                                                                                CommonCommands.ClearBatchInputList,
                                                                                ExecuteClearBatchInputList,
                                                                                CanExecuteClearBatchInputList),

                                                                            new CommandBinding(
                                                                                CommonCommands.Reset,
                                                                                ExecuteReset,
                                                                                CanExecuteReset),

                                                                            new CommandBinding(
                                                                                ApplicationCommands.Delete,
                                                                                ExecuteDelete,
                                                                                CanExecuteDelete)
                                                                        };

        public static void AddLocalBindings(UIElement uiElement)
        {
            uiElement.CommandBindings.AddRange(_LocalCommandBindings);
        }

        /// <summary>
        /// Removes the same shared binding instances by reference, which undoes AddLocalBindings
        /// for that element.
        /// </summary>
        public static void RemoveLocalBindings(UIElement uiElement)
        {
            foreach (CommandBinding c in _LocalCommandBindings)
            {
                uiElement.CommandBindings.Remove(c);
            }
        }

        /// <summary>
        /// Returns null when the sender is not a BatchView.
        /// </summary>
        private static BatchView GetView(object sender)
        {
            return sender as BatchView;
        }

        /// <summary>
        /// Clearing is always enabled, and setting Handled stops the CanExecute query from routing
        /// further.
        /// </summary>
        private static void CanExecuteClearBatchInputList(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private static void ExecuteClearBatchInputList(object sender, RoutedEventArgs e)
        {
            BatchView view = GetView(sender);

            // Runs before the clear action, so any changes it commits from the view's text boxes
            // are in place before the list is cleared.
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);

            // BatchView.ConfirmBatchInputListClear is handed to the action as its confirmation
            // callback.
            ClearBatchInputListAction.Execute(view.Presenter, BatchView.ConfirmBatchInputListClear);
        }

        /// <summary>
        /// Decides from the first input list entry alone. An empty list or an unprocessed first
        /// entry allows opening a template, and a processed one forbids it. A first entry that is
        /// still processing allows it only while it has no errors. Any other ProcessedState value
        /// throws InvalidOperationException.
        /// </summary>
        public static bool CanExecuteOpenAnalysisTemplate(BatchPresenter presenter)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            if (presenter.BatchInputList.Count == 0)
                return true;

            switch (presenter.BatchInputList[0].ProcessedState)
            {
                case ProcessedState.NotProcessed:
                    return true;
                case ProcessedState.Processed:
                    return false;
                case ProcessedState.Processing:
                    return !presenter.BatchInputList[0].HasErrors;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// A non-empty mruFileName is opened directly. Otherwise the user picks files and only the
        /// first selected name is used, while a cancelled or empty selection returns without doing
        /// anything. Open errors are reported through WorklistView.DisplayFileOpenErrors.
        /// </summary>
        public static void ExecuteOpenAnalysisTemplate(BatchPresenter presenter, string mruFileName)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            string selectedFileName = mruFileName;

            if (String.IsNullOrEmpty(selectedFileName))
            {
                string[] result = FileInteraction.SelectFilesToOpenAsAnalysisTemplate();

                if (result == null || result.Length == 0)
                    return;

                selectedFileName = result[0];
            }

            OpenAnalysisTemplateAction.Execute(presenter, selectedFileName, WorklistView.DisplayFileOpenErrors);
        }

        /// <summary>
        /// A list already at Constants.MaximumBatchInputListCount blocks adding. With an analysis
        /// template configured, an empty list allows adding and a non-empty one only while the
        /// presenter reports HasMoreOutputs. Without a template, adding is allowed whenever the
        /// list is not full.
        /// </summary>
        public static bool CanExecuteOpenFilesToBatchProcess(BatchPresenter presenter)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            if (presenter.BatchInputList.Count == Constants.MaximumBatchInputListCount)
                return false;

            if (presenter.IsAnalysisTemplateConfigured)
            {
                if (presenter.BatchInputList.Count == 0)
                    return true;

                return presenter.HasMoreOutputs;
            }

            return true;
        }

        /// <summary>
        /// clearList chooses between clearing and then appending, which also receives the clear
        /// confirmation callback, and appending to the existing entries. Both report open errors
        /// and the batch input limit through the view callbacks. A cancelled file selection leaves
        /// the list untouched.
        /// </summary>
        public static void ExecuteOpenFilesToBatchProcess(BatchPresenter presenter, bool clearList)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            string[] result = FileInteraction.SelectFilesToOpenForBatchProcessing();

            if (result == null || result.Length == 0)
                return;

            if (clearList)
                OpenDataSetsForProcessingAction.ExecuteClearAndAppendToBatchInputList(
                    presenter, result, BatchView.ConfirmBatchInputListClear, WorklistView.DisplayFileOpenErrors, BatchView.DisplayBatchInputLimitReached);
            else
                OpenDataSetsForProcessingAction.ExecuteAppendToBatchInputList(
                    presenter, result, WorklistView.DisplayFileOpenErrors, BatchView.DisplayBatchInputLimitReached);
        }

        /// <summary>
        /// Processing is offered exactly when the presenter reports HasMoreOutputs, the same flag
        /// that gates adding files once a template is configured.
        /// </summary>
        public static bool CanExecuteProcessBatchInputs(BatchPresenter presenter)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            return presenter.HasMoreOutputs;
        }

        public static void ExecuteProcessBatchInputs(BatchPresenter presenter, BatchProcessType processType)
        {
            if (presenter == null)
                throw new ArgumentNullException("presenter");

            BatchProcessor.Process(presenter, processType, true);
        }

        /// <summary>
        /// Reset is always enabled and the query is marked handled.
        /// </summary>
        private static void CanExecuteReset(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private static void ExecuteReset(object sender, RoutedEventArgs e)
        {
            BatchView view = GetView(sender);

            // As with clearing, the commit runs before the reset action so committed view edits
            // precede the reset.
            CommonCommands.CommitTextBoxChanges(sender as DependencyObject);

            ResetBatchAction.Execute(view.Presenter);
        }

        /// <summary>
        /// Saving a protocol requires exactly one selected worklist entry. Compensation follows the
        /// worklist's own rule, and any other parameter throws NotImplementedException.
        /// </summary>
        public static bool CanExecuteSaveAs(AnalysisModel model, ApplicationMenuParameter amp)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            switch (amp)
            {
                case ApplicationMenuParameter.Protocol:
                    return model.Worklist.SelectedEntryCount == 1;
                case ApplicationMenuParameter.Compensation:
                    return WorklistCommands.CanExecuteSaveAs(model, ApplicationMenuParameter.Compensation);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// For Protocol, the first worklist entry picks the writer: a protocol entry is saved as a
        /// protocol, a composite or compensation entry as a composite, and any other kind throws
        /// NotImplementedException. Compensation is passed to WorklistCommands with the presenter's
        /// FileInteraction and model.
        /// </summary>
        public static void ExecuteSaveAs(BatchPresenter presenter, ApplicationMenuParameter amp)
        {
            switch (amp)
            {
                case ApplicationMenuParameter.Protocol:
                    var entry = presenter.Model.Worklist[0];

                    if (entry.IsProtocol())
                    {
                        presenter.FileInteraction.SaveAsProtocol(presenter.Model, true);
                    }
                    else if (entry.IsComposite() || entry.IsCompensation())
                    {
                        presenter.FileInteraction.SaveAsComposite(presenter.Model, true);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }

                    break;
                case ApplicationMenuParameter.Compensation:
                    WorklistCommands.ExecuteSaveAs(presenter.FileInteraction, presenter.Model, ApplicationMenuParameter.Compensation);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Delete is enabled only when at least one row is selected and none of the selected
        /// entries is Processed. The loop returns at the first Processed entry it finds.
        /// </summary>
        private static void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            BatchView view = GetView(sender);

            e.Handled = true;
            e.CanExecute = view.BatchInputListView.SelectedItems.Count > 0;

            foreach (BatchEntryWrapper bew in view.BatchInputListView.SelectedItems)
            {
                if (bew.ProcessedState == ProcessedState.Processed)
                {
                    e.CanExecute = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Translates the selected rows into positions in the presenter's BatchInputList by
        /// matching each wrapper's Entry.UniqueId. The positions are collected in selection order
        /// and passed to DeleteFromBatchInputListAction.
        /// </summary>
        private static void ExecuteDelete(object sender, RoutedEventArgs e)
        {
            BatchView view = GetView(sender);

            List<int> indexes = new List<int>();

            foreach (BatchEntryWrapper selectedItem in view.BatchInputListView.SelectedItems)
            {
                // Copied into a local so the lambda below captures this iteration's item.
                var entry = selectedItem;
                var index = view.Presenter.BatchInputList.FirstIndex(bew => entry.Entry.UniqueId == bew.Entry.UniqueId);
                indexes.Add(index);
            }

            DeleteFromBatchInputListAction.Execute(view.Presenter, indexes);

            e.Handled = true;
        }
    }
}
