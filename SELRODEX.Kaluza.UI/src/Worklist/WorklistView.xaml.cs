namespace SELRODEX.Kaluza.UI.Worklist
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using Entities;
    using Microsoft.Windows.Controls;
    using Model;
    using Common;
    using Core;
    using SELRODEX.Kaluza.UI.Common.DragDropUtilities;

    using System.Windows.Threading;

    using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
    using DataGridCellInfo = Microsoft.Windows.Controls.DataGridCellInfo;
    using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

    /// <summary>
    /// Interaction logic for WorklistView.xaml
    /// </summary>
    public partial class WorklistView : BaseView
    {
        private bool Synching;

        /// <summary>
        /// -1 means no edit is armed. Otherwise this holds the row index where a press landed and
        /// that may open the editor on release.
        /// </summary>
        private int EditRowIndex = -1;

        /// <summary>
        /// The field starts at 0, not -1. Until the first successful FocusCell, each generator
        /// status change tries to focus row 0.
        /// </summary>
        private int WorklistIndexToFocus;

        public WorklistView()
        {
            this.InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Gets the AnalysisModel.
        /// </summary>
        public new AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }

        /// <summary>
        /// Gets the Presenter.
        /// </summary>
        public new WorklistPresenter Presenter
        {
            get { return (WorklistPresenter)base.Presenter; }
        }

        /// <summary>
        /// Gets the analysis list grid.
        /// </summary>
        public WorklistDataGrid AnalysisListGrid
        {
            get { return this.dgAnalysisList; }
        }

        #endregion // Properties

        #region Event Handlers

        /// <summary>
        /// Define the logical view's behavior with respect to its presenter and Model.
        /// </summary>
        protected override void OnLinked(EventArgs e)
        {
            // The view is its own DataContext, so bindings in XAML such as
            // Presenter.ObservableWorklist go through the view's properties.
            DataContext = this;

            WorklistCommands.AddLocalBindings(this);

            // This subscription is removed again in OnUnlinked. If the two calls do not stay
            // paired, the handler would keep firing after unlink.
            this.dgAnalysisList.ItemContainerGenerator.StatusChanged += this.ItemContainerGeneratorStatusChanged;

            base.OnLinked(e);
        }

        /// <summary>
        /// Breaks the logical view's behavior with respect to its presenter and Model.
        /// </summary>
        protected override void OnUnlinked(EventArgs e)
        {
            base.OnUnlinked(e);

            WorklistCommands.RemoveLocalBindings(this);

            this.dgAnalysisList.ItemContainerGenerator.StatusChanged -= this.ItemContainerGeneratorStatusChanged;
        }

        /// <summary>
        /// Called when [model changed].
        /// </summary>
        /// <param name="e">The <see cref="SELRODEX.Kaluza.Core.ModelChangedEventArgs"/> instance containing the event data.</param>
        protected override void ModelChanged(ModelChangedEventArgs e)
        {
            // Raised while grid selection is pushed from the model, so GridSelectionChanged
            // ignores the SelectionChanged events that SelectItem and UnselectItem fire and does
            // not write them back into the model. The finally block clears it again even when an
            // update throws.
            this.Synching = true;

            // IDataErrorInfo is not notified of changes in child items.
            // Thus we need to refresh the worklist error interface.
            Presenter.ObservableWorklist.Update();
            try
            {
                int firstSelectedIndex = -1;
                int i = 0;
                foreach (WorklistEntryWrapper wrapper in Presenter.ObservableWorklist)
                {
                    // Wrappers get 1-based numbers, so the first entry is numbered 1 while its
                    // model index is 0.
                    wrapper.Update(i + 1);
                    // The wrapper at position i is read against Model.Worklist[i], so this loop
                    // relies on ObservableWorklist having the same order and count as
                    // Model.Worklist.
                    if (Model.Worklist[i].IsSelected)
                    {
                        this.dgAnalysisList.SelectItem(wrapper);
                        // Only the lowest selected index is kept, because the view scrolls to and
                        // focuses the first selected row.
                        firstSelectedIndex = (firstSelectedIndex == -1) ? i : firstSelectedIndex;
                    }
                    else
                    {
                        this.dgAnalysisList.UnselectItem(wrapper);
                    }

                    i++;
                }

                if (firstSelectedIndex != -1)
                {
                    var row = this.dgAnalysisList.ItemContainerGenerator.ContainerFromIndex(firstSelectedIndex) as DataGridRow;
                    // Rows are virtualized, so a container can be missing for an off-screen item.
                    // Scrolling is requested only when the row has no container or is hidden, so a
                    // visible selection does not make the grid jump.
                    if (row == null || !row.IsVisible)
                    {
                        this.dgAnalysisList.ScrollIntoView(Presenter.ObservableWorklist[firstSelectedIndex]);
                    }
                }

                // If nothing in the application has focus, focus is put back on the first selected
                // entry so keyboard navigation keeps working.
                if (Keyboard.FocusedElement == null)
                {
                    this.FocusFirstSelected();
                }
                else if (this.dgAnalysisList.IsKeyboardFocusWithin)
                {
                    var focusedCell = Keyboard.FocusedElement as DataGridCell;
                    if (focusedCell != null && focusedCell.IsVisible)
                    {
                        // Worklist entry selection occurrence may be propagated to the Worklist DataGrid
                        // which pushes focus from the selected worklist entry cell onto an arbitrary
                        // cell in its first row, due to its algorithm. This may disturb the user. To
                        // preclude this ill effect selection occurrences originated in the Worklist
                        // DataGrid must be blocked.
                        var wrapper = focusedCell.DataContext as WorklistEntryWrapper;
                        // Focus is moved only when the focused cell's entry is no longer selected.
                        // A focused cell on an entry that is still selected is left alone.
                        if (!wrapper.Entry.IsSelected)
                        {
                            this.FocusFirstSelected();
                        }
                    }
                }
            }
            finally
            {
                this.Synching = false;
            }

            base.ModelChanged(e);
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            // The tool is created once. Reloading the view, for example after re-parenting, keeps
            // the existing DragAndDropTool.
            if (!(Tool is DragAndDropTool))
            {
                if (IsLoaded)
                {
                    Tool = new DragAndDropTool(this);
                }
            }
        }

        private void GridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the grid is still being built, so it is ignored
            // until the grid is loaded.
            if (!this.dgAnalysisList.IsLoaded)
            {
                return;
            }

            if (this.Synching)
            {
                return;
            }

            if (Presenter.ObservableWorklist.SourceCollection == null)
            {
                // This method is reportedly called before the Presenter has completed attaching to the Model.
                // To avoid exception we simply ignore this event.
                return;
            }

            // The selection is passed to the model through a synchronous dispatcher call at Normal
            // priority. Both lists are filtered against the current worklist inside that call.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                Func<IList, List<WorklistEntry>> getWorklistEntries = (list) =>
                    {
                        List<WorklistEntry> entries = new List<WorklistEntry>();
                        foreach(object item in list)
                        {
                            WorklistEntryWrapper wrapper = item as WorklistEntryWrapper;
                            // Items that are not wrappers, or that are no longer in the worklist,
                            // are skipped, so entries removed from the list are never pushed to
                            // the model.
                            if(wrapper != null && Presenter.ObservableWorklist.Contains(wrapper))
                            {
                                entries.Add(wrapper.Entry);
                            }
                        }
                        return entries;
                    };

                List<WorklistEntry> addedEntries = getWorklistEntries(e.AddedItems);
                List<WorklistEntry> removedEntries = getWorklistEntries(e.RemovedItems);

                // When every selected entry is removed and nothing is added, the model is told to
                // clear the previous selection. Otherwise the change is applied as a delta. For
                // example, with 3 entries selected, 3 removed and 0 added, clearPrevious is true.
                bool clearPrevious = (removedEntries.Count == Model.Worklist.SelectedEntryCount) && (addedEntries.Count == 0);

                Model.Worklist.SelectEntries(removedEntries, addedEntries, clearPrevious);
            }));
        }

        private void GridContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!this.dgAnalysisList.IsLoaded)
            {
                return;
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.SetPresenterContextMenuMembers(Mouse.GetPosition(this));
                }));
        }

        internal void ResetPresenterContextMenuMembers()
        {
            this.ctxSaveAsCompensation.Command = ApplicationCommands.SaveAs;
            this.ctxSaveAsCompensation.CommandParameter = ApplicationMenuParameter.Compensation;

            Presenter.ResetContextMenuMembers();
        }

        internal void SetPresenterContextMenuMembers(Point mousePosition)
        {
            // Every opening starts from the default menu state. Child-specific values are set only
            // when all of the conditions below hold.
            this.ResetPresenterContextMenuMembers();

            Presenter.ContextMenuPopupPoint = mousePosition;

            // Child-level targeting is used only when exactly one entry is selected. With several
            // selected entries the menu acts on the selection as a whole.
            if (Model.Worklist.SelectedEntryCount == 1)
            {
                HitTestResult result = VisualTreeHelper.HitTest(this, Presenter.ContextMenuPopupPoint);
                if (result != null)
                {
                    DataGridCell cell = VisualTreeUtilities.FindVisualParent<DataGridCell>(result.VisualHit);
                    // Only the Index and Data Set columns of composite or compensation rows list
                    // their child items, so other cells never set a child index.
                    if (IsCompositeOrCompensationCell(cell) &&
                        IsIndexOrDataColumn(cell.Column.DisplayIndex))
                    {
                        TextBlock textBlock = result.VisualHit as TextBlock;
                        if (textBlock != null)
                        {
                            // Only "Index" and "Data Set" cells of Composites and Compensations respond to clicks on child items.
                            ItemsControl itemsControl = VisualTreeUtilities.FindVisualParent<ItemsControl>(result.VisualHit);
                            if (itemsControl != null)
                            {
                                DependencyObject container = itemsControl.ItemContainerGenerator.ContainerFromItem(textBlock.DataContext);
                                if (container != null)
                                {
                                    // IndexFromContainer returns -1 when the container does not
                                    // belong to this ItemsControl. In that case the defaults from
                                    // the reset stay in place.
                                    Presenter.CompositeChildIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                                    if (Presenter.CompositeChildIndex != -1)
                                    {
                                        WorklistEntryWrapper wrapper = (WorklistEntryWrapper)textBlock.DataContext;
                                        Presenter.UserDisplayableDataSetIndex = wrapper.IndexString;
                                        Presenter.HighlightedChildEntry = textBlock.DataContext as WorklistEntryWrapper;

                                        // Points "Save As Compensation" at the highlighted child
                                        // instead of the whole selected entry.
                                        // ResetPresenterContextMenuMembers restores SaveAs when
                                        // the menu closes.
                                        this.ctxSaveAsCompensation.Command = WorklistCommands.SaveCompensationFromSelectedChild;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Notifies listeners once, after all presenter members have been set or reset.
            Presenter.OnChanged();
        }

        private static bool IsCompositeOrCompensationCell(DataGridCell cell)
        {
            if (cell == null)
            {
                return false;
            }

            // Assumes every cell's DataContext is a WorklistEntryWrapper, so the cast throws if a
            // cell carries anything else.
            WorklistEntryWrapper wrapper = (WorklistEntryWrapper)cell.DataContext;

            return (wrapper.Entry.IsComposite() || wrapper.Entry.IsCompensation());
        }

        private static bool IsIndexOrDataColumn(int columnIndex)
        {
            return ((columnIndex == WorklistPresenter.IndexColumnIndex) ||
                (columnIndex == WorklistPresenter.DataColumnIndex));
        }

        private void GridContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // While a label editor is open it depends on the presenter's child index and popup
            // point, so the context state is kept until editing ends.
            if (!this.IsEditingDataSetLabel)
            {
                this.ResetPresenterContextMenuMembers();
            }
        }

        private void GridRowToolTipOpening(object sender, ToolTipEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            WorklistEntryWrapper wrapper = row.DataContext as WorklistEntryWrapper;
            row.ToolTip = (wrapper == null) ? null : wrapper.ToolTip;
        }

        private void HeaderTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            textBlock.AdjustTextBlockToolTip();
        }

        private void GridGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Mouse driven focus change can disturb user when the clicked cell is not selected.
            // It causes all cells in the list to be deselected and the clicked row to be selected.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            // While the user is editing a data set label and a "Analyse This" command is issued (from
            // worklist selection change presumably) User Mgnt session ends. In that case the Worklist
            // DataGrid is defocused. This focus shift must be ignored.
            DependencyObject oldKeyboardFocusElement = e.OldFocus as DependencyObject;
            // A null OldFocus means focus came from outside WPF input, such as a session ending
            // during label editing. That shift is ignored.
            if (oldKeyboardFocusElement == null)
            {
                return;
            }

            WorklistDataGrid dataGrid = VisualTreeUtilities.FindVisualParent<WorklistDataGrid>(oldKeyboardFocusElement);
            // Focus that came from outside the worklist grid is redirected to the first selected
            // entry. Focus that moves within the grid is left where it is.
            if (dataGrid == null)
            {
                this.FocusFirstSelected();
            }
        }

        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // A value of -1 means no focus request is pending. FocusFirstSelected sets a real
            // index when the row container did not exist yet, and this handler retries once the
            // generator produces containers.
            if (this.WorklistIndexToFocus == -1)
            {
                return;
            }

            FocusCell(this.WorklistIndexToFocus, WorklistPresenter.IndexColumnIndex);
        }

        public void FocusFirstSelected()
        {
            if (Model.Worklist.SelectedEntryCount == 0)
            {
                return;
            }

            // FocusCell fails when the row is virtualized and has no container yet. The index is
            // then stored so the ItemContainerGenerator status handler can retry it later.
            if (!FocusCell(Model.Worklist.SelectedEntryIndex, WorklistPresenter.IndexColumnIndex))
            {
                WorklistIndexToFocus = Model.Worklist.SelectedEntryIndex;
            }
        }

        private bool FocusCell(int row, int col)
        {
            DataGridRow rowObject = this.dgAnalysisList.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (rowObject != null)
            {
                // Cells are reached through the row's inner ItemsControl, whose containers are
                // indexed by column position.
                ItemsControl itemsControl = VisualTreeUtilities.FindVisualChild<ItemsControl>(rowObject);
                if (itemsControl != null)
                {
                    DataGridCell cellObject = itemsControl.ItemContainerGenerator.ContainerFromIndex(col) as DataGridCell;
                    if (cellObject != null)
                    {
                        // Keyboard focus is lost by the Analysis List after selecting tens or hundreds
                        // of worklist entries. This seems to be a bug in controls set. As a workaround
                        // cells of the first row are illuminated. The recently extended Worklist then
                        // attempts to return focus to the first selected entry, what is undesirable.
                        // To preclude this ill effect the focus return is skipped when the first selected
                        // entry already has focus.
                        DataGridCell keyboardFocusCellObject = Keyboard.FocusedElement as DataGridCell;
                        DataGridRow keyboardFocusRowObject = VisualTreeUtilities.FindVisualParent<DataGridRow>(keyboardFocusCellObject);
                        // If the row already holds keyboard focus, focus is not taken again. The
                        // pending request is still cleared, and the call counts as a success.
                        if (keyboardFocusRowObject != null && this.dgAnalysisList.ItemContainerGenerator.IndexFromContainer(keyboardFocusRowObject) == row)
                        {
                            this.WorklistIndexToFocus = -1;
                            return true;
                        }

                        cellObject.Focus();  // Worklist DataGrid selects this cell.
                        // The selection anchor is set to the focused cell so that a following
                        // Shift-based extension starts from this entry.
                        this.dgAnalysisList.SetSelectionAnchor(new DataGridCellInfo(cellObject));
                        // The pending request is cleared on every successful focus, so the status
                        // handler stops retrying.
                        this.WorklistIndexToFocus = -1;

                        return true;
                    }
                }
            }

            return false;
        }

        #endregion // Event Handlers

        #region DragDropManager Support Services

        /// <summary>
        /// Gets the DragAndDropTool for the Worklist.
        /// </summary>
        private DragAndDropTool DragAndDropTool
        {
            get
            {
                // Returns null when Tool is something else. All the drag and drop members below
                // then throw NullReferenceException, so they are valid only after ViewLoaded has
                // installed the tool.
                return Tool as DragAndDropTool;
            }
        }

        /// <summary>
        /// Gets a value that defines where in-transit visual feedback is attached.
        /// </summary>
        public UIElement AdornerLayerSource
        {
            get { return this.DragAndDropTool.AdornerLayerSource; }
        }

        /// <summary>
        /// Indicates whether the specified data is valid for data dragged into the target.
        /// </summary>
        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            return this.DragAndDropTool.IsValidDragData(info);
        }

        /// <summary>
        /// Gets a value that defines the visual representation of dragged data provided to the application.
        /// </summary>
        public Visual DragVisualFeedback
        {
            get { return this.DragAndDropTool.DragVisualFeedback; }
        }

        /// <summary>
        /// Gets a value that defines the visual representation of dropped data provided to the application.
        /// </summary>
        public Visual DropVisualFeedback
        {
            get { return this.DragAndDropTool.DropVisualFeedback; }
        }

        /// <summary>
        /// Gets a value that defines the relative position of the in-transit visual feedback
        /// provided to the application in response to a drag operation over a target.
        /// </summary>
        public Point DragVisualLocation
        {
            get { return this.DragAndDropTool.DragVisualLocation; }
        }

        /// <summary>
        /// Gets a value that defines the relative position of the in-transit visual feedback
        /// provided to the application in response to a drop operation over a target.
        /// </summary>
        public Point DropVisualLocation
        {
            get { return this.DragAndDropTool.DropVisualLocation; }
        }

        /// <summary>
        /// Processes the drag enter.
        /// </summary>
        /// <param name="info">The drag info.</param>
        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            this.DragAndDropTool.OnDragEnter(info);
        }

        /// <summary>
        /// Processes the drag leave.
        /// </summary>
        /// <param name="info">The drag info.</param>
        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            this.DragAndDropTool.OnDragLeave(info);
        }

        /// <summary>
        /// Processes the completion of a drop operation.
        /// </summary>
        /// <param name="info">The drag info.</param>
        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            this.DragAndDropTool.OnDropCompleted(info);
        }

        /// <summary>
        /// Defines a drop target-specific message loop.
        /// </summary>
        /// <remarks>
        /// WARNING: This method may cause a re-entrancy event. The
        /// reentrancy is when a result of the this method ends
        /// up calling back into the method. This doc block is an 
        /// indicator to future maintainers NOT to introduce a 
        /// recursive call.
        /// </remarks>
        /// <param name="info">The drag info.</param>
        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            this.DragAndDropTool.OutsideWorklistDropTargetMessageLoop(info);
        }

        /// <summary>
        /// Requests the user for permission to paste as many items as possible from the clipboard
        /// up to the allowed maximum.
        /// </summary>
        /// <returns>True if the method should paste as many items as possible from the clipboard. Otherwise, false.</returns>
        public static bool ContinuePasteOnOverflow()
        {
            string strMessage = string.Format(
                 CultureInfo.CurrentCulture,
                 Properties.Resources.Worklist_Error_PasteReachedLimit,
                 Worklist.GetMaximumCount(0));

            MessageBoxResult result = ThemedMessageBox.Show(
                Application.Current.MainWindow,
                false,
                string.Empty,
                strMessage,
                Properties.Resources.Common_DialogTitle_WorklistMaximumReached,
                MessageBoxButton.YesNo,
                MessageBoxImage.Information,
                MessageBoxResult.Yes);

            return (result == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Requests the user for permission to open as many items as possible from the specified saveset
        /// up to the allowed maximum.
        /// </summary>
        /// <param name="containerType">The source container type.</param>
        /// <returns>True if the method should open as many items as possible from the specified container. Otherwise, false.</returns>
        public static bool ContinueOpenOnOverflow(ContainerType containerType)
        {
            string strMessage = string.Format(
                 CultureInfo.CurrentCulture,
                 Properties.Resources.Common_Error_OpenReachedLimit,
                 Worklist.GetMaximumCount(0));

            MessageBoxResult result = ThemedMessageBox.Show(
                Application.Current.MainWindow,
                false,
                string.Empty,
                strMessage,
                Properties.Resources.Common_DialogTitle_WorklistMaximumReached,
                MessageBoxButton.YesNo,
                MessageBoxImage.Information,
                MessageBoxResult.Yes);

            return (result == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Requests the user for permission to insert as many items as possible from the specified source
        /// up to the allowed maximum.
        /// </summary>
        /// <param name="containerType">The source container type.</param>
        /// <returns>True if the method should insert as many items as possible from the specified source. Otherwise, false.</returns>
        public static bool ContinueInsertIntoCompositeOnOverflow(ContainerType containerType)
        {
            var ownerWindow = Application.Current.MainWindow;
            bool allowDontAskPrompt = false;
            var warningText = string.Empty;
            // Composite inserts report the composite maximum, and both the message and the title
            // name the source container type.
            var warningMessage = string.Format(CultureInfo.CurrentCulture, 
                                               Properties.Resources.Worklist_Error_CompositeLimitReached,
                                               Worklist.GetMaximumCount(1),
                                               containerType.Description());
            var title = string.Format(CultureInfo.CurrentCulture,
                                      Properties.Resources.Worklist_DialogTitle_ContainerLimitReached,
                                      containerType.Description());
            var buttons = MessageBoxButton.YesNo;
            var icon = MessageBoxImage.Information;
            var defaultResult = MessageBoxResult.Yes;

            MessageBoxResult result = ThemedMessageBox.Show(ownerWindow, allowDontAskPrompt,
                                                            warningText, warningMessage, title,
                                                            buttons, icon, defaultResult);

            return (result == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Reports errors that occurred while opening files.
        /// </summary>
        /// <param name="exception">The exception to report.</param>
        public static void DisplayFileOpenErrors(Exception exception)
        {
            // Errors are only logged and reported. No dialog is shown here.
            KaluzaExceptionLogger.ReportException(exception);
        }

        #endregion // DragDropManager Support Services

        #region Editing Services

        /// <summary>
        /// Gets or sets a flag indicating that the user is editing a data set label. Affects worklist context
        /// menu manipulations.
        /// </summary>
        public bool IsEditingDataSetLabel
        {
            // This is set only from code behind. While it is true, mouse handling and context menu
            // reset are skipped so that an open editor is not disturbed.
            get;
            
            // It makes no sense to provide data binding for this property because only
            // code behind manipulates it.
            
            internal set;
        }

        /// <summary>
        /// Gets a value indicating whether a data set label or a formula can be edited.
        /// </summary>
        public bool CanEditSelectedDataSetLabelFormula
        {
            get { return (Model.Worklist.SelectedEntryCount != 0); }
        }

        /// <summary>
        /// Enables editing a data set label or a formula of the selected worklist entry.
        /// </summary>
        public void EditSelectedDataSetLabelFormula()
        {
            if (Model.Worklist.SelectedEntryCount == 0)
            {
                return;
            }

            int targetRowIndex = Model.Worklist.SelectedEntryIndex;
            // By default the child index recorded when the context menu last opened is used.
            // SetPresenterContextMenuMembers updates it before the editor is created.
            int targetChildIndex = this.Presenter.CompositeChildIndex;

            // With several entries selected, SelectedEntryIndex may not be the row that was
            // clicked, so the row under the context menu point is used.
            if (Model.Worklist.SelectedEntryCount > 1)
            {
                HitTestResult result = VisualTreeHelper.HitTest(this, this.Presenter.ContextMenuPopupPoint);
                if (result != null)
                {
                    var row = VisualTreeUtilities.FindVisualParent<DataGridRow>(result.VisualHit);
                    if (row != null)
                    {
                        // If the hit is not inside a row, the first selected index is used
                        // instead.
                        targetRowIndex = row.GetIndex();
                    }

                    // Worklist entries ignore child clicks. Every other container type resolves
                    // which child label was hit.
                    if (Model.Worklist[targetRowIndex].ContainerType != ContainerType.Worklist)
                    {
                        // Only Worklist does not respond to clicks on its child items.
                        TextBlock textBlock = result.VisualHit as TextBlock;
                        if (textBlock != null)
                        {
                            ItemsControl itemsControl = VisualTreeUtilities.FindVisualParent<ItemsControl>(result.VisualHit);
                            if (itemsControl != null)
                            {
                                DependencyObject container = itemsControl.ItemContainerGenerator.ContainerFromItem(textBlock.DataContext);
                                if (container != null)
                                {
                                    targetChildIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                                }
                            }
                        }
                    }
                }
            }

            // Returns null when the row is virtualized. No editor is opened then.
            DataGridCell dataGridCellObject = this.GetCellForDataSetLabel(targetRowIndex);
            if (dataGridCellObject != null)
            {
                WorklistEditorContext editorContext = new WorklistEditorContext(this, this.Model.Worklist[targetRowIndex],
                    dataGridCellObject, targetChildIndex);
                editorContext.CreateEditor();
            }
        }

        private DataGridCell GetCellForDataSetLabel(int index)
        {
            DataGridRow rowObject = this.dgAnalysisList.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (rowObject != null)
            {
                ItemsControl itemsControl = VisualTreeUtilities.FindVisualChild<ItemsControl>(rowObject);
                if (itemsControl != null)
                {
                    // The cell is looked up by DataColumnIndex as a container position. This
                    // assumes display order matches the column position.
                    return itemsControl.ItemContainerGenerator.ContainerFromIndex(WorklistPresenter.DataColumnIndex) as DataGridCell;
                }
            }

            return null;
        }

        #endregion // Editing Services

        #region Data set label in-place editor activation with in/out left mouse button click.

        /// <summary>
        /// Handles the left mouse button push events.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // While the label editor is open, clicks belong to the editor and must not arm another
            // edit.
            if (!this.IsEditingDataSetLabel)
            {
                this.DoMouseLeftButtonDown(e.GetPosition(this));
            }
        }

        internal void DoMouseLeftButtonDown(Point mousePosition)
        {
            int rowIndex = this.RowIndexFromMousePosition(mousePosition, WorklistPresenter.DataColumnIndex);
            // A click arms editing only on the Data column of an entry that is already selected,
            // with exactly one entry selected. The first click selects the entry, and a later
            // click on it edits.
            if (rowIndex < 0 || !this.Model.Worklist[rowIndex].IsSelected || this.Model.Worklist.SelectedEntryCount > 1)
            {
                this.EditRowIndex = -1;
            }
            else
            {
                this.EditRowIndex = rowIndex;
            }
        }

        private int RowIndexFromMousePosition(Point mousePosition, int columnIndex)
        {
            DataGridCell cell = this.CellFromMousePosition(mousePosition);
            // A click on any column other than the requested one is treated as a miss, returning
            // -1.
            if (cell == null || cell.Column.DisplayIndex != columnIndex)
            {
                return -1;
            }

            var row = VisualTreeUtilities.FindVisualParent<DataGridRow>(cell);
            if (row == null)
            {
                return -1;
            }

            return row.GetIndex();
        }

        private DataGridCell CellFromMousePosition(Point mousePosition)
        {
            HitTestResult result = VisualTreeHelper.HitTest(this, mousePosition);
            if (result == null)
            {
                return null;
            }

            return VisualTreeUtilities.FindVisualParent<DataGridCell>(result.VisualHit);
        }

        /// <summary>
        /// Handles the mouse move preview events.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (!this.IsEditingDataSetLabel)
            {
                this.DoMouseMove(e.GetPosition(this), e.LeftButton);
            }
        }

        internal void DoMouseMove(Point mousePosition, MouseButtonState leftButtonState)
        {
            if (leftButtonState == MouseButtonState.Pressed)
            {
                int rowIndex = this.RowIndexFromMousePosition(mousePosition, WorklistPresenter.DataColumnIndex);
                // Dragging off the armed row cancels the edit, so a drag that starts on a label
                // never opens the editor.
                if (rowIndex != this.EditRowIndex)
                {
                    this.EditRowIndex = -1;
                }
            }
        }

        /// <summary>
        /// Handles the left mouse button pop preview events.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (!this.IsEditingDataSetLabel
                && this.DoMouseLeftButtonUp(e.GetPosition(this), e.ClickCount))
            {
                // There is no point in letting this mouse event to be handled by the
                // multi selection logic further.
                e.Handled = true;
            }
        }

        internal bool DoMouseLeftButtonUp(Point mousePosition, int clickCount)
        {
            bool isHandled = false;
            // Double clicks and higher click counts never open the editor. The armed row is still
            // cleared below.
            if (clickCount == 1)
            {
                int rowIndex = this.RowIndexFromMousePosition(mousePosition, WorklistPresenter.DataColumnIndex);
                if (this.EditRowIndex >= 0 && rowIndex == this.EditRowIndex)
                {
                    // The presenter's context state is refreshed from the click point first,
                    // because EditSelectedDataSetLabelFormula reads the child index and popup
                    // point from it.
                    this.SetPresenterContextMenuMembers(mousePosition);
                    this.EditSelectedDataSetLabelFormula();
                    isHandled = true;
                }
            }

            // Every release disarms, so each edit needs a fresh press and release on the same row.
            this.EditRowIndex = -1;
            return isHandled;
        }

        /// <summary>
        /// Handles the mouse leave events.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.DoMouseLeave();
        }

        internal void DoMouseLeave()
        {
            // Leaving the view cancels an armed edit, so a release outside the view cannot open
            // the editor.
            this.EditRowIndex = -1;
        }

        #endregion // Data set label in-place editor activation with in/out left mouse button click.
   }

    /// <summary>
    /// Class that implements the StyleSelector virtual class.
    /// </summary>
    public class RowStyleSelector : StyleSelector
    {
        /// <summary>
        /// Selects the row style for composite, compensation or plain worklist entries.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style = null;
            WorklistEntryWrapper wrapper = item as WorklistEntryWrapper;
            FrameworkElement element = container as FrameworkElement;

            try
            {
                // Composite and compensation rows get their own style, which is based on the plain
                // row style and so keeps the tooltip handler. A null item or container throws
                // NullReferenceException here, because only ObjectDisposedException is caught.
                if (wrapper.Entry.IsComposite() || wrapper.Entry.IsCompensation())
                {
                    style = element.FindResource("st_DataGridRow_CompositeAndCompensation") as Style;
                }
                else
                {
                    style = element.FindResource("st_DataGridRow") as Style;
                }
            }
            catch (ObjectDisposedException)
            {
                // If resource lookup fails with ObjectDisposedException, the container keeps its
                // current style.
                style = element.Style;
            }

            return style;
        }
    }

    /// <summary>
    /// Special converter that determines whether a granular element of worklist hierarchy is a context
    /// menu target.
    /// </summary>
    public class IsCompositeChildContextMenuTargetConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns true if the comparison succeeds.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            WorklistEntryWrapper compositeChildWrapper = values[0] as WorklistEntryWrapper;
            WorklistEntryWrapper highlightedWrapper = values[1] as WorklistEntryWrapper;
            // Entries are compared by reference, so a child is the target only when it wraps the
            // same entry instance as the highlighted wrapper.
            return ((compositeChildWrapper != null && highlightedWrapper != null) && (compositeChildWrapper.Entry == highlightedWrapper.Entry));
        }

        /// <summary>
        /// Should never be called. Method to satisfy the interface.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Special converter that determines whether a granular element of worklist hierarchy
    /// can be replaced with a four state image.
    /// </summary>
    public class IsCellReplacementTargetConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns true if the column index and worklist unit denote a replaceable cell.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unset or unbound values arrive as non-int objects. They yield false instead of
            // throwing.
            if (!(values[0] is int))
            {
                return false;
            }

            if (!(values[1] is WorklistUnit))
            {
                return false;
            }

            int columnIndex = (int)values[0];
            WorklistUnit unit = (WorklistUnit)values[1];

            if (unit == WorklistUnit.DataSet && columnIndex == WorklistPresenter.DataColumnIndex)
            {
                return true;
            }

            if (unit == WorklistUnit.Protocol && columnIndex == WorklistPresenter.ProtocolColumnIndex)
            {
                return true;
            }

            // Compensation units can be replaced in both the Data and Protocol columns. DataSet
            // units only in Data, and Protocol units only in Protocol.
            if (unit == WorklistUnit.Compensation)
            {
                if (columnIndex == WorklistPresenter.DataColumnIndex || columnIndex == WorklistPresenter.ProtocolColumnIndex)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Should never be called. Method to satisfy the interface.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Special converter that determines whether a granular element of worklist hierarchy is a
    /// one bit replacement image context menu target.
    /// </summary>
    public class IsCompositeChildReplacementTargetConverter : IValueConverter
    {
        /// <summary>
        /// Returns true for compensation and analysis units.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is WorklistUnit))
            {
                return false;
            }

            return (((WorklistUnit)value) == WorklistUnit.Compensation || ((WorklistUnit)value) == WorklistUnit.Analysis);
        }

        /// <summary>
        /// Should never be called. Method to satisfy the interface.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
