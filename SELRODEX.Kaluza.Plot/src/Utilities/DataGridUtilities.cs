/*
 * Locates row and cell containers inside a WPF DataGrid and searches the visual tree, forcing
 * containers into existence when they have not been generated yet. Row lookup falls back to a
 * layout pass and scrolling the item into view. Cell lookup builds on the row lookup, finding the
 * row's cells presenter and repeating the same fallback per column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot.Utilities
{
    public class DataGridUtilities
    {
        /// <summary>
        /// ContainerFromIndex returns null for a row that has not been generated, such as a
        /// virtualized row off screen. In that case the grid is laid out and scrolled to the item
        /// before asking again, and index must be valid for grid.Items.
        /// </summary>
        public static DataGridRow GetRow(DataGrid grid, int index)
        {
            DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (row == null)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>
        /// The search is depth-first: each child is tested, then its whole subtree is searched
        /// before the next sibling, and null is returned when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// The walk starts at d itself, so an element already of type T comes back unchanged, and
        /// reaching the root yields null.
        /// </summary>
        public static T GetParent<T>(DependencyObject d) where T : class
        {
            while (d != null && !(d is T))
            {
                d = VisualTreeHelper.GetParent(d);
            }
            return d as T;
        }

        public static DataGridCell GetCell(DataGrid host, int rowIndex, int columnIndex)
        {
            DataGridRow row = GetRow(host, rowIndex);
            if (row == null)
                return null;

            return GetCell(host, row, columnIndex);
        }

        public static DataGridCell GetCell(DataGrid host, DataGridRow row, int columnIndex)
        {
            if (row == null) 
                return null;

            // The presenter may not exist until the row's template is applied, so ApplyTemplate is
            // called once before searching again.
            DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                row.ApplyTemplate();
                presenter = GetVisualChild<DataGridCellsPresenter>(row);
            }
            DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            if (cell == null)
            {
                host.UpdateLayout();
                host.ScrollIntoView(row, host.Columns[columnIndex]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            }
            return cell;
        }

        /// <summary>
        /// On either failure both indexes stay -1. columnIndex is DisplayIndex, the column's
        /// on-screen position.
        /// </summary>
        public static bool GetEditingCellInfo(DataGrid dataGrid, out int rowIndex, out int columnIndex)
        {
            rowIndex = -1;
            columnIndex = -1;

            if (dataGrid == null)
            {
                return false;
            }

            /// get current cell
            DataGridCellInfo currentCell = dataGrid.CurrentCell;
            /// get the row that the current cell belongs
            DataGridRow cellsrow = dataGrid.ItemContainerGenerator.ContainerFromItem(currentCell.Item) as DataGridRow;
            /// value is null when no row has been selected
            if (cellsrow == null)
            {
                return false;
            }
            /// set the cell's column index
            columnIndex = currentCell.Column.DisplayIndex;
            /// set the row index
            rowIndex = cellsrow.GetIndex();

            return true;
        }
    }
}
