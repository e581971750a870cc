// Stand-in for the DevExpress WPF GridControl, TableView and GridColumn: WPF's own DataGrid shows
// the rows. The view says whether the grid may be edited, may refuse its context menu and tells
// of a double-clicked row; a column's cell template sees the cell as the grid's View and the
// row's RowData.RowHandle.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public class GridControl : DataGrid
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(TableView), typeof(GridControl), new PropertyMetadata(null, OnViewChanged));

        public GridControl()
        {
            ContextMenuOpening += (sender, e) => e.Handled = View != null && View.RaiseShowGridMenu();
            MouseDoubleClick += (sender, e) =>
            {
                if (View != null && ContainerFromElement(this, e.OriginalSource as DependencyObject) is DataGridRow)
                    View.RaiseRowDoubleClick();
            };
        }

        public TableView View
        {
            get { return (TableView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridControl grid = (GridControl)d;
            TableView view = (TableView)e.NewValue;
            if (view != null)
            {
                view.DataControl = grid;
                grid.IsReadOnly = !view.AllowEditing;
            }
        }

        /// <summary>
        /// The index in ItemsSource of the row shown at the given handle (its position after
        /// sorting and filtering); -1 when there is no such row.
        /// </summary>
        public int GetListIndexByRowHandle(int rowHandle)
        {
            if (rowHandle < 0 || rowHandle >= Items.Count)
                return -1;
            object row = Items[rowHandle];
            IList list = ItemsSource as IList;
            if (list != null)
                return list.IndexOf(row);
            int index = 0;
            foreach (object item in ItemsSource ?? Items)
            {
                if (Equals(item, row))
                    return index;
                index++;
            }
            return -1;
        }
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public class GridMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Set to keep the grid's menu from showing.
        /// </summary>
        public bool Handled { get; set; }
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    public class RowDoubleClickEventArgs : EventArgs
    {
    }

    public class TableView : FrameworkContentElement
    {
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            "AllowEditing", typeof(bool), typeof(TableView), new PropertyMetadata(false, OnAllowEditingChanged));

        public bool AllowEditing
        {
            get { return (bool)GetValue(AllowEditingProperty); }
            set { SetValue(AllowEditingProperty, value); }
        }

        /// <summary>
        /// The grid that shows this view.
        /// </summary>
        public GridControl DataControl { get; internal set; }

        /// <summary>
        /// Raised before the grid's context menu opens.
        /// </summary>
        public event GridMenuEventHandler ShowGridMenu;

        /// <summary>
        /// Raised when a row of the grid is double-clicked.
        /// </summary>
        public event RowDoubleClickEventHandler RowDoubleClick;

        internal void RaiseRowDoubleClick()
        {
            if (RowDoubleClick != null)
                RowDoubleClick(this, new RowDoubleClickEventArgs());
        }

        internal bool RaiseShowGridMenu()
        {
            GridMenuEventArgs args = new GridMenuEventArgs();
            if (ShowGridMenu != null)
                ShowGridMenu(this, args);
            return args.Handled;
        }

        private static void OnAllowEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TableView view = (TableView)d;
            if (view.DataControl != null)
                view.DataControl.IsReadOnly = !(bool)e.NewValue;
        }
    }

    /// <summary>
    /// A column whose CellTemplate shows each row through a GridCellData.
    /// </summary>
    public class GridColumn : DataGridTemplateColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            GridControl grid = (GridControl)DataGridOwner;
            ContentPresenter presenter = new ContentPresenter { ContentTemplate = CellTemplate };
            presenter.Content = new GridCellData(grid.View, new RowData(new RowHandle(grid.Items.IndexOf(dataItem))));
            return presenter;
        }
    }

    /// <summary>
    /// What a cell template binds to: the grid's view and the cell's row.
    /// </summary>
    public class GridCellData
    {
        public GridCellData(TableView view, RowData rowData)
        {
            View = view;
            RowData = rowData;
        }

        public TableView View { get; private set; }

        public RowData RowData { get; private set; }
    }

    public class RowData
    {
        public RowData(RowHandle rowHandle)
        {
            RowHandle = rowHandle;
        }

        public RowHandle RowHandle { get; private set; }
    }

    /// <summary>
    /// A row's position among the grid's shown rows.
    /// </summary>
    public class RowHandle
    {
        public RowHandle(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }
}
