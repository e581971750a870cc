/*
 * Extends the toolkit grid to swallow Delete and Ctrl+C, change how left clicks select rows, and
 * keep star column widths fitted to the grid. Static class handlers on cells see each mouse press
 * and record in two static flags whether it was a Ctrl-click or a plain click inside an existing
 * multi-row selection. In those cases they mark the press handled so the toolkit does not change
 * the selection yet, and the matching release then acts on the flags and clears them. Size changes
 * of column headers or of the grid feed RecomputeStarColumnWidths, which calls a toolkit helper
 * through reflection. SelectItem and UnselectItem reach non-public toolkit methods the same way,
 * caching each MethodInfo per instance.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using ScrollViewer = System.Windows.Controls.ScrollViewer;

namespace SELRODEX.Kaluza.UI.Worklist
{
	/// <summary>
	/// This class extends the DataGrid control to add extra functionality related to handling
	/// grid selections and star column widths.
	/// 
	/// See: http://wpftoolkit.codeplex.com/WorkItem/View.aspx?WorkItemId=7581
	/// </summary>
    public class WorklistDataGrid : DataGrid
    {
        static WorklistDataGrid()
        {
            // Delete and Ctrl+C are bound at class level to NotACommand, a command that does
            // nothing, so these gestures are taken for every WorklistDataGrid instead of running
            // the grid's own delete and copy handling.
            CommandManager.RegisterClassInputBinding(
                typeof(WorklistDataGrid),
                new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.Delete)));
            CommandManager.RegisterClassInputBinding(
                typeof(WorklistDataGrid),
                new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.C, ModifierKeys.Control)));

            // The true argument makes these handlers run even after the cell has marked the mouse
            // event handled. They are registered on DataGridCell, so they fire for cells of any
            // grid, and each handler checks for a WorklistDataGrid ancestor itself.
            EventManager.RegisterClassHandler(typeof(DataGridCell), MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnAnyMouseLeftButtonDownThunk), true);
            EventManager.RegisterClassHandler(typeof(DataGridCell), MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnAnyMouseLeftButtonUpThunk), true);
            // Header size changes are caught for every DataGridColumnHeader, including handled
            // ones, while the grid's own SizeChanged is caught only while still unhandled.
            EventManager.RegisterClassHandler(typeof(DataGridColumnHeader), SizeChangedEvent, new SizeChangedEventHandler(ColumnHeaderSizeChanged), true);
            EventManager.RegisterClassHandler(typeof(WorklistDataGrid), SizeChangedEvent, new SizeChangedEventHandler(GridSizeChanged), false);
        }

		/// <summary>
		/// Shared by all WorklistDataGrid instances: set on a press and read then reset on the
		/// following release, which assumes one press and release pair is in progress at a time.
		/// </summary>
		private static bool ProcessSelection = false, CtrlKeyClicked = false;

        /// <summary>
        /// Clears ProcessSelection first so state from an earlier press cannot leak in. Marking the
        /// press handled defers the selection change to the release handler.
        /// </summary>
        private static void OnAnyMouseLeftButtonDownThunk(object sender, RoutedEventArgs e)
        {
            var dataGridCell = (DataGridCell)sender;
            ProcessSelection = false;
            var worklistDataGrid = (e.OriginalSource as FrameworkElement).FindVisualParent<WorklistDataGrid>();
            var dataGridRow = (e.OriginalSource as FrameworkElement).FindVisualParent<DataGridRow>();
            // Ctrl must be the only modifier held, so a Ctrl+Shift click does not match here and
            // is left to the toolkit's range selection.
            if(dataGridRow != null && worklistDataGrid != null && Keyboard.Modifiers == ModifierKeys.Control)
            {
                CtrlKeyClicked = true;
                e.Handled = true;
                return;
            }
			// A plain press on a row that is already part of a multi-row selection keeps the
			// selection intact. For example, with three rows selected, pressing on the second
			// keeps all three selected until release.
			if (dataGridRow != null && dataGridRow.IsSelected && worklistDataGrid != null && worklistDataGrid.SelectedItems.Count > 1 &&
				Keyboard.Modifiers == ModifierKeys.None)
			{
				ProcessSelection = true;
				e.Handled = true;
			}
        }

        private static void OnAnyMouseLeftButtonUpThunk(object sender, RoutedEventArgs e)
        {
            var dataGridCell = (DataGridCell)sender;

            var worklistDataGrid = (e.OriginalSource as FrameworkElement).FindVisualParent<WorklistDataGrid>();
            var dataGridRow = (e.OriginalSource as FrameworkElement).FindVisualParent<DataGridRow>();
			// Collapses the selection to the released row by clearing it and reselecting that row.
			// The selection anchor is then moved to that row's first column, so a later
			// Shift-click extends from this row.
			if (dataGridRow != null && worklistDataGrid != null && dataGridRow.IsSelected && ProcessSelection)
			{
			    worklistDataGrid.SelectedItems.Clear();
				dataGridRow.IsSelected = true;
                // Both count checks guard the indexing into Columns and SelectedItems below.
                if(worklistDataGrid.Columns.Count > 0 && worklistDataGrid.SelectedItems.Count > 0)
                    worklistDataGrid.SetSelectionAnchor(new DataGridCellInfo(worklistDataGrid.SelectedItems[0], worklistDataGrid.Columns[0]));
				e.Handled = true;
			}
            else if (dataGridRow != null && worklistDataGrid != null && CtrlKeyClicked)
            {
                dataGridRow.IsSelected = !dataGridRow.IsSelected;
                if (worklistDataGrid.Columns.Count > 0 && worklistDataGrid.SelectedItems.Count > 0)
                    worklistDataGrid.SetSelectionAnchor(new DataGridCellInfo(dataGridRow.Item, worklistDataGrid.Columns[0]));
                dataGridCell.Focus();
                e.Handled = true;
            }


			// Both flags are cleared on every release, whichever branch ran, so a release with no
			// matching press does not act on old state.
			ProcessSelection = false;
			CtrlKeyClicked = false;
		}

        /// <summary>
        /// A column header outside a WorklistDataGrid is ignored. allowStarReset is false here, so
        /// resizing a column never turns fixed columns into star columns.
        /// </summary>
        private static void ColumnHeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var columnHeader = sender as DataGridColumnHeader;
            var worklistDataGrid = columnHeader.FindVisualParent<WorklistDataGrid>();
            if (worklistDataGrid == null)
                return;

            RecomputeStarColumnWidths(worklistDataGrid, false);
        }

        /// <summary>
        /// Only a resize of the grid itself passes true, which allows the initial conversion of
        /// columns to star widths.
        /// </summary>
        private static void GridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var worklistDataGrid = sender as WorklistDataGrid;
            RecomputeStarColumnWidths(worklistDataGrid, true);
        }

	    /// <summary>
	    /// Sums ActualWidth separately for star and non-star columns, then picks at most one of
	    /// three cases to set how much width the star columns share.
	    /// </summary>
	    private static void RecomputeStarColumnWidths(WorklistDataGrid worklistDataGrid, bool allowStarReset)
	    {
            var nonStarWidth = 0.0;
            var starWidth = 0.0;
            foreach (var column in worklistDataGrid.Columns)
            {
                if (column.Width.IsStar)
                    starWidth += column.ActualWidth;
                else
                    nonStarWidth += column.ActualWidth;
            }

            // The grid's ScrollViewer is found in the visual tree on first use and cached on the
            // instance.
            if (worklistDataGrid.ScrollViewer == null)
                worklistDataGrid.ScrollViewer = worklistDataGrid.FindVisualChild<ScrollViewer>();

            // Looks up the helper by its assembly-qualified type name once per grid, caches it,
            // then invokes the static method with the grid and the width that the star columns may
            // share.
            Action<double> recomputeColumnWidths = (double availableSpace) =>
            {
                // Call the private WPFToolkit ComputeStarColumnWidths method through reflection
                if (worklistDataGrid.ComputeStarColumnWidths == null)
                {
                    Type type = Type.GetType("Microsoft.Windows.Controls.DataGridHelper, WPFToolkit");
                    worklistDataGrid.ComputeStarColumnWidths = type.GetMethod("ComputeStarColumnWidths", BindingFlags.Public | BindingFlags.Static);
                }

                worklistDataGrid.ComputeStarColumnWidths.Invoke(null, new object[] { worklistDataGrid, availableSpace });
            };

            // The system scroll bar width is subtracted from the available space only while the
            // vertical scroll bar is shown.
            var verticalScrollBarWidth = worklistDataGrid.ScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible
                ? (double)SystemParameters.VerticalScrollBarWidth
                : 0.0;
            var totalWidth = starWidth + nonStarWidth;

            // Handle the initial load of columns, where there is more space than the columns need. (i.e. there are no star columns)
            if (allowStarReset && starWidth == 0.0 &&
                Math.Abs(totalWidth - worklistDataGrid.ActualWidth) <= 15.0)
            {
                // Data and protocol columns become star columns weighted by their current widths,
                // and they share the grid width minus the index and modified columns. Example:
                // grid 800, index 40, modified 100, data 300, protocol 350 gives a total of 790,
                // within 15 of 800. Data becomes 300*, protocol 350*, and with no scroll bar the
                // helper gets 800 - 40 - 100 = 660.
                worklistDataGrid.Columns[WorklistPresenter.DataColumnIndex].Width =
                    new DataGridLength(worklistDataGrid.Columns[WorklistPresenter.DataColumnIndex].ActualWidth, DataGridLengthUnitType.Star);
                worklistDataGrid.Columns[WorklistPresenter.ProtocolColumnIndex].Width =
                    new DataGridLength(worklistDataGrid.Columns[WorklistPresenter.ProtocolColumnIndex].ActualWidth, DataGridLengthUnitType.Star);
                recomputeColumnWidths(
                    worklistDataGrid.ActualWidth -
                    worklistDataGrid.Columns[WorklistPresenter.IndexColumnIndex].ActualWidth-
                    worklistDataGrid.Columns[WorklistPresenter.ModifiedColumnIndex].ActualWidth-
                    verticalScrollBarWidth);
            }
            else if (starWidth != 0.0 && worklistDataGrid.ScrollViewer.ComputedHorizontalScrollBarVisibility != Visibility.Visible && worklistDataGrid.ActualWidth < totalWidth)
            {
                // Columns are wider than the grid but no horizontal scroll bar is shown, so the
                // star columns shrink to fit. Example: grid 600, non-star 200, star 500, no
                // vertical bar: 600 - 200 = 400 is given to the star columns.
                recomputeColumnWidths(worklistDataGrid.ActualWidth - nonStarWidth - verticalScrollBarWidth);
            }
            else if (starWidth != 0.0 && worklistDataGrid.ScrollViewer.ComputedHorizontalScrollBarVisibility != Visibility.Visible &&
                     Math.Abs(totalWidth - worklistDataGrid.ActualWidth) > 2.0)
            {
                // Covers any other mismatch over 2, such as a grid that has grown. A gap of 2 or
                // less is left as it is.
                recomputeColumnWidths(worklistDataGrid.ActualWidth - nonStarWidth - verticalScrollBarWidth);
            }
	    }

		/// <summary>
		/// Selects the given item.
		/// </summary>
		public void SelectItem(object item)
		{
			// Call the private WPFToolkit SelectItem method through reflection
			if(SelectItemInfo == null)
			{
				// The non-public instance method is looked up once and cached in SelectItemInfo,
				// then invoked on this grid.
				Type type = Type.GetType("Microsoft.Windows.Controls.DataGrid, WPFToolkit");
				SelectItemInfo = type.GetMethod("SelectItem", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			SelectItemInfo.Invoke(this, new object[] { item });
		}

		/// <summary>
		/// Unselects the given item.
		/// </summary>
		public void UnselectItem(object item)
		{
			// Call the private WPFToolkit UnselectItem method through reflection
			if(UnselectItemInfo == null)
			{
				// Same lookup and caching as SelectItem, for the non-public UnselectItem method.
				Type type = Type.GetType("Microsoft.Windows.Controls.DataGrid, WPFToolkit");
				UnselectItemInfo = type.GetMethod("UnselectItem", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			UnselectItemInfo.Invoke(this, new object[] { item });
		}

		/// <summary>
		/// These fields stay null until first use and are then filled lazily by
		/// RecomputeStarColumnWidths, SelectItem and UnselectItem.
		/// </summary>
		private ScrollViewer ScrollViewer;
		private MethodInfo ComputeStarColumnWidths;
		private MethodInfo SelectItemInfo;
		private MethodInfo UnselectItemInfo;
    }
}
