/*
 * Turns a drag-and-drop onto the worklist into one undoable compound action. The public Execute
 * checks licensing, then asks three inner builders (Replace, Insert, Move) whether the current
 * DropState and the dragged data fit their case; each builder returns null when it does not. The
 * actions that fit run in that order, after a SetWorklistSelectionAction that records the
 * selection as it was before the drop. The dragged entries are split by
 * DropState.ReplaceIndexes.Count: that many leading entries feed Replace, and the rest feed Insert
 * or Move. Each inner action copies the drop indexes it needs at build time and reads the dragged
 * data back through its WorklistSelection when it runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Properties;
namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public sealed class DropAction : CompoundAction
    {
        /// <summary>
        /// Entry point for a drop from the view. It returns silently, doing nothing, when the
        /// licence check fails. In acquisition mode the check is Dongle.Query; otherwise the
        /// application licence status must have a value.
        /// </summary>
        public static void Execute(WorklistPresenter presenter, DropState dropState)
        {
            #region Validate Args
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }
            if (dropState == null)
            {
                throw new ArgumentNullException("dropState");
            }
            #endregion
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                if (!Dongle.Query())
                {
                    return;
                }
            }
            else if (!AnalysisLicense.LicensesProvider.AppLicense.QueryStatus(true).HasValue)
            {
                return;
            }

            // A drop inside a container uses the composite overflow prompt, and a drop on the
            // worklist itself uses the file-open overflow prompt. Both cases report unloadable
            // files the same way.
            if (dropState.IsContainerState)
            {
                Execute(presenter,
                    dropState,
                    WorklistView.ContinueInsertIntoCompositeOnOverflow,
                    WorklistView.DisplayFileOpenErrors);

                return;
            }

            Execute(presenter,
                dropState,
                WorklistView.ContinueOpenOnOverflow,
                WorklistView.DisplayFileOpenErrors);
        }

        /// <summary>
        /// Overload that takes the overflow and error callbacks as parameters, so the drop logic
        /// does not depend on WorklistView for them.
        /// </summary>
        public static void Execute(
            WorklistPresenter presenter,
            DropState dropState,
            Func<ContainerType, bool> continueOnOverflow,
            Action<Exception> displayUnloadableFiles)
        {
            // The long-operation cursor starts before the actions are built, because building
            // reads the dragged data and may inspect file contents.
            MouseUtilities.BeginLongOperation();
            List<IAction> actions = new List<IAction>();

            // build an if it fits action
            DropAction.Replace replace = DropAction.Replace.BuildAction(presenter, dropState);
            if (replace != null)
            {
                actions.Add(replace);
            }
            DropAction.Insert insert = DropAction.Insert.BuildAction(presenter, dropState, continueOnOverflow, displayUnloadableFiles);
            if (insert != null)
            {
                actions.Add(insert);
            }
            DropAction.Move move = DropAction.Move.BuildAction(presenter, dropState);
            if (move != null)
            {
                actions.Add(move);
            }
            #region Cannot execute drag action
            // No builder matched. The only feedback given is the load errors carried by dropped
            // files; any other mismatch ends the drop with no message.
            if (actions.Count == 0)
            {
                WorklistDragData draggedData = WorklistDragData.GetDraggedData(presenter.View);
                if (((((draggedData != null)
                    && (null != draggedData.FileContents))
                    && (0 < draggedData.FileContents.ErrorMessages.Count))))
                {
                    displayUnloadableFiles(new KaluzaException(draggedData.FileContents.ErrorMessages));
                }
                return;
            }
            #endregion
            // save off the currently selected indexes before making changes, since
            // this action will also make selection changes to indicate the inserted entries
            actions.Insert(0, new SetWorklistSelectionAction(presenter.Model.Worklist.GetSelectedIndexes(), null));
            presenter.Model.Execute(new DropAction(actions));
        }

        DropAction(IList<IAction> actions)
            : base(WorklistUtilities.BuildDescription(actions), actions)
        {
        }

        #region CompoundAction
        /// <summary>
        /// Any UpdateAutoGatePointsAction is accepted for coalescing into this drop. All other
        /// actions fall back to the base rule.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            if (action is UpdateAutoGatePointsAction)
            {
                return true;
            }
            return base.Coalesce(action);
        }
        #endregion CompoundAction

        #region Inner classes
        /// <summary>
        /// Replaces a unit (data set, protocol, compensation or analysis) of existing entries, or
        /// of rows inside a container, with the matching unit taken from the dragged entries.
        /// </summary>
        [Serializable]
        class Replace : BaseAction
        {
            /// <summary>
            /// Which unit of each target is overwritten. It also selects the description text and
            /// the branch taken in Execute.
            /// </summary>
            WorklistUnit ReplaceType;
            /// <summary>
            /// Worklist indexes of the targets, or child row indexes when ContainerIndex is set. It
            /// is the same list instance held by the DropState.
            /// </summary>
            IList<int> TargetIndexes;
            /// <summary>
            /// Worklist index of the container whose rows are replaced, or -1 when whole worklist
            /// entries are replaced.
            /// </summary>
            int ContainerIndex;
            /// <summary>
            /// Kept only so the description can name the container kind.
            /// </summary>
            ContainerType ContainerType;

            /// <summary>
            /// Returns null unless the drop has dragged worklist entries, a replace type, and a
            /// target that accepts that type. A composite accepts Analysis on at least one row, or
            /// Compensation on any rows; a Compensation with no rows applies to the whole
            /// composite. A compensation container accepts only Analysis. At worklist level,
            /// DataSet, Protocol or Compensation replaces at least one entry.
            /// </summary>
            public static DropAction.Replace BuildAction(
                WorklistPresenter presenter,
                DropState dropState)
            {
                #region Validate Args
                if (presenter == null)
                {
                    throw new ArgumentNullException("presenter");
                }
                if (dropState == null)
                {
                    throw new ArgumentNullException("dropState");
                }
                #endregion

                // the data we are dragging can be null
                WorklistDragData worklistDragData = WorklistDragData.GetDraggedData(presenter.View);
                if (worklistDragData == null)
                {
                    return null;
                }
                if (worklistDragData.Worklist == null)
                {
                    return null;
                }
                if (worklistDragData.Worklist.Count == 0)
                {
                    return null;
                }

                // they are not dragging from the current view (can this happen?)
                if (dropState.ReplaceType == WorklistUnit.None)
                {
                    return null;
                }
                if (dropState.IsContainerState)
                {
                    #region Replace child in container
                    // complain when the target container is missing, or is not a container
                    if (presenter.Model.Worklist.Count <= dropState.ContainerIndex)
                    {
                        return null;
                    }
                    WorklistEntry container = presenter.Model.Worklist[dropState.ContainerIndex];
                    if (!(container.IsComposite() || container.IsCompensation()))
                    {
                        return null;
                    }
                    // compositse can those things that can be applied to the row of a composite
                    if (container.IsComposite())
                    {
                        if (((dropState.ReplaceType == WorklistUnit.Analysis) && (dropState.ReplaceIndexes.Count > 0))
                            || (dropState.ReplaceType == WorklistUnit.Compensation))
                        {
                            return new Replace(
                                presenter,
                                dropState.ReplaceType,
                                dropState.ReplaceIndexes,
                                dropState.ContainerIndex,
                                container.ContainerType);
                        }
                    }
                    // compensations can only apply analysis on the inside
                    if (container.IsCompensation()
                        && (dropState.ReplaceType == WorklistUnit.Analysis))
                    {
                        return new Replace(
                            presenter,
                            dropState.ReplaceType,
                            dropState.ReplaceIndexes,
                            dropState.ContainerIndex,
                            container.ContainerType);
                    }
                    #endregion
                }
                else
                {
                    #region Replace entires in worklist
                    // At worklist level a replace needs explicit target rows; there is no
                    // whole-worklist form.
                    if (dropState.ReplaceIndexes.Count == 0)
                    {
                        return null;
                    }
                    if ((dropState.ReplaceType == WorklistUnit.DataSet)
                        || (dropState.ReplaceType == WorklistUnit.Protocol)
                        || (dropState.ReplaceType == WorklistUnit.Compensation))
                    {
                        // The container index -1 and ContainerType.None mark a worklist-level
                        // replace for Description and Execute.
                        return new Replace(
                                presenter,
                                dropState.ReplaceType,
                                dropState.ReplaceIndexes,
                                -1,
                                ContainerType.None);
                    }
                    #endregion
                }

                return null;
            }

            Replace(WorklistPresenter presenter,
                WorklistUnit replaceType,
                IList<int> targetIndexes,
                int containerIndex,
                ContainerType containerType)
                : base(new WorklistSelection(presenter))
            {
                // NOTE: clone this, so that if the state of DropState changes, it won't affect what this action thinks it should do
                ReplaceType = replaceType;
                TargetIndexes = targetIndexes;
                ContainerIndex = containerIndex;
                ContainerType = containerType;
            }

            #region BaseAction
            /// <summary>
            /// Compensation shares one replace type for two cases. ContainerIndex tells them apart:
            /// -1 means whole entries, and anything else means rows inside a container.
            /// </summary>
            public override string Description
            {
                get
                {
                    if (ReplaceType
                        == WorklistUnit.Analysis)
                    {
                        // mimic the childaction description
                        return string.Format(CultureInfo.CurrentCulture,
                                Resources.Worklist_ActionDescription_ReplaceSelectedChild_Analysis,
                                ContainerType.Description());
                    }
                    if (ReplaceType
                        == WorklistUnit.DataSet)
                    {
                        return Resources.Worklist_ActionDescription_ReplaceSelected_DataSet;
                    }
                    if (ReplaceType
                        == WorklistUnit.Protocol)
                    {
                        return Resources.Worklist_ActionDescription_ReplaceSelected_Protocol;
                    }
                    if (ReplaceType
                        == WorklistUnit.Compensation)
                    {
                        if (ContainerIndex == -1)
                        {
                            return Resources.Worklist_ActionDescription_ReplaceSelected_Compensation;
                        }
                        else
                        {
                            // mimic the childaction description
                            return string.Format(CultureInfo.CurrentCulture,
                                Resources.Worklist_ActionDescription_ReplaceSelectedChild_Compensation,
                                ContainerType.Description());
                        }
                    }
                    // we should not/cannot get here
                    return string.Empty;
                }
            }

            public override bool ModifiesWorklistEntry
            {
                get { return false; }
            }
            #endregion BaseAction

            public WorklistSelection Selection
            {
                get { return (WorklistSelection)(base.Selection); }
            }

            /// <summary>
            /// Dispatches on the shape fixed at build time: a compensation applied to a whole
            /// container, a replacement of rows inside a container, or a replacement of whole
            /// worklist entries. Any other combination throws.
            /// </summary>
            protected override void Execute(IModel model)
            {
                #region Validate Args
                AnalysisModel am = model.GetAnalysisModel();
                WorklistDragData worklistDragData = Selection.DragData;
                #endregion

                // This case comes from the builder accepting a compensation dropped on a composite
                // with no row indexes. Only the first dragged entry is used as the compensation
                // source.
                if ((ContainerIndex != -1)
                    && (TargetIndexes.Count == 0)
                    && (ReplaceType == WorklistUnit.Compensation))
                {
                    // apply the compensation to the container
                    #region Apply compensation to container

                    ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(worklistDragData.Worklist[0], am.Worklist, new List<int> { ContainerIndex });
                    am.Worklist[ContainerIndex].IsSelected = true;
                    am.Worklist[ContainerIndex].IsModified = true;
                    #endregion
                    return;
                }
                else if ((ContainerIndex != -1)
                    && (TargetIndexes.Count > 0))
                {
                    if ((ReplaceType == WorklistUnit.Compensation)
                        || (ReplaceType == WorklistUnit.Analysis))
                    {
                        #region Replace row in composite, compensation
                        // Dragged entry i replaces container row TargetIndexes[i], so the drag
                        // data must hold at least as many entries as there are targets.
                        for (int i = 0; i < TargetIndexes.Count; ++i)
                        {
                            WorklistEntry parent = am.Worklist[ContainerIndex];
                            int childIndex = TargetIndexes[i];
                            // inner optimization: replace analysis on composite with complete view of the file,
                            // unless a data set name or a sheet is to be overwritten, or the composte layout is gated
                            // (the user may not intend to replace all analysis with the template if they specifically named/added a sheet, or gated the layout)
                            int gatesOnComposite = parent.Protocol.Gates.AllGates.Count(g => g.DataSetRef.Index == childIndex);
                            // The whole analysis is replaced with the dropped file only for an
                            // Analysis drop on a composite row that has an empty data set name, no
                            // sheets and no gates of its own. Otherwise the row's named or gated
                            // setup is kept.
                            bool replaceAllAnalysisWithFile = ((ReplaceType == WorklistUnit.Analysis)
                                && (parent.IsComposite())
                                && string.IsNullOrEmpty(parent.Children[childIndex].DataSet.Name)
                                && (parent.Children[childIndex].Protocol.Sheets.Count == 0)
                                && (gatesOnComposite == 0));
                            // Do actual replacement on the child
                            WorklistUtilities.ReplaceChildWorklistUnit(
                                worklistDragData.Worklist[i],
                                parent,
                                childIndex,
                                ReplaceType,
                                replaceAllAnalysisWithFile, false);
                            // Each replaced row is flagged as changed. The container is then
                            // selected and marked modified once, after the loop.
                            parent.Children[childIndex].Protocol.IsDatasetChanged = true;
                        }
                        #endregion
                        am.Worklist[ContainerIndex].IsSelected = true;
                        am.Worklist[ContainerIndex].IsModified = true;
                        return;
                    }
                }
                else if ((ContainerIndex == -1)
                    && (TargetIndexes.Count > 0))
                {
                    if ((ReplaceType == WorklistUnit.DataSet)
                        || (ReplaceType == WorklistUnit.Protocol)
                        || (ReplaceType == WorklistUnit.Compensation))
                    {
                        #region Replace entries in worklist
                        for (int i = 0; i < TargetIndexes.Count; ++i)
                        {
                            int index = TargetIndexes[i];
                            // if we're only replacing one row, use the zeroeth data set - assuming that we've dragged and dropped only one item OR that we've only copied on item
                            WorklistEntry newEntry = (worklistDragData.Worklist.Count == 1) ? worklistDragData.Worklist[0] : worklistDragData.Worklist[i];
                            WorklistUtilities.ReplaceWorklistUnit(am, newEntry, new List<int> { index }, ReplaceType);
                            am.Worklist[index].Protocol.IsDatasetChanged = true;
                            // Each replaced row becomes part of the new selection, which stands
                            // after the SetWorklistSelectionAction that ran first in the compound.
                            am.Worklist[index].IsSelected = true;
                            am.Worklist[index].IsModified = true;
                        }
                        #endregion
                        return;
                    }
                }
                // we should never get here
                throw new InvalidOperationException();
            }
            #region BaseAction
            /// <summary>
            /// Accepts UpdateAutoGatePointsAction for coalescing in the same way as the outer
            /// DropAction.
            /// </summary>
            public override bool Coalesce(IAction action)
            {
                if (action is UpdateAutoGatePointsAction)
                {
                    return true;
                }
                return base.Coalesce(action);
            }
            #endregion BaseAction
        }

        /// <summary>
        /// Inserts the dragged entries that remain after the replace offset. Files go into the
        /// worklist or into a container, and worklist rows only into a container.
        /// </summary>
        [Serializable]
        class Insert : BaseAction
        {
            /// <summary>
            /// Position of the first inserted entry, as a worklist index or as a child index inside
            /// the container. The container branch of Execute advances it once for each inserted
            /// child.
            /// </summary>
            int InsertAtIndex;
            /// <summary>
            /// Number of leading dragged entries already used by Replace; insertion starts after
            /// them.
            /// </summary>
            int DraggedDataOffset;

            int ContainerIndex;
            ContainerType ContainerType;

            /// <summary>
            /// The two callbacks are not part of the serialized state, unlike the index fields.
            /// </summary>
            [NonSerialized]
            Action<Exception> DisplayUnloadableFiles;

            [NonSerialized]
            Func<ContainerType, bool> ContinueOpenOnOverflow;

            public static DropAction.Insert BuildAction(WorklistPresenter presenter,
                DropState dropState,
                Func<ContainerType, bool> continueOnOverflow,
                Action<Exception> displayUnloadableFiles)
            {
                #region Validate Args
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
                #endregion

                // the data we are dragging can be null
                WorklistDragData worklistDragData = WorklistDragData.GetDraggedData(presenter.View);
                if (worklistDragData == null)
                {
                    return null;
                }
                if (worklistDragData.Worklist == null)
                {
                    return null;
                }
                if (worklistDragData.Worklist.Count == 0)
                {
                    return null;
                }

                // An InsertIndex of -1 means the drop has no insertion point.
                if (dropState.InsertIndex == -1)
                {
                    return null;
                }
                int dragDataOffset = dropState.ReplaceIndexes.Count;
                // When every dragged entry is used by Replace, nothing is left to insert. For
                // example, two dragged entries on two replace rows give offset 2 and no Insert.
                if (worklistDragData.Worklist.Count <= dragDataOffset)
                {
                    return null;
                }
                if (dropState.IsContainerState)
                {
                    #region Insert into composite
                    // complain when the target container is missing, or is not a container
                    if (presenter.Model.Worklist.Count <= dropState.ContainerIndex)
                    {
                        return null;
                    }
                    WorklistEntry container = presenter.Model.Worklist[dropState.ContainerIndex];
                    if (!(container.IsComposite() || container.IsCompensation()))
                    {
                        return null;
                    }
                    // if they are inserting at an index that is larger than the count, it indicates that they are inserting at the end
                    if (container.Children.Count < dropState.InsertIndex)
                    {
                        return null;
                    }
                    return new Insert(presenter,
                        dropState.InsertIndex,
                        dragDataOffset,
                        continueOnOverflow,
                        displayUnloadableFiles,
                        dropState.ContainerIndex,
                        container.ContainerType);
                    #endregion
                }
                else
                {
                    #region Insert into worklist
                    // At worklist level only files dropped from Windows Explorer are inserted.
                    // Dragged worklist rows are handled by Move instead.
                    if (!worklistDragData.IsFromWindowsExplorer)
                    {
                        return null;
                    }
                    // if they are inserting at an index that is larger than the count, it indicates that they are inserting at the end
                    if (presenter.Model.Worklist.Count < dropState.InsertIndex)
                    {
                        return null;
                    }
                    return new Insert(presenter,
                        dropState.InsertIndex,
                        dragDataOffset,
                        continueOnOverflow,
                        displayUnloadableFiles,
                        -1,
                        ContainerType.None);
                    #endregion
                }
            }

            Insert(WorklistPresenter presenter,
                int insertAtIndex,
                int draggedDataOffset,
                Func<ContainerType, bool> continueOpenOnOverflow,
                Action<Exception> displayUnloadableFiles,
                int containerIndex,
                ContainerType containerType)
                : base(new WorklistSelection(presenter))
            {
                // NOTE: clone this, so that if the state of DropState changes, it won't affect what this action thinks it should do
                // NOTE: we want to keep the offset (not sure if this will or should change)
                InsertAtIndex = insertAtIndex;
                DraggedDataOffset = draggedDataOffset;
                ContinueOpenOnOverflow = continueOpenOnOverflow;
                DisplayUnloadableFiles = displayUnloadableFiles;
                ContainerIndex = containerIndex;
                ContainerType = containerType;
            }

            #region BaseAction
            public override string Description
            {
                get
                {
                    if (ContainerIndex == -1)
                    {
                        return Resources.Worklist_ActionDescription_OpenFile;
                    }

                    return string.Format(CultureInfo.CurrentCulture,
                                Resources.Worklist_ActionDescription_AddRowToComposite,
                                ContainerType.Description());
                }
            }

            public override bool ModifiesWorklistEntry
            {
                get { return false; }
            }
            #endregion BaseAction

            public WorklistSelection Selection
            {
                get { return (WorklistSelection)(base.Selection); }
            }

            /// <summary>
            /// Files from Windows Explorer go through AddFileContentsToWorklist for both the
            /// worklist and container targets. Dragged worklist rows reach here only for a
            /// container, because the builder rejects them at worklist level.
            /// </summary>
            protected override void Execute(IModel model)
            {
                #region Validate Args
                AnalysisModel am = model.GetAnalysisModel();
                WorklistDragData worklistDragData = Selection.DragData;
                #endregion

                WorklistPresenter presenter = (WorklistPresenter)Selection.Presenter;
                bool userCanceledOpen = false;

                if (worklistDragData.IsFromWindowsExplorer)
                {
                    #region Data is from windows explorer; use filenames
                    bool userCanceledInsert;
                    WorklistUtilities.AddFileContentsToWorklist(
                        am,
                        presenter.MruManager,
                        worklistDragData.FileContents,
                        ContainerIndex,
                        InsertAtIndex,
                        DraggedDataOffset,
                        ContinueOpenOnOverflow,
                        DisplayUnloadableFiles,
                        SelectionSideEffect.All,
                        out userCanceledInsert);
                    if (ContainerIndex != -1)
                    {
                        am.Worklist[ContainerIndex].IsModified = true;
                    }
                    // The user's answer to the overflow prompt marks this action as cancelled.
                    IsCanceled = userCanceledInsert;
                    #endregion
                }
                else
                {
                    if (ContainerIndex != -1)
                    {
                        MouseUtilities.BeginLongOperation();
                        #region Data is from worklist; use linked clone
                        WorklistEntry container = am.Worklist[ContainerIndex];
                        container.IsModified = true;
                        // The child limit is checked before each child is added. When the limit is
                        // hit, the children already inserted stay, and the action is marked
                        // cancelled only if the user chose to stop.
                        for (int i = DraggedDataOffset; i < worklistDragData.Worklist.Count; ++i)
                        {
                            if (WorklistUtilities.HitWorklistLimit(
                                container.Children,
                                1,
                                ContinueOpenOnOverflow,
                                ContainerType,
                                out userCanceledOpen))
                            {
                                IsCanceled = userCanceledOpen;
                                return;
                            }
                            WorklistUtilities.DoInsertChild(am,
                                ContainerIndex,
                                worklistDragData.Worklist[i],
                                InsertAtIndex++,
                                true); // NOTE: use true as an optimization, since we know we have at least one path to set all entries as selected
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Reorders existing worklist rows by moving the dragged rows, past the replace offset,
        /// before a target index. Moves into containers are declined.
        /// </summary>
        [Serializable]
        class Move : BaseAction
        {
            int MoveToIndex;
            int DraggedDataOffset;

            /// <summary>
            /// Returns null unless the dragged data carries worklist indexes and the insert index
            /// is within 0 to the worklist count. It also declines a drop inside a container.
            /// </summary>
            public static DropAction.Move BuildAction(WorklistPresenter presenter, DropState dropState)
            {
                #region Validate Args
                if (presenter == null)
                {
                    throw new ArgumentNullException("presenter");
                }
                if (dropState == null)
                {
                    throw new ArgumentNullException("dropState");
                }
                #endregion

                // the data we are dragging can be null
                WorklistDragData worklistDragData = WorklistDragData.GetDraggedData(presenter.View);
                if (worklistDragData == null)
                {
                    return null;
                }
                if (worklistDragData.IndexesInWorklist == null)
                {
                    return null;
                }
                if (worklistDragData.IndexesInWorklist.Count == 0)
                {
                    return null;
                }

                if (dropState.InsertIndex == -1)
                {
                    return null;
                }
                if (presenter.Model.Worklist.Count < dropState.InsertIndex)
                {
                    return null;
                }

                if (dropState.IsContainerState)
                {
                    #region Give up if we are trying to move into a composite
                    return null;
                    #endregion
                }
                else
                {
                    #region Move from worklist to worklist
                    int dragDataOffset = dropState.ReplaceIndexes.Count;
                    // The offset is checked against the dragged entries, while Execute walks
                    // IndexesInWorklist from that same offset.
                    if (worklistDragData.Worklist.Count <= dragDataOffset)
                    {
                        return null;
                    }
                    return new Move(presenter, dropState.InsertIndex, dragDataOffset);
                    #endregion
                }
            }

            Move(WorklistPresenter presenter, int moveToIndex, int draggedDataOffset)
                : base(new WorklistSelection(presenter))
            {
                // NOTE: clone this, so that if the state of DropState changes, it won't affect what this action thinks it should do
                // NOTE: we want to keep the offset (not sure if this will or should change)
                MoveToIndex = moveToIndex;
                DraggedDataOffset = draggedDataOffset;
            }

            #region BaseAction
            public override string Description
            {
                get { return Resources.Worklist_ActionDescription_MoveSelected; }
            }

            public override bool ModifiesWorklistEntry
            {
                get { return false; }
            }
            #endregion BaseAction

            public WorklistSelection Selection
            {
                get { return (WorklistSelection)(base.Selection); }
            }

            protected override void Execute(IModel model)
            {
                #region Validate Args
                AnalysisModel am = model.GetAnalysisModel();
                WorklistDragData worklistDragData = Selection.DragData;
                #endregion

                List<int> indexes = new List<int>();
                // Collects the worklist indexes of the dragged rows that were not used by Replace.
                for (int i = DraggedDataOffset; i < worklistDragData.IndexesInWorklist.Count; ++i)
                {
                    indexes.Add(worklistDragData.IndexesInWorklist[i]);
                }

                // MoveBefore returns the index where the moved block starts. The rows are then
                // treated as contiguous from there, in the same order as the collected indexes,
                // and each one is selected.
                int startIndex = am.Worklist.MoveBefore(MoveToIndex, indexes);
                for (int i = 0; i < indexes.Count; ++i)
                {
                    am.Worklist[i + startIndex].IsSelected = true;
                }
            }
        }
        #endregion Inner classes
    }
}
