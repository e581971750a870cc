using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Plot.Layers.InformationExPlot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.MicroMvvm;
using RelayCommand = SELRODEX.MicroMvvm.RelayCommand;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Contains the information table column editing Page of the InformationEx plot radial menu
    /// </summary>
    public partial class InformationExColumnsPage : UserControl, IRadialPage
    {
        private bool _Updating;
        private string _Caption;

        /// <summary>
        /// Gets the current selection state
        /// </summary>
        private SelectionState CurrentState { get; set; }

        private InformationExColumnsPageVM ViewModel { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public InformationExColumnsPage()
        {
            this.InitializeComponent();

            // Suppress Button click events from propagating up to other elements
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.ButtonClicked), false);
        }


        /// <summary>
        /// Updates the page
        /// </summary>
        /// <param name="state">
        /// The current selection state
        /// </param>
        public void Update(SelectionState state)
        {
            CurrentState = state;

            // A null state returns early, and the existing view model keeps its last state.
            if (CurrentState == null)
            {
                return;
            }

            // The view model is created once, on the first non-null state. Later updates only hand
            // it the new state, so copied-row state on the rows page is kept between updates.
            if (ViewModel == null)
            {
                ViewModel = new InformationExColumnsPageVM(CurrentState);
                DataContext = ViewModel;
            }

            ViewModel.CurrentState = state;
        }

        /// <summary>
        /// Gets the text to display in the page header bar
        /// </summary>
        public string Header
        {
            get { return InfoTableRes.Columns_PageHeader; }
        }

        /// <summary>
        /// Gets the path to the page icon for the page header bar
        /// </summary>
        public string IconPath
        {
            get { return @"pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/eidt_columns.png"; }
        }

        /// <summary>
        /// Prevents all button click events from propagating up to other elements
        /// </summary>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Set e.Handled to true to suppress the click event on all buttons
            e.Handled = true;
        }

        #region Caption_EventHandling

        /// <summary>
        /// Records the caption when editing starts, so LostFocus can tell whether it actually
        /// changed.
        /// </summary>
        private void ColumnCaptionTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            _Caption = ColumnCaptionTextBox.Text;
            if (!String.IsNullOrEmpty(_Caption))
            {
                // Trimmed to match the trimming in LostFocus, so whitespace-only edits do not
                // count as a change.
                _Caption = _Caption.Trim();
            }
        }

        private void ColumnCaptionTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            string newCaption = ColumnCaptionTextBox.Text;
            if (!String.IsNullOrEmpty(newCaption))
            {
                newCaption = newCaption.Trim();
            }

            // The caption update runs only when the trimmed text differs from the value at focus
            // time. This avoids running an update when nothing changed.
            if (!_Caption.EqualOrdinal(newCaption, false))
            {
                ViewModel.UpdateColumnCaption();
            }
        }

        #endregion End Event Handling
    }

    /// <summary>
    /// Contains the information table rows editing Page of the InformationEx plot radial menu
    /// </summary>
    public partial class InformationExRowsPage : UserControl, IRadialPage
    {
        /// <summary>
        /// Gets the current selection state
        /// </summary>
        private SelectionState CurrentState { get; set; }

        /// <summary>
        /// Gets the view model for the page
        /// </summary>
        private InformationExRowsPageVM ViewModel { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public InformationExRowsPage()
        {
            this.InitializeComponent();

            // Suppress Button click events from propagating up to other elements
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.ButtonClicked), false);
        }


        /// <summary>
        /// Updates the page
        /// </summary>
        /// <param name="state">
        /// The current selection state
        /// </param>
        public void Update(SelectionState state)
        {
            // The field is updated even for a null state, but the view model is not.
            CurrentState = state;

            if (CurrentState == null)
            {
                return;
            }

            // Created once so that the copy/paste state survives later updates of the page.
            if (ViewModel == null)
            {
                ViewModel = new InformationExRowsPageVM(CurrentState);
                DataContext = ViewModel;
            }

            ViewModel.CurrentState = state;
        }

        /// <summary>
        /// Gets the text to display in the page header bar
        /// </summary>
        public string Header
        {
            get { return InfoTableRes.Rows_PageHeader; }
        }

        /// <summary>
        /// Gets the path to the page icon for the page header bar
        /// </summary>
        public string IconPath
        {
            get { return @"pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/edit_rows.png"; }
        }

        /// <summary>
        /// Prevents all button click events from propagating up to other elements
        /// </summary>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Set e.Handled to true to suppress the click event on all buttons
            e.Handled = true;
        }
    }

    internal class InformationExRowsPageVM : ObservableObject
    {
        #region Fields

        // ReSharper disable InconsistentNaming

        // Move Rows Commands
        private RelayCommand _MoveRowsUpCmd;
        private RelayCommand _MoveRowsToTopCmd;
        private RelayCommand _MoveRowsDownCmd;
        private RelayCommand _MoveRowsToBottomCmd;

        // Add Row Commands
        private RelayCommand _AddRowCmd;

        // Copy, Paste, and Delete Row Commands
        private RelayCommand _CopyRowsCmd;
        private RelayCommand _PasteRowsCmd;
        private RelayCommand _DeleteRowsCmd;

        private SelectionState _CurrentState;

        // ReSharper restore InconsistentNaming
        #endregion End Fields

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether we have rows so we can paste.
        /// </summary>
        private bool HaveCopiedRows { get; set; }

        private List<int> CachedHighlightedRowsIndexList { get; set; }

        private IInformationExPlot _CachedPlot;
        private IInformationExPlot CachedPlot
        {
            get { return _CachedPlot; }
            // Only one plot's DeleteSelectedRows event is subscribed at a time. The reference
            // check stops the same handler from being attached twice when the same plot is
            // assigned again.
            set
            {
                if (!ReferenceEquals(_CachedPlot, value))
                {
                    if (_CachedPlot != null)
                    {
                        _CachedPlot.DeleteSelectedRows -= DeleteSelectedRows;
                    }

                    _CachedPlot = value;

                    if (_CachedPlot != null)
                    {
                        _CachedPlot.DeleteSelectedRows += DeleteSelectedRows;
                    }
                }
            }
        }

        public IInformationExPlot Plot { get; internal set; }

        #endregion End Properties

        #region Constructor

        public InformationExRowsPageVM(SelectionState currentState)
        {
            CurrentState = currentState;
        }

        #endregion End Constructor

        #region Data Management

        public SelectionState CurrentState
        {
            get { return _CurrentState; }
            set
            {
                // Assigning the same state again is ignored, so Plot is not looked up a second
                // time.
                if (ReferenceEquals(_CurrentState, value))
                {
                    return;
                }

                // The field is set before the null check, so CurrentState always reflects the
                // latest assignment.
                _CurrentState = value;

                // A null state is stored but Plot keeps its previous value.
                if (value == null)
                {
                    return;
                }

                var host = _CurrentState.Host;

                InformationExPlotSheetItemPresenter itemPresenter = null;
                var sheetPresenter = host as PlotSheetPresenter;
                if (sheetPresenter != null)
                {
                    itemPresenter = sheetPresenter.MaximizedSheetItem as InformationExPlotSheetItemPresenter;
                }

                // When an InformationEx item is maximized on a plot sheet, its presenter gives the
                // plot directly. Otherwise the plot is found through the visual tree of the
                // selected item.
                if (itemPresenter != null)
                {
                    Plot = itemPresenter.Plot;
                }
                else
                {
                    // This path relies on the host being a SheetBasePresenter with at least one
                    // selected item. The direct casts throw if the host, the item wrapper or the
                    // element chain has a different type.
                    SheetBaseView v = ((SheetBasePresenter) host).View;
                    var selectedItems = v.SelectedItemWrappers;

                    RegularNodeWrapper itemVm = (RegularNodeWrapper) selectedItems[0];
                    // Expected element nesting: AdornerDecorator, then Decorator, then
                    // PlotSheetItemView.
                    var panel = (System.Windows.Documents.AdornerDecorator) itemVm.Element;
                    var decorator = (Decorator) panel.Child;
                    PlotSheetItemView sheetItem = (PlotSheetItemView) decorator.Child;
                    var plotDisplay = sheetItem.PlotDisplay;
            
                    // The "as" cast leaves Plot null if the plot layer is not an
                    // InformationExPlot.
                    Plot = plotDisplay.PlotSurface.PlotLayer as InformationExPlot;
                }
            }
        }

        #endregion End Data Management

        #region Move Rows

        public RelayCommand MoveRowsUpCmd
        {
            get
            {
                if (_MoveRowsUpCmd == null)
                {
                    _MoveRowsUpCmd = new RelayCommand(OnMoveRowsUp, CanMoveRowsUp);
                }

                return _MoveRowsUpCmd;
            }
        }

        public RelayCommand MoveRowsToTopCmd
        {
            get
            {
                if (_MoveRowsToTopCmd == null)
                {
                    _MoveRowsToTopCmd = new RelayCommand(OnMoveRowsTop, CanMoveRowsTop);
                }

                return _MoveRowsToTopCmd;
            }
        }

        public RelayCommand MoveRowsDownCmd
        {
            get
            {
                if (_MoveRowsDownCmd == null)
                {
                    _MoveRowsDownCmd = new RelayCommand(OnMoveRowsDown, CanMoveRowsDown);
                }

                return _MoveRowsDownCmd;
            }
        }

        public RelayCommand MoveRowsToBottomCmd
        {
            get
            {
                if (_MoveRowsToBottomCmd == null)
                {
                    _MoveRowsToBottomCmd = new RelayCommand(OnMoveRowsToBottom, CanMoveRowsToBottom);
                }

                return _MoveRowsToBottomCmd;
            }
        }


        private bool CanMoveRowsUp()
        {
            // A highlighted row 0 is already at the top, so neither Up nor To Top is allowed.
            return Plot.HighlightedRowsIndexList.Any() &&
                   !Plot.HighlightedRowsIndexList.Contains(0);
        }

        private bool CanMoveRowsDown()
        {
            // RowsCount is a count, so the last valid index is RowsCount - 1. With 5 rows, a
            // highlighted row 4 disables moving down. With nothing highlighted, all move commands
            // are disabled.
            int lastRowIndex = Plot.RowsCount;
            return Plot.HighlightedRowsIndexList.Any() &&
                   !Plot.HighlightedRowsIndexList.Contains(lastRowIndex-1);;
        }
        
        /// <summary>
        /// To Top is allowed exactly when Up is, because both are blocked only by row 0 being
        /// highlighted.
        /// </summary>
        private bool CanMoveRowsTop()
        {
            return CanMoveRowsUp();
        }
        
        /// <summary>
        /// To Bottom is allowed exactly when Down is.
        /// </summary>
        private bool CanMoveRowsToBottom()
        {
            return CanMoveRowsDown();
        }

        private void OnMoveRowsTop()
        {
            // Clears the pasting functionality
            HaveCopiedRows = false;

            var action = new MoveSelectedRowsToTopAction(CurrentState.SheetItemSelection, Plot.HighlightedRowsIndexList);

            // Executes the MoveRowsAction command
            CurrentState.Host.Model.Execute(action);
        }

        private void OnMoveRowsUp()
        {
            // Clears the pasting functionality
            HaveCopiedRows = false;
         
            var action = new MoveSelectedRowsUpAction(CurrentState.SheetItemSelection, Plot.HighlightedRowsIndexList);
            
            // Executes the MoveRowsAction command
            CurrentState.Host.Model.Execute(action);
        }

        private void OnMoveRowsToBottom()
        {
            // Clears the pasting functionality
            HaveCopiedRows = false;
            
            var action = new MoveSelectedRowsToBottomAction(CurrentState.SheetItemSelection, Plot.HighlightedRowsIndexList);
            
            // Executes the MoveRowsAction command
            CurrentState.Host.Model.Execute(action);
        }

        private void OnMoveRowsDown()
        {
            // Clears the pasting functionality
            HaveCopiedRows = false;

            var action = new MoveSelectedRowsDownAction(CurrentState.SheetItemSelection, Plot.HighlightedRowsIndexList);
            
            // Executes the MoveRowsAction command
            CurrentState.Host.Model.Execute(action);
        }

        #endregion End Move Rows

        #region Add Rows

        public RelayCommand AddRowCmd
        {
            get
            {
                if (_AddRowCmd == null)
                {
                    _AddRowCmd = new RelayCommand(OnAddEmptyRow);
                }

                return _AddRowCmd;
            }
        }

        #endregion End Add Rows

        #region Copy, Paste, and Delete Rows

        public RelayCommand CopyRowsCmd
        {
            get
            {
                if (_CopyRowsCmd == null)
                {
                    _CopyRowsCmd = new RelayCommand(OnCopyRows, CanCopyRows);
                }

                return _CopyRowsCmd;
            }
        }

        public RelayCommand PasteRowsCmd
        {
            get
            {
                if (_PasteRowsCmd == null)
                {
                    _PasteRowsCmd = new RelayCommand(OnPasteRows, CanPasteRows);
                }

                return _PasteRowsCmd;
            }
        }

        public RelayCommand DeleteRowsCmd
        {
            get
            {
                if (_DeleteRowsCmd == null)
                {
                    _DeleteRowsCmd = new RelayCommand(OnDeleteRows, CanDeleteRows);
                }

                return _DeleteRowsCmd;
            }
        }


        // Determines if it is possible to copy rows
        private bool CanCopyRows()
        {
            return Plot.HighlightedRowsIndexList.Any();
        }

        // Determines if it is possible to paste rows - here we only can paste rows from the same plot
        private bool CanPasteRows()
        {
            // Pasting needs both a live copy and the same plot instance, compared by reference,
            // not by equality.
            if (HaveCopiedRows)
            {
                return ReferenceEquals(CachedPlot, Plot);
            }

            return false;
        }

        // Determines if it is possible to delete rows
        private bool CanDeleteRows()
        {
            return Plot.HighlightedRowsIndexList.Any();
        }

        // Adds an empty row
        private void OnAddEmptyRow()
        {
            // Appending needs no selection, so AddRowCmd has no can-execute check. The existing
            // copy state is left untouched.
            var action = new AppendEmptyRowAction(CurrentState.SheetItemSelection);

            // Executes the AppendEmptyRowAction command
            CurrentState.Host.Model.Execute(action);
        }

        // Copies rows
        private void OnCopyRows()
        {
            HaveCopiedRows = true;
            // Remembering the plot lets CanPasteRows allow pasting only back into this same plot
            // instance. It also hooks its delete event through the CachedPlot setter.
            CachedPlot = Plot;
            // Make sure we cache the highlighted rows in the order they are 
            // displayed in the Information Ex table control grid
            CachedHighlightedRowsIndexList = Plot.HighlightedRowsIndexList.ToList();
        }

        /// <summary>
        /// Raised by the cached plot when its selected rows are deleted. The copied row indexes may
        /// no longer point at the same rows, so the paste state is dropped and the plot is
        /// released.
        /// </summary>
        private void DeleteSelectedRows(object sender, DeleteSelectedRowsEventArgs deleteSelectedRowsEventArgs)
        {
            HaveCopiedRows = false;

            if (CachedPlot != null)
            {
                CachedPlot.DeleteSelectedRows -= DeleteSelectedRows;
                CachedPlot = null;
            }
        }

        // Pastes COPIED rows, inserting them in the same location as the originals
        private void OnPasteRows()
        {
            // Paste is one-shot: the copy state and the subscription are cleared before the action
            // runs. Pasting again needs a new copy.
            HaveCopiedRows = false;

            if (CachedPlot != null)
            {
                CachedPlot.DeleteSelectedRows -= DeleteSelectedRows;
                CachedPlot = null;
            }

            // The indexes captured at copy time are used here, not the current highlight, so a
            // selection changed after copying does not change what is pasted.
            var action = new PasteSelectedRowsAction(CurrentState.SheetItemSelection, CachedHighlightedRowsIndexList);

            // Executes the PasteRowsAction command
            CurrentState.Host.Model.Execute(action);
        }

        // Deletes rows
        private void OnDeleteRows()
        {
            // Clears the pasting functionality
            HaveCopiedRows = false;

            // Deleting shifts the positions of the remaining rows, so copied indexes are
            // invalidated here as well.
            var action = new DeleteSelectedRowsAction(CurrentState.SheetItemSelection, Plot.HighlightedRowsIndexList);

            // Executes the DeleteRowsAction command
            CurrentState.Host.Model.Execute(action);
        }

        #endregion End Copy, Paste, and Delete Rows
    }
}
