/*
 * Undo-free actions for the QC report worklist, each run through the model's Execute. One action
 * writes a comment and a show-in-LJ-plot flag onto the first selected QC data set. Clearing asks
 * for confirmation, then empties the QC children of the first worklist entry and the presenter's
 * input list. A drop first checks for a dongle or an application license, then builds a Move of
 * rows already in the list. If no Move can be built, it only reports any file load errors carried
 * by the drag data; otherwise it wraps the Move in a compound QCDropAction. The nested Replace and
 * Insert types check a DropState and the drag data in BuildAction, returning null on any
 * rejection, and change the worklist in Execute.
 */
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using System;
using System.Linq;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AnalysisLicense;
using SELRODEX.Kaluza.UI.Properties;
namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    [Serializable]
    public class ModifyDataSetQCSettingsAction : BaseAction
    {
        /// <summary>
        /// Both fields are always overwritten by the constructor; the initial values never reach
        /// Execute.
        /// </summary>
        private bool _IsShowInLJPlot = true;
        private string _Comment = string.Empty;

        public ModifyDataSetQCSettingsAction(bool ShowInLJPlot, string comment)
        {
            this._IsShowInLJPlot = ShowInLJPlot;
            this._Comment = comment;
        }

        /// <summary>
        /// Returning false here marks the settings change as one that cannot be undone.
        /// </summary>
        public override bool CanUndo
        {
            get
            {
                return false;
            }
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.ModifyDataSetQCSettingsAction_Description;

            }
        }

        protected override void Execute(IModel model)
        {
            // Works only on the first child that is selected under Worklist[0], and the comment is
            // set before the plot flag.
            AnalysisModel analysisModel = model as AnalysisModel;
            var selectedQcDataSets = analysisModel.Worklist[0].Children.SelectedEntries.FirstOrDefault();
            selectedQcDataSets.DataSet.QCDataSetSettings.Comment = _Comment;
            selectedQcDataSets.DataSet.QCDataSetSettings.ShowInLJPlot = _IsShowInLJPlot;
        }
    }

    [Serializable]
    public abstract class BaseQCAction : BaseAction
    {
        /// <summary>
        /// Each QC action wraps its presenter in a fresh QCReportSelection, which typed Selection
        /// properties later cast back.
        /// </summary>
        protected BaseQCAction(QCReportPresenter presenter)
            : base(new QCReportSelection(presenter))
        {
        }

        public override bool CanUndo
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reporting false for both undo and worklist-entry modification applies to every QC action
        /// derived from this base.
        /// </summary>
        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }
    }

    [Serializable]
    class ClearListAction : BaseQCAction
    {
        /// <summary>
        /// The confirmation callback is not serialized, and the constructor rejects null.
        /// </summary>
        [NonSerialized]
        Func<bool> ConfirmClearBatchList;

        public ClearListAction(QCReportPresenter presenter, Func<bool> confirmClearBatchList)
            : base(presenter)
        {
            if (confirmClearBatchList == null)
            {
                throw new ArgumentNullException("confirmClearBatchList");
            }

            this.ConfirmClearBatchList = confirmClearBatchList;
        }

        public override string Description
        {
            get
            {
                return Properties.QCReportResources.Batch_ActionDescription_ClearBatchInputList;
            }
        }

        public new QCReportSelection Selection
        {
            get
            {
                return (QCReportSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            // With an empty input list nothing is cleared and no prompt is shown; the action is
            // not marked canceled either.
            if (this.Selection.Presenter.QCInputList.Count == 0)
            {
                return;
            }

            // If the user declines, IsCanceled is set and nothing changes.
            if (!this.ConfirmClearBatchList())
            {
                this.IsCanceled = true;

                return;
            }

            var analysisModel = this.Selection.Presenter.Model;
            if (analysisModel.Worklist.Count > 0)
            {
                // The QC children of the first worklist entry are cleared and the entry is
                // deselected, before the presenter's input list and its selection are emptied.
                var worklistEntry = analysisModel.Worklist[0];
                worklistEntry.Children.ClearQC();
                worklistEntry.IsSelected = false;
            }

            this.Selection.Presenter.QCInputList.Clear();
            this.Selection.Presenter.QCInputList.SelectedList.Clear();
            analysisModel.Worklist[0].IsModified = false;// This means We are back to original state ,dont need to save it or warn about unsaved data thus explicitly reset this flag
        }
    }

    /// <summary>
    /// Refactoring of the QCReportView.xaml.cs action for Clear Input pathway
    /// </summary>
    [Serializable]
    public abstract class BaseQCCompoundAction : CompoundAction
    {
        /// <summary>
        /// Gives compound QC actions the same flags as BaseQCAction: not undoable, and not a
        /// worklist-entry modification.
        /// </summary>
        protected BaseQCCompoundAction(string description)
            : base(description)
        {
        }

        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }

        public override bool CanUndo
        {
            get
            {
                return false;
            }
        }
    }

    [Serializable]
    public class ClearQCInputListAction : BaseQCCompoundAction
    {
        public static void Execute(QCReportPresenter presenter, Func<bool> confirmClearBatchList)
        {
            // Runs the compound through presenter.Model.Execute; its only child is
            // ClearListAction, so declining the prompt cancels that child.
            presenter.Model.Execute(new ClearQCInputListAction(presenter, confirmClearBatchList));
        }

        public ClearQCInputListAction(QCReportPresenter presenter, Func<bool> confirmClearBatchList)
            : base(Properties.QCReportResources.Batch_ActionDescription_ClearBatchInputList)
        {
            this.Add(new ClearListAction(presenter, confirmClearBatchList));
        }
    }

    [Serializable]
    public sealed class QCDropAction : CompoundAction
    {
        /// <summary>
        /// Entry point for a drop onto the QC view. It throws on null arguments and returns
        /// silently when the license check fails. It then passes the view's dialog callbacks to the
        /// overload that does the work.
        /// </summary>
        public static void Execute(QCReportPresenter presenter, DropState dropState)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            if (dropState == null)
            {
                throw new ArgumentNullException("dropState");
            }

            // In acquisition state a dongle must answer the query; otherwise the application
            // license status must have a value, whatever that value is.
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                if (!Dongle.Query()) return;
            }
            else
            {
                var status = LicensesProvider.AppLicense.QueryStatus(true);
                if (!status.HasValue) return;
            }

            // Container drops use the composite-insertion overflow prompt, and others use the
            // open-file overflow prompt; the error and limit callbacks are the same for both.
            if (dropState.IsContainerState)
            {
                Execute(presenter, dropState, QCReportView.ContinueInsertIntoCompositeOnOverflow, QCReportView.DisplayFileOpenErrors, QCReportView.DisplayQCReportLimitReached);
            }
            else
            {
                Execute(presenter, dropState, QCReportView.ContinueOpenOnOverflow, QCReportView.DisplayFileOpenErrors, QCReportView.DisplayQCReportLimitReached);
            }
        }

        /// <summary>
        /// Shows the long-operation cursor, then collects the actions to run. If none can be built,
        /// it looks at the drag data for file load errors, shows them as one KaluzaException and
        /// returns without executing anything.
        /// </summary>
        public static void Execute(QCReportPresenter presenter, DropState dropState, Func<ContainerType, bool> continueOnOverflow, Action<Exception> displayUnloadableFiles, Action displayLimitReached)
        {
            MouseUtilities.BeginLongOperation();

            List<IAction> actions = new List<IAction>();

            IAction moveAction = Move.BuildAction(presenter, dropState);
            if (moveAction != null)
            {
                actions.Add(moveAction);
            }

            if (actions.Count == 0)
            {
                WorklistDragData dragData = WorklistDragData.GetDraggedData(presenter.View);

                if (dragData != null)
                {
                    if (dragData.FileContents != null)
                    {
                        if (dragData.FileContents.ErrorMessages.Count > 0)
                        {
                            displayUnloadableFiles(new KaluzaException(dragData.FileContents.ErrorMessages));
                        }
                    }
                }

                return;
            }

            // The compound's description is built from the collected actions.
            presenter.Model.Execute(new QCDropAction(actions));
        }

        private QCDropAction(IList<IAction> actions)
            : base(WorklistUtilities.BuildDescription(actions), actions)
        {
        }


        [Serializable]
        class Replace : BaseAction
        {
            /// <summary>
            /// These fields are not marked NonSerialized, so they are part of the serialized state.
            /// A ContainerIndex of -1 means the target is a top-level worklist entry, not a child
            /// inside a container.
            /// </summary>
            private WorklistUnit ReplaceType;
            private IList<int> TargetIndexes;
            private int ContainerIndex;
            private ContainerType ContainerType;

            /// <summary>
            /// Returns null unless the dragged worklist has entries and ReplaceType is not None.
            /// For a container, the index must be in range and the entry must be a composite or a
            /// compensation. A composite accepts Analysis with at least one target index, or
            /// Compensation with any number. A compensation container accepts Analysis. A top-level
            /// drop needs at least one target index and a DataSet, Protocol or Compensation type.
            /// </summary>
            public static Replace BuildAction(QCReportPresenter presenter, DropState dropState)
            {
                if (presenter == null)
                {
                    throw new ArgumentNullException("presenter");
                }

                if (dropState == null)
                {
                    throw new ArgumentNullException("dropState");
                }

                WorklistDragData dragData = WorklistDragData.GetDraggedData(presenter.View);
                if (dragData == null)
                {
                    return null;
                }

                if (dragData.Worklist == null)
                {
                    return null;
                }

                if (dragData.Worklist.Count == 0)
                {
                    return null;
                }

                if (dropState.ReplaceType == WorklistUnit.None)
                {
                    return null;
                }

                if (dropState.IsContainerState)
                {
                    if (presenter.Model.Worklist.Count <= dropState.ContainerIndex)
                    {
                        return null;
                    }

                    WorklistEntry targetWorklistEntry = presenter.Model.Worklist[dropState.ContainerIndex];

                    if (!targetWorklistEntry.IsComposite() && !targetWorklistEntry.IsCompensation())
                    {
                        return null;
                    }

                    if (targetWorklistEntry.IsComposite())
                    {
                        if ((dropState.ReplaceType == WorklistUnit.Analysis && dropState.ReplaceIndexes.Count > 0) || dropState.ReplaceType == WorklistUnit.Compensation)
                        {
                            return new Replace(presenter, dropState.ReplaceType, dropState.ReplaceIndexes, dropState.ContainerIndex, targetWorklistEntry.ContainerType);
                        }
                    }

                    if (targetWorklistEntry.IsCompensation())
                    {
                        if (dropState.ReplaceType == WorklistUnit.Analysis)
                        {
                            return new Replace(presenter, dropState.ReplaceType, dropState.ReplaceIndexes, dropState.ContainerIndex, targetWorklistEntry.ContainerType);
                        }
                    }
                }
                else
                {
                    if (dropState.ReplaceIndexes.Count == 0)
                    {
                        return null;
                    }

                    if (dropState.ReplaceType == WorklistUnit.DataSet || dropState.ReplaceType == WorklistUnit.Protocol || dropState.ReplaceType == WorklistUnit.Compensation)
                    {
                        // Top-level replacements pass -1 as the container index and Composite as
                        // the container type.
                        return new Replace(presenter, dropState.ReplaceType, dropState.ReplaceIndexes, -1, ContainerType.Composite);
                    }
                }

                return null;
            }

            private Replace(QCReportPresenter presenter, WorklistUnit replaceType, IList<int> targetIndexes, int containerIndex, ContainerType containerType)
                : base(new QCReportSelection(presenter))
            {
                this.ReplaceType = replaceType;
                this.TargetIndexes = targetIndexes;
                this.ContainerIndex = containerIndex;
                this.ContainerType = containerType;
            }

            public override string Description
            {
                get
                {
                    // Analysis, and Compensation inside a container, use format strings filled
                    // with the container type's description; any other type yields an empty
                    // string.
                    if (this.ReplaceType == WorklistUnit.Analysis)
                    {
                        return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Worklist_ActionDescription_ReplaceSelectedChild_Analysis, ContainerType.Description());
                    }
                    else if (this.ReplaceType == WorklistUnit.DataSet)
                    {
                        return Properties.Resources.Worklist_ActionDescription_ReplaceSelected_DataSet;
                    }
                    else if (this.ReplaceType == WorklistUnit.Protocol)
                    {
                        return Properties.Resources.Worklist_ActionDescription_ReplaceSelected_Protocol;
                    }
                    else if (this.ReplaceType == WorklistUnit.Compensation)
                    {
                        if (this.ContainerIndex == -1)
                        {
                            return Properties.Resources.Worklist_ActionDescription_ReplaceSelected_Compensation;
                        }
                        else
                        {
                            return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Worklist_ActionDescription_ReplaceSelectedChild_Compensation, ContainerType.Description());
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            public override bool ModifiesWorklistEntry
            {
                get
                {
                    return false;
                }
            }

            public new QCReportSelection Selection
            {
                get
                {
                    return (QCReportSelection)base.Selection;
                }
            }

            protected override void Execute(IModel model)
            {
                AnalysisModel analysisModel = WorklistUtilities.GetAnalysisModel(model);
                WorklistDragData dragData = this.Selection.DragData;

                // A container drop with no target indexes handles only Compensation. The first
                // dragged entry is applied to the container as a whole, and the container is then
                // selected and marked modified.
                if (this.ContainerIndex != -1 && this.TargetIndexes.Count == 0)
                {
                    if (this.ReplaceType == WorklistUnit.Compensation)
                    {
                        ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(dragData.Worklist[0], analysisModel.Worklist, new List<int>() { this.ContainerIndex });
                        analysisModel.Worklist[this.ContainerIndex].IsSelected = true;
                        analysisModel.Worklist[this.ContainerIndex].IsModified = true;
                        return;
                    }
                }

                if (this.ContainerIndex != -1 && this.TargetIndexes.Count > 0)
                {
                    if (this.ReplaceType == WorklistUnit.Compensation || this.ReplaceType == WorklistUnit.Analysis)
                    {
                        // Dragged entries pair with target children by position. Example: targets
                        // {2, 5} mean dragData.Worklist[0] replaces child 2 and
                        // dragData.Worklist[1] replaces child 5.
                        for (int i = 0; i < this.TargetIndexes.Count; i++)
                        {
                            WorklistEntry targetWorklistEntry = analysisModel.Worklist[this.ContainerIndex];

                            int childIndex = this.TargetIndexes[i];
                            // Counts the gates whose data set reference points at this child.
                            int gatesCount = targetWorklistEntry.Protocol.Gates.AllGates.Count(g => g.DataSetRef.Index == childIndex);
                            // The cleanup flag is true only when Analysis is dropped into a
                            // composite and the child has an empty data set name, no sheets and no
                            // gates referencing it.
                            bool callCLeaupMethod = (this.ReplaceType == WorklistUnit.Analysis) && targetWorklistEntry.IsComposite() && string.IsNullOrEmpty(targetWorklistEntry.Children[childIndex].DataSet.Name) && targetWorklistEntry.Children[childIndex].Protocol.Sheets.Count == 0 && gatesCount == 0;
                            WorklistUtilities.ReplaceChildWorklistUnit(dragData.Worklist[i], targetWorklistEntry, childIndex, this.ReplaceType, callCLeaupMethod, true);
                        }
                        analysisModel.Worklist[this.ContainerIndex].IsSelected = true;
                        analysisModel.Worklist[this.ContainerIndex].IsModified = true;
                        return;
                    }
                }

                if (this.ContainerIndex == -1 && this.TargetIndexes.Count > 0)
                {
                    if (this.ReplaceType == WorklistUnit.DataSet || this.ReplaceType == WorklistUnit.Protocol || this.ReplaceType == WorklistUnit.Compensation)
                    {
                        for (int i = 0; i < this.TargetIndexes.Count; i++)
                        {
                            int targetIndex = this.TargetIndexes[i];
                            // With a single dragged entry, that entry is reused for every target;
                            // otherwise entries pair with targets by position. Example: one
                            // dragged entry and targets {0, 3} replace both rows 0 and 3 with that
                            // entry.
                            WorklistEntry sourceWorklistEntry = dragData.Worklist.Count == 1 ? dragData.Worklist[0] : dragData.Worklist[i];
                            WorklistUtilities.ReplaceWorklistUnit(analysisModel, sourceWorklistEntry, new List<int>() { targetIndex }, this.ReplaceType);
                            analysisModel.Worklist[targetIndex].IsSelected = true;
                            analysisModel.Worklist[targetIndex].IsModified = true;
                        }
                        return;
                    }
                }

                throw new InvalidOperationException();  // Should be impossible due to policing done in Replace.BuildAction.
            }
        }

        [Serializable]
        class Insert : BaseAction
        {
            /// <summary>
            /// The three callbacks are NonSerialized, so a deserialized Insert has none of them;
            /// the indexes and container type are serialized.
            /// </summary>
            private int InsertAtIndex;
            private int DraggedDataOffset;
            [NonSerialized]
            private Action<Exception> DisplayUnloadableFiles;
            [NonSerialized]
            private Func<ContainerType, bool> ContinueOpenOnOverflow;
            private int ContainerIndex;
            private ContainerType ContainerType;
            [NonSerialized]
            private Action DisplayLimitReached;

            /// <summary>
            /// Every callback must be non-null. The action is rejected unless the dragged worklist
            /// has more entries than the drop has replace indexes, and the insert index is not -1.
            /// An insert index equal to the child count, or to the worklist count, is accepted, so
            /// appending at the end is allowed.
            /// </summary>
            public static Insert BuildAction(QCReportPresenter presenter, DropState dropState, Func<ContainerType, bool> continueOnOverflow, Action<Exception> displayUnloadableFiles, Action displayLimitReached)
            {
                if (presenter == null)
                {
                    throw new ArgumentNullException("presenter");
                }

                if (dropState == null)
                {
                    throw new ArgumentNullException("dropState");
                }

                if (continueOnOverflow == null)
                {
                    throw new ArgumentNullException("continueOnOverflow");
                }

                if (displayUnloadableFiles == null)
                {
                    throw new ArgumentNullException("displayUnloadableFiles");
                }

                if (displayLimitReached == null)
                {
                    throw new ArgumentNullException("displayLimitReached");
                }

                WorklistDragData dragData = WorklistDragData.GetDraggedData(presenter.View);
                if (dragData == null)
                {
                    return null;
                }

                if (dragData.Worklist == null)
                {
                    return null;
                }

                if (dragData.Worklist.Count == 0)
                {
                    return null;
                }

                if (dropState.InsertIndex == -1)
                {
                    return null;
                }

                // The number of replace indexes is passed on as the dragged-data offset. Example:
                // 3 dragged entries with 1 replace index give an offset of 1; 1 dragged entry with
                // 1 replace index is rejected.
                int numberOfFilesToDrop = dropState.ReplaceIndexes.Count;
             

                if (dragData.Worklist.Count <= numberOfFilesToDrop)
                {
                    return null;
                }

                if (dropState.IsContainerState)
                {
                    if (presenter.Model.Worklist.Count <= dropState.ContainerIndex)
                    {
                        return null;
                    }

                    WorklistEntry targetWorklistEntry = presenter.Model.Worklist[dropState.ContainerIndex];
                    if (!targetWorklistEntry.IsComposite() && !targetWorklistEntry.IsCompensation())
                    {
                        return null;
                    }

                    if (targetWorklistEntry.Children.Count < dropState.InsertIndex)
                    {
                        return null;
                    }

                    return new Insert(presenter, dropState.InsertIndex, numberOfFilesToDrop, continueOnOverflow, displayUnloadableFiles, dropState.ContainerIndex, targetWorklistEntry.ContainerType, displayLimitReached);
                }
                else
                {
                    // Top-level inserts accept only files dragged in from Windows Explorer.
                    if (!dragData.IsFromWindowsExplorer)
                    {
                        return null;
                    }

                    if (presenter.Model.Worklist.Count < dropState.InsertIndex)
                    {
                        return null;
                    }

                    return new Insert(presenter, dropState.InsertIndex, numberOfFilesToDrop, continueOnOverflow, displayUnloadableFiles, -1, ContainerType.Composite, displayLimitReached);
                }
            }

            private Insert(QCReportPresenter presenter, int insertAtIndex, int draggedDataOffset, Func<ContainerType, bool> continueOpenOnOverflow, Action<Exception> displayUnloadableFiles, int containerIndex, ContainerType containerType, Action displayLimitReached)
                : base(new QCReportSelection(presenter))
            {
                this.InsertAtIndex = insertAtIndex;
                this.DraggedDataOffset = draggedDataOffset;
                this.ContinueOpenOnOverflow = continueOpenOnOverflow;
                this.DisplayUnloadableFiles = displayUnloadableFiles;
                this.ContainerIndex = containerIndex;
                this.ContainerType = containerType;
                this.DisplayLimitReached = displayLimitReached;
            }

            public override string Description
            {
                get
                {
                    if (this.ContainerIndex == -1)
                    {
                        return Properties.Resources.Worklist_ActionDescription_OpenFile;
                    }
                    else
                    {
                        return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Worklist_ActionDescription_AddRowToComposite, ContainerType.Description());
                    }
                }
            }

            public override bool ModifiesWorklistEntry
            {
                get
                {
                    return false;
                }
            }

            public new QCReportSelection Selection
            {
                get
                {
                    return (QCReportSelection)base.Selection;
                }
            }

            protected override void Execute(IModel model)
            {
                AnalysisModel analysisModel = WorklistUtilities.GetAnalysisModel(model);
                WorklistDragData dragData = this.Selection.DragData;

                if (dragData.IsFromWindowsExplorer)
                {
                    QCReportPresenter presenter = this.Selection.Presenter;
                  
                    // InsertDragFiles reports whether the QC limit stopped part of the insert; the
                    // limit message is shown only after the container has been marked modified.
                    bool isLimitedToQc= presenter.QCInputList.InsertDragFiles(dragData.FileContents, analysisModel);
                   
                  
                    if (this.ContainerIndex != -1)
                    {
                        analysisModel.Worklist[this.ContainerIndex].IsModified = true;
                    }
                    this.IsCanceled = false;
                    if (isLimitedToQc)
                    {
                        DisplayLimitReached();
                    }
                }
            }
        }

        [Serializable]
        class Move : BaseAction
        {
            private int MoveToIndex;
            private int DraggedDataOffset;

            /// <summary>
            /// A Move is built only when the dragged rows come from the worklist itself. It is
            /// rejected for container drops, for an insert index of -1, or for an index beyond the
            /// child count of Worklist[0]. It is also rejected unless more entries were dragged
            /// than there are replace indexes.
            /// </summary>
            public static Move BuildAction(QCReportPresenter presenter, DropState dropState)
            {
                if (presenter == null)
                {
                    throw new ArgumentNullException("presenter");
                }

                if (dropState == null)
                {
                    throw new ArgumentNullException("dropState");
                }

                WorklistDragData dragData = WorklistDragData.GetDraggedData(presenter.View);
                if (dragData == null)
                {
                    return null;
                }

                if (dragData.IndexesInWorklist == null)
                {
                    return null;
                }

                if (dragData.IndexesInWorklist.Count == 0)
                {
                    return null;
                }

                if (dropState.InsertIndex == -1)
                {
                    return null;
                }

                if (presenter.Model.Worklist[0].Children.Count < dropState.InsertIndex)
                {
                    return null;
                }

                if (dropState.IsContainerState)
                {
                    return null;
                }
                else
                {
                    int numberOfFilesToDrop = dropState.ReplaceIndexes.Count;
                    if (dragData.Worklist.Count <= numberOfFilesToDrop)
                    {
                        return null;
                    }

                    // The replace-index count becomes the offset: the dragged rows before it are
                    // skipped when the move runs.
                    return new Move(presenter, dropState.InsertIndex, numberOfFilesToDrop);
                }
            }

            private Move(QCReportPresenter presenter, int moveToIndex, int draggedDataOffset)
                : base(new QCReportSelection(presenter))
            {
                this.MoveToIndex = moveToIndex;
                this.DraggedDataOffset = draggedDataOffset;
            }

            public override string Description
            {
                get
                {
                    return Properties.Resources.Worklist_ActionDescription_MoveSelected;
                }
            }

            public override bool ModifiesWorklistEntry
            {
                get
                {
                    return false;
                }
            }

            public new QCReportSelection Selection
            {
                get
                {
                    return (QCReportSelection)base.Selection;
                }
            }

            protected override void Execute(IModel model)
            {
                AnalysisModel analysisModel = WorklistUtilities.GetAnalysisModel(model);
                WorklistDragData dragData = this.Selection.DragData;
                QCReportPresenter presenter = this.Selection.Presenter;

                List<int> worklistIndexes = new List<int>();

                // Example: dragged indexes {4, 7, 9} with offset 1 give {7, 9}.
                for (int i = this.DraggedDataOffset; i < dragData.IndexesInWorklist.Count; i++)
                {
                    worklistIndexes.Add(dragData.IndexesInWorklist[i]);
                }

                // The model's children and the presenter's QC input list are moved with the same
                // index and rows, so the two lists stay in the same order. The index returned by
                // the model's move decides which row gets selected.
                int index = analysisModel.Worklist[0].Children.MoveBefore(this.MoveToIndex, worklistIndexes);

                presenter.QCInputList.MoveBefore(this.MoveToIndex, worklistIndexes);
                presenter.QCInputList.SelectedList.Clear();

                // The selection is cleared first. The returned index is used only if it falls
                // inside the input list; the row is then selected and scrolled into view.
                if (index < presenter.QCInputList.Count)
                {
                    // Don't do AnalysisListGrid.SelectedItem = ...
                    presenter.View.AnalysisListGrid.SelectItem(presenter.QCInputList[index]);
                    presenter.View.AnalysisListGrid.ScrollIntoView(presenter.QCInputList[index]);
                }

                // Worklist[0] is marked modified after any move, whether or not a row was
                // selected.
                analysisModel.Worklist[0].IsModified = true;
            }
        }
      
    }
}
