/*
 * Presenter for the QC report view that keeps a list of QC input data sets in step with a worklist
 * holding a single parent entry. When the model changes and a container has been requested, it
 * rebuilds the parent's QC children from the input list and turns the parent into a QC container.
 * It also makes sure a template protocol and a QC plot sheet exist, then clears the request. After
 * every change it reconciles the grid selection with the selected child and adjusts unlocked
 * protocol data set references. Selection also flows the other way: SelectDataSet runs a
 * QCSelectDataSetAction on the model, and SetWorklistSelectedItem pushes the input list's
 * selection into the grid.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Pane;
using SELRODEX.Kaluza.Core;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class QCReportPresenter : BasePresenter, INotifyPropertyChanged
    {
        /// <summary>
        /// Column positions in the view's grid, exposed through the static properties below.
        /// </summary>
        private const int _IndexColumnIndex = 0;
        private const int _DataColumnIndex = 1;
        private const int _ProtocolColumnIndex = 2;
        private const int _ModifiedColumnIndex = 3;

        private int _CurrentEntryIndex;
        /// <summary>
        /// Separate Analysis that holds at most one copied worklist entry; see CascadedValuesStore.
        /// </summary>
        private Analysis _CascadedValuesStore;
        private FileInteraction _FileInteraction;

        /// <summary>
        /// Static, so the first presenter creates the engine and every later presenter shares it
        /// through DataSet.DisplayEngine.
        /// </summary>
        private static WorklistInterpreterEngine InterpreterEngine;

        private QCReportEntryWrapperCollection _QCInputList;
        private QCReportEntryWrapper _SelectedDataSet;
        private bool _CreateQCContainer;

        /// <summary>
        /// Set to true by CheckWorklistSelectedItem when it changes SelectedDataSet itself. This
        /// class never sets it back to false.
        /// </summary>
        public bool SelectDataSetAlreadyChanged {
            get => _SelectDataSetAlreadyChanged;
            set => _SelectDataSetAlreadyChanged = value;
        }

        private bool _SelectDataSetAlreadyChanged = false;

        public QCReportPresenter(MruManager mruManager)
        {
            // Only the first instance creates and registers the engine.
            if (InterpreterEngine == null)
            {
                InterpreterEngine = new WorklistInterpreterEngine();
                DataSet.DisplayEngine = InterpreterEngine;
            }
            this._FileInteraction = new FileInteraction(mruManager);
            // Context menu state starts at its "nothing targeted" values.
            this.ResetContextMenuMembers();
        }

        public new AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }

        public new QCReportView View
        {
            get
            {
                return (QCReportView)base.View;
            }
        }

        public static int IndexColumnIndex
        {
            get
            {
                return _IndexColumnIndex;
            }
        }

        public static int DataColumnIndex
        {
            get
            {
                return _DataColumnIndex;
            }
        }

        public static int ProtocolColumnIndex
        {
            get
            {
                return _ProtocolColumnIndex;
            }
        }

        public static int ModifiedColumnIndex
        {
            get
            {
                return _ModifiedColumnIndex;
            }
        }

        public MruManager MruManager
        {
            get
            {
                return this.FileInteraction.MruManager;
            }
        }

        public FileInteraction FileInteraction
        {
            get
            {
                return this._FileInteraction;
            }
        }

        public QCReportEntryWrapperCollection QCInputList
        {
            get
            {
                return this._QCInputList;
            }
        }

        public ObservableCollection<QCReportEntryWrapper> BinableInputList
        {
            get
            {
                return this._QCInputList.List;
            }
        }

        public Point ContextMenuPopupPoint
        {
            get;
            set;
        }

        public int CompositeChildIndex
        {
            get;
            set;
        }

        public string UserDisplayableDataSetIndex
        {
            get;
            set;
        }

        public string ClearDataSetText
        {
            get
            {
                // Plural text when several entries are selected, or when a single selected entry
                // is not a protocol. Singular text for a single protocol or for no selection.
                if (this.Model.Worklist.SelectedEntryCount > 1)
                {
                    return Properties.Resources.Worklist_ContextMenu_ClearDataSets;
                }
                if (Model.Worklist.SelectedEntryCount == 1)
                {
                    if (this.Model.Worklist[this.Model.Worklist.SelectedEntryIndex].IsProtocol())
                    {
                        return Properties.Resources.Worklist_ContextMenu_ClearDataSet;
                    }
                    else
                    {
                        return Properties.Resources.Worklist_ContextMenu_ClearDataSets;
                    }
                }
                return Properties.Resources.Worklist_ContextMenu_ClearDataSet;
            }
        }

        public string ClearProtocolText
        {
            get
            {
                if (Model.Worklist.SelectedEntryCount > 1)
                    return Properties.Resources.Worklist_ContextMenu_ClearProtocols;
                else
                    return Properties.Resources.Worklist_ContextMenu_ClearProtocol;
            }
        }

        public bool ShowReplaceProtocolContextMenuOption
        {
            get
            {
                return WorklistUtilities.FindSelectionType(this.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly;
            }
        }

        public bool ShowReplaceCompensationContextMenuOptions
        {
            get
            {
                ListContent selectionType = WorklistUtilities.FindSelectionType(this.Model.Worklist.SelectedEntries);
                // Shown for protocol-only, composite-only, mixed or empty selections.
                return selectionType == ListContent.ProtocolOnly || selectionType == ListContent.CompositeOnly || selectionType == ListContent.Heterogeneous || selectionType == ListContent.None;
            }
        }

        public bool ShowProtocolContextMenuOptions
        {
            get
            {
                return WorklistUtilities.FindSelectionType(this.Model.Worklist.SelectedEntries) == ListContent.ProtocolOnly;
            }
        }

        public bool ShowClearProtocolContextMenuOption
        {
            get 
            {   
                // -1 means the context menu was not opened on a composite child, which matches
                // ResetContextMenuMembers.
                return CompositeChildIndex == -1; 
            }
        }

        public bool IsProtocolTemplateConfigured
        {
            get
            {
                // The QC report works on a worklist with exactly one entry, the parent whose
                // children hold the QC data sets.
                return this.Model.Worklist.Count == 1;
            }
        }

        public bool HasQCInputs
        {
            get
            {
                return this.QCInputList.Count > 0;
            }
        }

        public bool HasUnlockedDataSet
        {
            get;
            set;
        }

        /// <summary>
        /// Raises a change only when the value actually changes. Setting it to true asks the next
        /// ModelChanged to build the QC container.
        /// </summary>
        public bool CreateQCContainer
        {
            get
            {
                return this._CreateQCContainer;
            }
            set
            {
                if (this._CreateQCContainer != value)
                {
                    this._CreateQCContainer = value;
                    OnChanged("CreateQCContainer");
                }
            }
        }

        /// <summary>
        /// Plain field access; setting it raises no PropertyChanged.
        /// </summary>
        public QCReportEntryWrapper SelectedDataSet
        {
            get 
            { 
                return _SelectedDataSet; 
            }
            set
            {
                _SelectedDataSet = value;
            }
        }

        public int CurrentEntryIndex
        {
            get
            {
                return this._CurrentEntryIndex;
            }
            set
            {
                if (this._CurrentEntryIndex != value)
                {
                    this._CurrentEntryIndex = value;
                    this.OnChanged("CurrentEntryIndex");
                }
            }
        }

        /// <summary>
        /// The input list and the cascaded values store need the linked model, so they are created
        /// here and not in the constructor. Subscribing to Changed starts the ModelChanged
        /// reconciliation.
        /// </summary>
        protected override void OnLinked(EventArgs e)
        {
            this._QCInputList = new QCReportEntryWrapperCollection(this.Model);
            this._CascadedValuesStore = new Analysis(this.Model);
            this.Model.Changed += ModelChanged;
            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // Unsubscribing stops an unlinked presenter from reacting to later model changes.
            this.Model.Changed -= ModelChanged;
            base.OnUnlinked(e);
        }

        /// <summary>
        /// Returns at once for an empty worklist. Otherwise it may rebuild the QC container, and it
        /// always reconciles selection and data set references and then notifies the view.
        /// </summary>
        private void ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // refresh back to source Analysis model data 
            if (this.Model.Worklist.Count < 1) return;

            // Worklistに登録された内容から、ユーザリストを更新する
            if (IsProtocolTemplateConfigured && HasQCInputs && CreateQCContainer && this.Model.Worklist.Count == 1)
            {
                // Reached only when there is one worklist entry, at least one input and a pending
                // container request; otherwise the rebuild is skipped.
                var parent = this.Model.Worklist[0];
                // Existing QC children are cleared first, so the rebuild from the input list does
                // not add them a second time.
                parent.Children.ClearQC();
                foreach (QCReportEntryWrapper entry in QCInputList)
                {
                    // Each input is appended as the parent's last child, which is then read back
                    // by that position. Only the first child added is selected, and each child
                    // takes the parent's current protocol mode. RelatedUniqueID links the wrapper
                    // to its child for later selection lookups.
                    WorklistUtilities.DoInsertQCChild(this.Model, 0, entry.Entry, parent.Children.Count, true);
                    var child = parent.Children[parent.Children.Count - 1];
                    child.IsSelected = parent.Children.Count == 1;
                    child.Protocol.CurrentMode = parent.Protocol.CurrentMode;
                    entry.RelatedUniqueID = child.UniqueId;
                }
                parent.IsSelected = true;

                // QCコンテナにする
                CreateQCContainerFromSelectedAction containerAction = new CreateQCContainerFromSelectedAction(new QCReportSelection(this, RibbonTabType.QCReport));
                // Runs after all children exist, so the action sees the full set.
                containerAction.Perform(this.Model);

                // The template protocol is created only once, from the parent's current protocol.
                if (parent.TemplateProtocol == null)
                {
                    parent.CreateTemplateProtocol(parent.Protocol);
                }

                // A QC plot sheet is added only if the parent's protocol has none yet, so repeated
                // rebuilds do not add another.
                bool tempIsAddSheet = true;
                foreach (var sheet in this.Model.Worklist[0].Protocol.Sheets)
                {
                    if (sheet.IsQCPlotSheet == true)
                    {
                        tempIsAddSheet = false;
                    }
                }

                // QCReport用QCPlotシート起動
                if (tempIsAddSheet)
                {
                    AddSheetAction addAction = new AddSheetAction(new SheetSelection(Model.Worklist[0].UniqueId, RibbonTabType.QCReport), SheetType.QCReport);
                    addAction.Perform(this.Model);
                }

                // 生成する前のインプットリスト内容を破棄する
                QCInputList.SelectedList.Clear();
                // The input selection is cleared and the request reset, so later model changes
                // skip the rebuild and only reconcile selection.
                CreateQCContainer = false;

            }

            // Runs on every change to a non-empty worklist, not only after a rebuild.
            CheckWorklistSelectedItem();
            SynchronizeUnlockedProtocolDatasetRefs(this.Model.Worklist[0]);

            this.OnChanged();
        }

        /// <summary>
        /// Passes the parent's child count as the bound for each unlocked protocol's QC data set
        /// references, then syncs that child. Children without an unlocked protocol are skipped.
        /// </summary>
        private void SynchronizeUnlockedProtocolDatasetRefs(WorklistEntry compositeEntry)
        {
            int max = compositeEntry.Children.Count;
            foreach (WorklistEntry child in compositeEntry.Children)
            {
                if (child.UnLockedProtocol != null)
                {
                    child.UnLockedProtocol.DataSetRefs.AdjustQCDataSetRef(max);
                    child.SynchronizeUnLockedProtocolDataSetRef();
                }
            }
        }

        /// <summary>
        /// Wraps around. Next from the last entry goes to 0, Previous from 0 goes to the last, and
        /// with nothing selected it starts at 0. For example, with 4 entries and entry 3 selected,
        /// Next picks 0. The view's focus moves before the selection changes.
        /// </summary>
        public bool SelectNextEntry(FocusNavigationDirection direction)
        {
            if (this.Model.Worklist.Count == 0)
            {
                return false;
            }
            this.View.FocusFirstSelected();

            int index;
            if (this.Model.Worklist.SelectedEntryIndex == -1 && this.Model.Worklist.Count > 0)
            {
                index = 0;
            }
            else if (direction == FocusNavigationDirection.Next)
            {
                index = this.Model.Worklist.SelectedEntryIndex == this.Model.Worklist.Count - 1 ? 0 : this.Model.Worklist.SelectedEntryIndex + 1;
            }
            else
            {
                index = this.Model.Worklist.SelectedEntryIndex == 0 ? this.Model.Worklist.Count - 1 : this.Model.Worklist.SelectedEntryIndex - 1;
            }
            return CommonExtensionMethods.SelectEntries(this.Model.Worklist, this.Model.Worklist.SelectedEntries, new List<WorklistEntry> { this.Model.Worklist[index] }, false);
        }

        /// <summary>
        /// Values used as "not set": empty index text, child index -1 and popup point (-1, -1).
        /// </summary>
        public void ResetContextMenuMembers()
        {
            this.UserDisplayableDataSetIndex = string.Empty;
            this.CompositeChildIndex = -1;
            this.ContextMenuPopupPoint = new Point(-1, -1);
            this.OnChanged();
        }

        internal void UpdateGroupHighlight()
        {
            WorklistEntry selectedEntry = this.Model.Worklist[0];
            switch (selectedEntry.ContainerType)
            {
                case ContainerType.WKML:
                    int childCount = selectedEntry.Children.Count;
                    break;
                case ContainerType.WKMP:
                    childCount = selectedEntry.Children.Count;
                    break;
                case ContainerType.None:
                    break;
            }
        }

        /// <summary>
        /// The getter returns the stored entry only when exactly one exists. The setter clears the
        /// store and copies the given entry into a newly added slot, so null just empties it.
        /// </summary>
        public WorklistEntry CascadedValuesStore
        {
            get
            {
                if (this._CascadedValuesStore.Worklist.Count != 1)
                {
                    return null;
                }
                return this._CascadedValuesStore.Worklist[0];
            }
            set
            {
                this._CascadedValuesStore.Worklist.Clear();
                if (value != null)
                {
                    value.CopyTo(this._CascadedValuesStore.Worklist.AddNew());
                }
            }
        }

        #region INotifyPropertyChanged メンバ

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public void OnChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Does nothing unless the worklist has one entry with children, the target wrapper is not
        /// null and differs from the previous one, and a child with the wrapper's RelatedUniqueID
        /// exists. The change is made by running an action through Model.Execute, which receives
        /// the new child index and the previously selected child.
        /// </summary>
        public void SelectDataSet(QCReportEntryWrapper preSelectedEntryWrapper, QCReportEntryWrapper entryWrapper)
        {

            if (this.Model.Worklist.Count != 1)
            {
                return;
            }
            if (this.Model.Worklist[0].Children == null)
            {
                return;
            }
            if (entryWrapper == null)
            {
                return;
            }

            if (System.Object.ReferenceEquals(preSelectedEntryWrapper, entryWrapper))
            {
                return;
            }

            int index = this.Model.Worklist[0].Children.FirstIndex(e => e.UniqueId == entryWrapper.RelatedUniqueID);

            if (0 > index)
            {
                return;
            }

            WorklistEntry preSelectedEntry = null;

            // A negative result means no child is selected, so the action receives null as the
            // previous entry.
            int preSelectedChildIndex = CommonUtilities.GetSelectedChildIndex(this.Model);

            if (0 <= preSelectedChildIndex)
            {
                preSelectedEntry = this.Model.Worklist[0].Children[preSelectedChildIndex];
            }

            QCSelectDataSetAction selectAction = new QCSelectDataSetAction(index, preSelectedEntry);
            this.Model.Execute(selectAction);

        }

        /// <summary>
        /// Re-applies the current SelectedDataSet after sorting. Passing null as the previous
        /// wrapper gets past the same-object check in SelectDataSet.
        /// </summary>
        internal void SortWorkList()
        {
            if (_QCInputList.Count > 0)
            {
                _QCInputList.Sort();
                SelectDataSet(null, SelectedDataSet);
                SetWorklistSelectedItem();
                CommonExtensionMethods.PerformChange(this.Model);
            }
        }
        /// <summary>
        /// Like SortWorkList, but after sorting it moves the selection to the first wrapper, both
        /// in the model and in the input selection list.
        /// </summary>
        internal void SortWorkListAndSelectFirst()
        {
            if (_QCInputList.Count > 0)
            {
                _QCInputList.Sort();
                SelectDataSet(null, _QCInputList[0]);
                QCInputList.SelectedList.Clear();
                QCInputList.AddSelectedList(_QCInputList[0]);
                SetWorklistSelectedItem();
                CommonExtensionMethods.PerformChange(this.Model);
            }
        }

        #endregion

        /// <summary>
        /// Pushes the input list's selection into the grid, selecting and scrolling to each wrapper
        /// in turn so the last one ends up in view.
        /// </summary>
        public void SetWorklistSelectedItem()
        {
            List<QCReportEntryWrapper> selectedInputList = QCInputList.SelectedList;

            if (selectedInputList.Count > 0)
            {
                // Ordered by the index text read as a number, so "10" and "2" become "2", "10".
                // The sorted order is written back into the same list.
                var tempSelectedInputList = selectedInputList.OrderBy(s => Convert.ToInt32(s.IndexString)).ToList();
                selectedInputList.Clear();
                selectedInputList.AddRange(tempSelectedInputList);
                for (int inputListIndex = 0; inputListIndex < selectedInputList.Count; inputListIndex++)
                {
                    QCReportEntryWrapper selectItem = selectedInputList[inputListIndex];
                    View.AnalysisListGrid.SelectItem(selectItem);
                    View.AnalysisListGrid.ScrollIntoView(selectItem);
                }
            }

        }

        /// <summary>
        /// Finds the first selected child of the single parent. If the input selection already
        /// holds its wrapper, nothing changes. Otherwise the wrapper at the child's position is
        /// taken as its match, so the input list order must follow the child order.
        /// </summary>
        private void CheckWorklistSelectedItem()
        {
            if (this.Model.Worklist.Count != 1)
            {
                return;
            }
            if (this.Model.Worklist[0].Children == null)
            {
                return;
            }

            WorklistEntry selectedEntry = null;

            foreach (WorklistEntry entry in this.Model.Worklist[0].Children)
            {
                if (entry.IsSelected)
                {
                    selectedEntry = entry;
                    break;
                }
            }

            if (selectedEntry == null)
            {
                return;
            }

            List<QCReportEntryWrapper> selectedInputList = QCInputList.SelectedList;
            QCReportEntryWrapper currentSelectedEntryItem = selectedInputList.Find(e => e.RelatedUniqueID == selectedEntry.UniqueId);

            if (currentSelectedEntryItem == null)
            {
                QCInputList.SelectedList.Clear();
                var index = this.Model.Worklist[0].Children.SelectedEntryIndex;
                // If the child's position is past the end of the wrapper list, the input selection
                // stays empty.
                if (index >= _QCInputList.Count)
                {
                    return;
                }
                SelectedDataSet = _QCInputList[index];
                _SelectDataSetAlreadyChanged = true;
                QCInputList.AddSelectedList(_QCInputList[index]);
                ((System.Windows.Controls.Primitives.MultiSelector)View.AnalysisListGrid).UnselectAll();
                // The grid selection was cleared just before this, so only the new wrapper ends up
                // selected.
                SetWorklistSelectedItem();
            }

        }
    }
}
