/*
 * Code-behind for a WPF view that lists QC report entries in a data grid. It keeps the grid's sort
 * state and header arrows in step with the model, and it copies grid selection into the
 * presenter's selected list. It also works out which row a mouse click arms for label editing,
 * forwards drag-and-drop callbacks to a QCDragAndDropTool, and shows modal prompts. OnLinked sets
 * the DataContext and command bindings and hooks row generation, and OnUnlinked removes them.
 * ModelChanged pulls the stored sort status back in under the _Update flag, so the setter does not
 * write it back. The mouse preview handlers maintain EditRowIndex, which
 * EditSelectedDataSetLabelFormula falls back to when the presenter has no context-menu child
 * index.
 */
namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    #region Using Directives
#pragma warning disable 1591

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using Microsoft.Windows.Controls;

    using Constants = SELRODEX.Kaluza.Core.Constants;
    using Worklist = SELRODEX.Kaluza.Model.Worklist;
    using DragDropUtilities = SELRODEX.Kaluza.UI.Common.DragDropUtilities;
    using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
    using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
    using DataGridCellInfo = Microsoft.Windows.Controls.DataGridCellInfo;
  #pragma warning restore 1591

    #endregion

    /// <summary>
    /// Accepts user input and notifies its subscribers of manipulations.
    /// </summary>
    public partial class QCReportView : BaseView
    {
        #region Fields

        /// <summary>
        /// Component pack URIs of the two sort arrows, loaded once in the constructor through
        /// LoadImage and reused by the CurrentSortStatus setter for either header.
        /// </summary>
        const string upImagePath = "/Kaluza.UI;Component/Common/Images/16x16/sortUp.png";
        const string downImagePath = "/Kaluza.UI;Component/Common/Images/16x16/sortDown.png";

        /// <summary>
        /// Backing field of CurrentSortStatus; the header click handler reads it directly to choose
        /// the next state, but every write goes through the property so the images, presenter and
        /// model follow.
        /// </summary>
        SortStatus _CurrentSortStatus;
        /// <summary>
        /// Arrow images shared by both headers; either may be null when loading failed, in which
        /// case the setter simply shows no arrow.
        /// </summary>
        ImageSource _UpImageSource;
        ImageSource _DownImageSource;
        /// <summary>
        /// Row index that ItemContainerGeneratorStatusChanged tries to focus; -1 means nothing is
        /// pending, and FocusCell clears it on success. It starts at 0, so the first generator
        /// status change tries row 0.
        /// </summary>
        int WorklistIndexToFocus;
        /// <summary>
        /// True only while ModelChanged copies the sort status out of the model, so the setter
        /// updates images and presenter but does not store the same value back into the model.
        /// </summary>
        bool _Update;
        /// <summary>
        /// Row whose Data cell a mouse-down has armed for label editing, or -1. Moving off that row
        /// with the button held, leaving the view or clicking elsewhere resets it.
        /// </summary>
        int EditRowIndex = -1;
        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="QCReportView" /> class.
        /// </summary>
        public QCReportView()
        {
            // Must run first: the CurrentSortStatus setter below writes DateImage and
            // DatasetImage, elements created by the markup.
            this.InitializeComponent();

            // Runs before the arrow images are loaded; None clears both headers, so it needs
            // neither image. The setter touches presenter and model only when IsMVPLinked is true.
            this.CurrentSortStatus = SortStatus.None;

            this._UpImageSource = this.LoadImage(upImagePath);
            this._DownImageSource = this.LoadImage(downImagePath);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Model.
        /// </summary>
        public new AnalysisModel Model
        {
            // Direct cast of the base model, so a base model of any other type throws
            // InvalidCastException here instead of returning null.
            get { return (AnalysisModel)base.Model; }
        }

        /// <summary>
        /// Gets the presenter.
        /// </summary>
        /// <value>The presenter.</value>
        public QCReportPresenter Presenter
        {
            get { return (QCReportPresenter)base.Presenter; }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Called when [linked].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLinked(EventArgs e)
        {
            // Points the view's own bindings at this object, so markup can bind to properties such
            // as Model and Presenter declared here.
            this.DataContext = this;

            QCReportCommands.AddLocalBindings(this);
            // Hooked so a pending WorklistIndexToFocus is applied once row containers exist;
            // OnUnlinked removes the same handler.
            this.qcReportList.ItemContainerGenerator.StatusChanged += this.ItemContainerGeneratorStatusChanged;

            // The base call runs after bindings and the generator hook are in place.
            base.OnLinked(e);
        }

        /// <summary>
        /// Called when[unlinked].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnUnlinked(EventArgs e)
        {
            // Mirrors OnLinked in reverse order: the base unlinks first, then this view's command
            // bindings and generator hook are removed.
            base.OnUnlinked(e);

            QCReportCommands.RemoveLocalBindings(this);
            this.qcReportList.ItemContainerGenerator.StatusChanged -= this.ItemContainerGeneratorStatusChanged;
        }

        /// <summary>
        /// Respond to model change events.
        /// </summary>
        /// <param name="e">The <see cref="SELRODEX.Kaluza.Core.ModelChangedEventArgs"/> instance containing the event data.</param>
        protected override void ModelChanged(ModelChangedEventArgs e)
        {
            // An empty worklist returns before the base handler runs, so the base is not notified
            // and the current sort status and arrows are left as they were.
            if (this.Model.Worklist.Count == 0)
            { 
                return; 
            }

            base.ModelChanged(e);
            
            // never sorted, or is this a fresh worklist?
            if (this.Model.Worklist.Count == 0 || (this.Model.Worklist.Count > 0 && this.Model.Worklist[0].Children.Count == 0))
            {
                this.CurrentSortStatus = SortStatus.None;
                return;
            }

            // The flag brackets the assignment so the setter refreshes arrows and the presenter's
            // list but skips writing the value back to the model it was just read from.
            this._Update = true;
            this.CurrentSortStatus = this.Model.Analysis.Worklist.WorkListSort;
            this._Update = false;

        }

        #endregion
        /// <summary>
        /// Setting the status drives the arrows: Assay sorts show on the Date header and DataSet
        /// sorts on the Dataset header. For example, DataSetDescending clears DateImage and gives
        /// DatasetImage the down arrow. When linked, the value is also mirrored to the presenter's
        /// input list and, unless _Update is set, to the model.
        /// </summary>
        public SortStatus CurrentSortStatus
        {

            get { return this._CurrentSortStatus; }

            set
            {
                this._CurrentSortStatus = value;

                // Switches on the value just stored; a value matching none of the five cases
                // leaves both images unchanged but is still passed on below.
                switch (this.CurrentSortStatus)
                {
                    case SortStatus.AssayAscending:
                        this.DateImage.Source = this._UpImageSource;
                        this.DatasetImage.Source = null;
                        break;
                    case SortStatus.AssayDescending:
                        this.DateImage.Source = this._DownImageSource;
                        this.DatasetImage.Source = null;
                        break;
                    case SortStatus.None:
                        this.DateImage.Source = null;
                        this.DatasetImage.Source = null;
                        break;
                    case SortStatus.DataSetAscending:
                        this.DateImage.Source = null;
                        this.DatasetImage.Source = this._UpImageSource;
                        break;
                    case SortStatus.DataSetDescending:
                        this.DateImage.Source = null;
                        this.DatasetImage.Source = this._DownImageSource;
                        break;
                }
                // Before linking, or after unlinking, only the header images change.
                if (this.IsMVPLinked)
                {
                    this.Presenter.QCInputList.WorkListSortStatus = this._CurrentSortStatus;
                    
                    if (!this._Update)
                    {
                        Model.Analysis.Worklist.WorkListSort = this._CurrentSortStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Any exception while building the BitmapImage is swallowed and null is returned, so a
        /// missing resource only removes the arrow.
        /// </summary>
        private ImageSource LoadImage(string source)
        {
            ImageSource image = null;
            try { image = new BitmapImage(new Uri(source, UriKind.RelativeOrAbsolute)); }
            catch { } // no icon if fail
            return image;
        }

        /// <summary>
        /// Clicking a header cycles the sort, using the column's display index: 1 is the dataset
        /// column and 2 the assay column. Starting from AssayDescending, clicks on column 1 give
        /// DataSetAscending, then DataSetDescending, then DataSetAscending again. Any other column
        /// keeps the status but still re-sorts. Nothing happens when the presenter list or the
        /// model worklist is empty.
        /// </summary>
        private void DataGridHeader_Click(object sender, RoutedEventArgs e)
        {
            if (sender is DataGridColumnHeader && Presenter.QCInputList.Count > 0)
            {
                if (Model.Worklist.Count < 1)
                {
                    return;
                }
                DataGridColumnHeader header = sender as DataGridColumnHeader;
                switch (header.DisplayIndex)
                {
                    case 1:
                        if (this._CurrentSortStatus == SortStatus.None || this._CurrentSortStatus == SortStatus.AssayAscending || this._CurrentSortStatus == SortStatus.AssayDescending)
                        {
                            this.CurrentSortStatus = SortStatus.DataSetAscending;
                        }
                        else if (this._CurrentSortStatus == SortStatus.DataSetAscending)
                        {
                            this.CurrentSortStatus = SortStatus.DataSetDescending;
                        }
                        else if (this._CurrentSortStatus == SortStatus.DataSetDescending)
                        {
                            this.CurrentSortStatus = SortStatus.DataSetAscending;
                        }
                        break;
                    case 2:
                        if (this._CurrentSortStatus == SortStatus.None || this._CurrentSortStatus == SortStatus.DataSetAscending || this._CurrentSortStatus == SortStatus.DataSetDescending)
                        {
                            this.CurrentSortStatus = SortStatus.AssayAscending;
                        }
                        else if (this._CurrentSortStatus == SortStatus.AssayAscending)
                        {
                            this.CurrentSortStatus = SortStatus.AssayDescending;
                        }
                        else if (this._CurrentSortStatus == SortStatus.AssayDescending)
                        {
                            this.CurrentSortStatus = SortStatus.AssayAscending;
                        }
                        break;
                }
                // Runs after the setter has pushed the new status into the presenter's input list
                // when linked.
                Presenter.SortWorkList();
            }
        }

        /// <summary>
        /// Gets the worklist grid.
        /// </summary>
        public WorklistDataGrid AnalysisListGrid
        {
            // Exposes the named grid from the markup to code outside the view.
            get { return qcReportList; }
        }

        #region Drag And Drop Implementation

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            // The type check makes later Loaded events keep the existing tool instead of replacing
            // it; the drag-and-drop members below rely on this having run.
            if (!(this.Tool is QCDragAndDropTool) && IsLoaded)
            {
                this.Tool = new QCDragAndDropTool(this);
            }
        }

        /// <summary>
        /// Applies the grid's added and removed items to the presenter's selected list. If anything
        /// stays selected, the first entry in that list becomes the presenter's SelectedDataSet and
        /// its row gets keyboard focus.
        /// </summary>
        private void GridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!qcReportList.IsLoaded)
            {
                return;
            }

            if (Presenter.QCInputList == null) return;

            // A set flag swallows exactly one selection change and clears itself; nothing from
            // that event reaches the selected list or the focus logic.
            if (Presenter.SelectDataSetAlreadyChanged)
            {
                Presenter.SelectDataSetAlreadyChanged = false;
                return;
            }

            IList itemsAdded = e.AddedItems;
            IList itemsRemoved = e.RemovedItems;

            foreach (Object item in itemsAdded)
            {
                // Items are cast with as, so any item that is not a QCReportEntryWrapper is passed
                // on as null.
                Presenter.QCInputList.AddSelectedList(item as QCReportEntryWrapper);
            }

            foreach (Object item in itemsRemoved)
            {
                Presenter.QCInputList.SelectedList.Remove(item as QCReportEntryWrapper);
            }

            if (Presenter.QCInputList.SelectedList.Count > 0)
            {
                // Single and multiple selection take the same path: the first entry of the
                // selected list is made current, and SelectDataSet is told the old and new entries
                // only when they differ.
                if (Presenter.QCInputList.SelectedList.Count <= 1)
                {
                    if (Presenter.QCInputList.SelectedList[0] != Presenter.SelectedDataSet)
                    {
                        QCReportEntryWrapper oldSelectedDataSet = Presenter.SelectedDataSet;
                        Presenter.SelectedDataSet = Presenter.QCInputList.SelectedList[0];
                        Presenter.SelectDataSet(oldSelectedDataSet, Presenter.SelectedDataSet);
                    }
                }
                else
                {
                    if (Presenter.QCInputList.SelectedList[0] != Presenter.SelectedDataSet)
                    {
                        QCReportEntryWrapper oldSelectedDataSet = Presenter.SelectedDataSet;
                        Presenter.SelectedDataSet = Presenter.QCInputList.SelectedList[0];
                        Presenter.SelectDataSet(oldSelectedDataSet, Presenter.SelectedDataSet);
                    }
                }

                // IndexString is read as a 1-based row number; for example "3" focuses row 2,
                // column 0. Text that is not a number makes Convert.ToInt32 throw FormatException.
                int positionIndex = Convert.ToInt32(Presenter.SelectedDataSet.IndexString) - 1;
                this.FocusCell(positionIndex, 0);
            }
        }

        #region Context Menu

        internal void ResetPresenterContextMenuMembers()
        {
            Presenter.ResetContextMenuMembers();
        }

        /// <summary>
        /// Only a loaded grid fills the context-menu state; the pointer position is read inside the
        /// dispatched delegate, not when the event is raised.
        /// </summary>
        private void GridContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            if (!qcReportList.IsLoaded)
            {
                return;
            }
            // Dispatched to guarantee correct state of data grid before test.
            Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new Action
                    (
                    () => SetPresenterContextMenuMembers(Mouse.GetPosition(this))
                    )
                );
        }

        /// <summary>
        /// Clears the presenter's context-menu state and records the popup point. When exactly one
        /// entry is selected, the row under the pointer, in any column, becomes
        /// CompositeChildIndex. A miss (-1) leaves the reset value in place, and OnChanged then
        /// tells the presenter's listeners in either case.
        /// </summary>
        internal void SetPresenterContextMenuMembers(Point mousePosition)
        {
            ResetPresenterContextMenuMembers();
            Presenter.ContextMenuPopupPoint = mousePosition;

            if (Model.Worklist.SelectedEntryCount == 1)
            {
                HitTestResult hit = VisualTreeHelper.HitTest(this, Presenter.ContextMenuPopupPoint);
                if (hit != null)
                {
                    VisualTreeUtilities.FindVisualParent<DataGridCell>(hit.VisualHit);
                    
                    // Passing false skips the column test, so a right-click anywhere on a row
                    // counts.
                    int index = RowIndexFromMousePosition(mousePosition, QCReportPresenter.DataColumnIndex, false);
                    if (index >= 0)
                    {
                        Presenter.CompositeChildIndex = index;
                    }
                }
            }
            Presenter.OnChanged();
        }

        /// <summary>
        /// A null cell yields false; otherwise the cell's DataContext is cast directly to
        /// QCReportEntryWrapper, so a cell bound to another type throws InvalidCastException.
        /// </summary>
        private static bool IsCompositeOrCompensationCell(DataGridCell cell)
        {
            if (cell == null)
            {
                return false;
            }
            QCReportEntryWrapper item = (QCReportEntryWrapper)cell.DataContext;
            return item.Entry.IsComposite() || item.Entry.IsCompensation();
        }

        /// <summary>
        /// True only for the presenter's index column or Data column, compared by the values
        /// QCReportPresenter defines.
        /// </summary>
        private static bool IsIndexOrDataColumn(int columnIndex)
        {
            return columnIndex == QCReportPresenter.IndexColumnIndex ||
                   columnIndex == QCReportPresenter.DataColumnIndex;
        }

        /// <summary>
        /// While a label editor is open the members are kept, since EditSelectedDataSetLabelFormula
        /// reads CompositeChildIndex and ContextMenuPopupPoint after the menu closes.
        /// </summary>
        private void GridContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Don't reset if label is being edited.
            if (!IsEditingDataSetLabel)
            {
                ResetPresenterContextMenuMembers();
            }
        }
        #endregion

        #region Load parameters as rows of Grid
        /// <summary>
        /// Each row gets its tooltip lazily from its wrapper when the tooltip opens; a row bound to
        /// anything else shows none.
        /// </summary>
        private void GridRowToolTipOpening(object sender, ToolTipEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;

            QCReportEntryWrapper data = row.DataContext as QCReportEntryWrapper;
            row.ToolTip = data == null ? null : data.ToolTip;
        }
        #endregion

        /// <summary>
        /// Runs AdjustTextBlockToolTip on the header text each time the header is resized.
        /// </summary>
        private void HeaderTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock header = sender as TextBlock;
            if (header == null)
            {
                return;
            }
            header.AdjustTextBlockToolTip();
        }

        /// <summary>
        /// Acts only on keyboard focus arriving from outside the grid: a pressed left button or an
        /// unknown previous focus returns early. Focus moving between elements inside the grid is
        /// also ignored.
        /// </summary>
        private void GridGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // If the left button is pressed, ignore this.  This may be due to a query when closing the application.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            DependencyObject source = e.OldFocus as DependencyObject;   // previous focus
            if (source == null)
            {
                return;
            }

            // Walks up from the element that lost focus; a null result means focus came from
            // outside this grid.
            WorklistDataGrid parent = VisualTreeUtilities.FindVisualParent<WorklistDataGrid>(source);
            if (parent == null)
            {
                // If the source of the event was outside the grid, then we need to reset the selection anchor
                // because the grid's built-in behavior sets it to be the wrong row when entering from the right
                // hand side.
                FocusFirstSelected();
            }
        }

        // Forces the focus status of the grid to be initialized once its rows are generated.
        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // FocusCell clears the pending index only when it succeeds, so a failed try is
            // repeated on each later generator status change until the row exists.
            if (WorklistIndexToFocus == -1)
            {
                return;
            }
            FocusCell(this.WorklistIndexToFocus, QCReportPresenter.IndexColumnIndex);
        }

        /// <summary>
        /// Focuses the cell with the keyboard focus.
        /// </summary>
        public void FocusFirstSelected()
        {
        }

        // Keep track of which is the anchor index.
        // Make sure the 'anchor' index is set correctly (as the first index in the selected range)
        // Handle the rest of directions for highlighting
        private bool FocusCell(int row, int col)
        {
            // Returns false when the row or cell has no generated container, for example a row not
            // yet realized, leaving WorklistIndexToFocus pending. If keyboard focus is already in
            // any cell of the same row, focus is not moved. Otherwise the cell is focused and made
            // the selection anchor, so extending the selection starts from it.
            DataGridRow rowItem = qcReportList.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (rowItem != null)
            {
                // The first ItemsControl inside the row hosts its cells, so col is an index into
                // that control's generated cells.
                ItemsControl parent = VisualTreeUtilities.FindVisualChild<ItemsControl>(rowItem);
                if (parent != null)
                {
                    DataGridCell cellItem = parent.ItemContainerGenerator.ContainerFromIndex(col) as DataGridCell;
                    if (cellItem != null)
                    {
                        DataGridCell currentCell = Keyboard.FocusedElement as DataGridCell;
                        DataGridRow currentRow = VisualTreeUtilities.FindVisualParent<DataGridRow>(currentCell);

                        // Don't refocus the same cell if it's already focused
                        if (currentRow != null && qcReportList.ItemContainerGenerator.IndexFromContainer(currentRow) == row)
                        {
                            WorklistIndexToFocus = -1;
                            return true;
                        }

                        cellItem.Focus();
                        this.qcReportList.SetSelectionAnchor(new DataGridCellInfo(cellItem));
                        WorklistIndexToFocus = -1;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Null whenever Tool is not a QCDragAndDropTool, so the drag-and-drop members below need
        /// ViewLoaded to have created the tool first.
        /// </summary>
        private QCDragAndDropTool DragAndDropTool
        {
            get { return Tool as QCDragAndDropTool; }
        }

        #region Drag Source Members

        /// <summary>
        /// Gets the sources container for the adorner layer
        /// </summary>
        public UIElement AdornerLayerSource
        {
            get { return DragAndDropTool.AdornerLayerSource; }
        }

        /// <summary>
        /// Queries whether the data is allowed to be dropped in the source window
        /// </summary>
        /// <param name="info">The IDragDropManagerEventInfo for the drag being evaluated.</param>
        /// <returns>The DragDropEffects for the source window</returns>
        public DragDropEffects IsValidDragData(DragDropUtilities.IDragDropManagerEventInfo info)
        {
            return DragAndDropTool.IsValidDragData(info);
        }

        /// <summary>
        /// Gets the visual feedback for the source view
        /// </summary>
        public Visual DragVisualFeedback
        {
            get { return DragAndDropTool.DragVisualFeedback; }
        }

        /// <summary>
        /// Gets the visual feedback for the drop view
        /// </summary>
        public Visual DropVisualFeedback
        {
            get { return DragAndDropTool.DropVisualFeedback; }
        }

        /// <summary>
        /// Gets the visual feedback location for the source view
        /// </summary>
        public Point DragVisualLocation
        {
            get { return DragAndDropTool.DragVisualLocation; }
        }

        /// <summary>
        /// Gets the visual feedback location for the drop view
        /// </summary>
        public Point DropVisualLocation
        {
            get { return DragAndDropTool.DropVisualLocation; }
        }

        #endregion Drag Source Members

        #region Drop Target Members

        /// <summary>
        /// Callback to handle the mouse entering an object that is registered as a drop target
        /// </summary>
        /// <param name="info">The drag drop event information</param>
        public void OnDragEnter(DragDropUtilities.IDragDropManagerEventInfo info)
        {
            DragAndDropTool.OnDragEnter(info);
        }

        /// <summary>
        /// Callback to handle the mouse exiting an object that is registered as a drop target
        /// </summary>
        /// <param name="info">The drag drop event information</param>
        public void OnDragLeave(DragDropUtilities.IDragDropManagerEventInfo info)
        {
            DragAndDropTool.OnDragLeave(info);
        }
        #endregion Drop Target Members

        #region Drop Target Peeker Members
        /// <summary>
        /// Callback when the mouse button is released to finish the drop of the dragged data.
        /// </summary>
        /// <param name="info">The drag drop event information</param>
        public void OnDropCompleted(DragDropUtilities.IDragDropManagerEventInfo info)
        {
            DragAndDropTool.OnDropCompleted(info);
        }

        public void DropTargetMessageLoop(DragDropUtilities.IDragDropManagerEventInfo info)
        {
            // A drop-target message for this view is handled by the tool's outside-worklist
            // message loop.
            DragAndDropTool.OutsideWorklistDropTargetMessageLoop(info);
        }

        #endregion Drop Target Peeker Members

        #endregion

        #region modal displays

        /// <summary>
        /// Reports the worklist limit given by Worklist.GetMaximumCount(0) and returns true only
        /// when the user answers Yes, which is also the default result.
        /// </summary>
        public static bool ContinuePasteOnOverflow()
        {
            MessageBoxResult dr = ThemedMessageBox.Show(Application.Current.MainWindow,
                                                        false,
                                                        string.Empty,
                                                        string.Format(CultureInfo.CurrentCulture,
                                                                      Properties.Resources.Worklist_Error_PasteReachedLimit,
                                                                      Worklist.GetMaximumCount(0)),
                                                                      Properties.Resources.Common_DialogTitle_WorklistMaximumReached,
                                                                      MessageBoxButton.YesNo,
                                                                      MessageBoxImage.Information,
                                                                      MessageBoxResult.Yes);
            return dr == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Same Yes/No prompt and limit as the paste case, but with the open-specific message text.
        /// </summary>
        public static bool ContinueOpenOnOverflow(ContainerType containerType)
        {
            var dr = ThemedMessageBox.Show(Application.Current.MainWindow,
                                                        false,
                                                        string.Empty,
                                                        string.Format(CultureInfo.CurrentCulture,
                                                                      Properties.Resources.Common_Error_OpenReachedLimit,
                                                                      Worklist.GetMaximumCount(0)),
                                                                      Properties.Resources.Common_DialogTitle_WorklistMaximumReached,
                                                                      MessageBoxButton.YesNo,
                                                                      MessageBoxImage.Information,
                                                                      MessageBoxResult.Yes);
            return dr == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Both text and caption name the container type's description, and the limit comes from
        /// Worklist.GetMaximumCount(1); returns true only on Yes.
        /// </summary>
        public static bool ContinueInsertIntoCompositeOnOverflow(ContainerType containerType)
        {
            Window windowToCenterMessageBoxOn = Application.Current.MainWindow;
            var messageBoxText = string.Format(
                    CultureInfo.CurrentCulture,
                    Properties.Resources.Worklist_Error_CompositeLimitReached,
                    Worklist.GetMaximumCount(1), containerType.Description());
            var caption = string.Format(CultureInfo.CurrentCulture,
                                        Properties.Resources.Worklist_DialogTitle_ContainerLimitReached,
                                        containerType.Description());

            MessageBoxResult result = ThemedMessageBox.Show(
                windowToCenterMessageBoxOn,
                false,
                string.Empty,
                messageBoxText,
                caption,
                MessageBoxButton.YesNo,
                MessageBoxImage.Information,
                MessageBoxResult.Yes);
            return result == MessageBoxResult.Yes;
        }


        /// <summary>
        /// Called by presenter when errors occur while opening fcs file(s).
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static void DisplayFileOpenErrors(Exception exception)
        {
            // No dialog is shown here; the exception is handed to the application's exception
            // logger.
            KaluzaExceptionLogger.ReportException(exception);
        }

        /// <summary>
        /// Called by presenter when QC Report dataset limit is reached.
        /// </summary>
        public static void DisplayQCReportLimitReached()
        {
            // Informational only: the limit shown is Constants.MaximumQCReportListCount, and the
            // result is not returned.
            ThemedMessageBox.Show(Application.Current.MainWindow,
                                  false,
                                  string.Empty,
                                  string.Format(CultureInfo.CurrentCulture,
                                                SELRODEX.Kaluza.UI.Properties.QCReportResources.Batch_BatchInputList_LimitReachedDescription,
                                                Constants.MaximumQCReportListCount),
                                  SELRODEX.Kaluza.UI.Properties.QCReportResources.Batch_BatchInputList_LimitReachedCaption,
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Information,
                                  MessageBoxResult.OK);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Whether label is being edited.
        /// </summary>
        public bool IsEditingDataSetLabel { get; internal set; }
        #endregion

        /// <summary>
        /// Gets whether the label of a dataset can be edited.
        /// </summary>
        public bool CanEditSelectedDataSetLabelFormula
        {
            // Any selected entry allows editing; the index to edit is chosen in
            // EditSelectedDataSetLabelFormula.
            get
            {
                return Model.Worklist.SelectedEntryCount != 0;
            }
        }

        /// <summary>
        /// Edits the the label formule of a dataset or entry.
        /// </summary>
        public void EditSelectedDataSetLabelFormula()
        {
            if (!CanEditSelectedDataSetLabelFormula)
            {
                return;
            }

            // The main index defaults to the model's selected entry. The child row prefers the
            // presenter's CompositeChildIndex from a context menu over the row armed by a mouse
            // click. For example, right-clicking row 4 with one entry selected makes row 4 the
            // child index.
            int mainIndex = Model.Worklist.SelectedEntryIndex;
            int childIndex = Presenter.CompositeChildIndex >= 0 ? Presenter.CompositeChildIndex : this.EditRowIndex;

            // With several entries selected, the row under the stored popup point becomes the main
            // index. If that entry has a container type and the hit is a TextBlock inside a nested
            // list, the child index becomes that item's position within the list.
            if (Model.Worklist.SelectedEntryCount > 1)
            {
                HitTestResult hit = VisualTreeHelper.HitTest(this, Presenter.ContextMenuPopupPoint);
                if (hit != null)
                {
                    DataGridRow row = VisualTreeUtilities.FindVisualParent<DataGridRow>(hit.VisualHit);
                    if (row != null)
                    {
                        mainIndex = row.GetIndex();
                    }

                    if (Model.Worklist[mainIndex].ContainerType != ContainerType.None)
                    {
                        TextBlock textBlock = hit.VisualHit as TextBlock;
                        if (textBlock != null)
                        {
                            ItemsControl parent = VisualTreeUtilities.FindVisualParent<ItemsControl>(textBlock);
                            if (parent != null)
                            {
                                DependencyObject container = parent.ItemContainerGenerator.ContainerFromItem(textBlock.DataContext);
                                if (container != null)
                                {
                                    childIndex = parent.ItemContainerGenerator.IndexFromContainer(container);
                                }
                            }
                        }
                    }
                }
            }

            // The child index is looked up as a row of qcReportList; -1 or a row without a
            // generated container yields null, and no editor opens.
            DataGridCell dataSetCell = GetCellForDataSetLabel(childIndex);
            if (dataSetCell != null)
            {
                // The editor is built over the Data cell of the chosen row, with the worklist
                // entry at mainIndex as the item to edit.
                QCReportEditorContext editableEntry = new QCReportEditorContext(this, Model.Worklist[mainIndex], dataSetCell, childIndex);
                editableEntry.CreateEditor();
            }
        }

        /// <summary>
        /// Same container walk as FocusCell, fixed to the Data column; returns null when the row or
        /// its cell presenter is not generated.
        /// </summary>
        private DataGridCell GetCellForDataSetLabel(int index)
        {
            DataGridRow rowItem = qcReportList.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (rowItem != null)
            {
                ItemsControl parent = VisualTreeUtilities.FindVisualChild<ItemsControl>(rowItem);
                if (parent != null)
                {
                    return parent.ItemContainerGenerator.ContainerFromIndex(QCReportPresenter.DataColumnIndex) as DataGridCell;
                }
            }
            return null;
        }

        #region Avoid Selecting label text

        /// <summary>
        /// The preview event reaches this view before the grid handles the click, so the selection
        /// it reads is the one from before the click. That is why a click on the already selected
        /// row arms editing, while the click that first selects it does not.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (!IsEditingDataSetLabel)
            {
                DoMouseLeftButtonDown(e, e.GetPosition(this));
            }
        }

        internal void DoMouseLeftButtonDown(MouseButtonEventArgs e, Point mousePosition)
        {
            // Passing true requires the hit cell to be in the Data column; any other column gives
            // -1.
            int rowIndex = RowIndexFromMousePosition(mousePosition, QCReportPresenter.DataColumnIndex, true);
            // As in the worklist, a click arms editing only on the Data column of the one
            // selected entry: the first click selects it, and a later click on it edits.
            var selectedList = Presenter.QCInputList.SelectedList;
            // Example: if row 2 is already the only selected entry, a mouse-down on its Data cell
            // sets EditRowIndex to 2. If row 5 is selected instead, or the click misses the Data
            // column, it resets to -1.
            if (rowIndex < 0 || selectedList.Count != 1 || selectedList[0] != Presenter.QCInputList[rowIndex])
            {
                EditRowIndex = -1;
            }
            else
            {
                EditRowIndex = rowIndex;
            }
        }

        /// <summary>
        /// When bColumnIndexNeed is false, any cell's row is returned; otherwise the cell's display
        /// index must equal columnIndex, so reordering columns changes what matches. Returns -1
        /// when there is no cell or row under the point.
        /// </summary>
        private int RowIndexFromMousePosition(Point mousePosition, int columnIndex, bool bColumnIndexNeed)
        {
            DataGridCell cell = CellFromMousePosition(mousePosition);
            if (cell == null || (cell.Column.DisplayIndex != columnIndex && bColumnIndexNeed != false))
            {
                return -1;
            }

            DataGridRow row = VisualTreeUtilities.FindVisualParent<DataGridRow>(cell);
            if (row == null)
            {
                return -1;
            }

            return row.GetIndex();
        }

        /// <summary>
        /// Hit-tests this view at the point and climbs to the nearest DataGridCell; points outside
        /// any cell give null.
        /// </summary>
        private DataGridCell CellFromMousePosition(Point mousePosition)
        {
            HitTestResult hit = VisualTreeHelper.HitTest(this, mousePosition);
            if (hit == null)
            {
                return null;
            }

            return VisualTreeUtilities.FindVisualParent<DataGridCell>(hit.VisualHit);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!IsEditingDataSetLabel)
            {
                DoMouseMove(e.GetPosition(this), e.LeftButton);
            }
        }

        /// <summary>
        /// Only movement with the left button held counts. Example: with row 2 armed, dragging onto
        /// row 3, or off the Data column (index -1), disarms it; moving without the button keeps
        /// it.
        /// </summary>
        internal void DoMouseMove(Point mousePosition, MouseButtonState leftButtonState)
        {
            if (leftButtonState == MouseButtonState.Pressed)
            {
                int index = RowIndexFromMousePosition(mousePosition, QCReportPresenter.DataColumnIndex, true);
                if (index != EditRowIndex)
                {
                    EditRowIndex = -1;
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            // The release is marked handled only when DoMouseLeftButtonUp reports true; skipped
            // entirely while a label is being edited.
            if (!IsEditingDataSetLabel &&
                DoMouseLeftButtonUp(e.GetPosition(this), e.ClickCount))
            {
                e.Handled = true;
            }
        }

        internal bool DoMouseLeftButtonUp(Point mousePosition, int clickCount)
        {
            return false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            DoMouseLeave();
        }

        internal void DoMouseLeave()
        {
            // Leaving the view disarms any pending edit, so returning and releasing elsewhere
            // cannot edit a stale row.
            EditRowIndex = -1;
        }


        #endregion

        #region Clear List
        /// <summary>
        /// Shows a two-button dialog whose first button is Clear List and second is Cancel. It
        /// returns true only when Show returns 0, the index of the first button.
        /// </summary>
        public static bool ConfirmQCInputListClear()
        {
            Window windowToCenterMessageBoxOn = Application.Current.MainWindow;
            const bool isRed = false;
            string preMessage = string.Empty;
            string message = string.Format(CultureInfo.CurrentCulture,
                                            "{0}\n{1}",
                                            Properties.QCReportResources.Batch_ConfirmClose_UnprocessedDataSets,
                                            Properties.Resources.Common_WhatWouldYouLikeToDo);
            IList<string> buttonContent = new[]{
                Properties.QCReportResources.Batch_ClearList,
                               Properties.Resources.Common_Cancel,
            };
            string caption = Properties.QCReportResources.Batch_ConfirmClear_Caption;

            return ThemedMessageBox.Show(windowToCenterMessageBoxOn,
                                         isRed,
                                         preMessage,
                                         message,
                                         caption,
                                         buttonContent,
                                         MessageBoxImage.Information,
                                         0) == 0;
        }
        #endregion

        internal void CancelWorkListOrder()
        {
            // Clearing the order also writes None into the model when linked, since _Update is
            // false here.
            this.CurrentSortStatus = SortStatus.None;
        }
    }

    /// <summary>
    /// Used to set row Style.
    /// </summary>
    public class RowStyleSelector : StyleSelector
    {
        /// <summary>
        /// Selects style.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Looks up the st_DataGridRow style from the row upward through its resources. If the
            // lookup throws ObjectDisposedException, the row's current style is returned instead.
            Style result = null;
            FrameworkElement row = container as FrameworkElement;
            try
            {
                result = row.FindResource("st_DataGridRow") as Style;
            }
            catch (ObjectDisposedException)
            {
                // The resource has been deallocated, return default instead
                result = row.Style;
            }
            return result;
        }
    }
}
