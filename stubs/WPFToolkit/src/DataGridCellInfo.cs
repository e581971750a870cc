// Stand-in for the WPF Toolkit's DataGridCellInfo: a cell's item and column, held as WPF's own
// DataGridCellInfo and converted to and from it where a WPF DataGrid takes or gives one.
namespace Microsoft.Windows.Controls
{
    public struct DataGridCellInfo
    {
        private readonly System.Windows.Controls.DataGridCellInfo _CellInfo;

        public DataGridCellInfo(object item, System.Windows.Controls.DataGridColumn column)
        {
            _CellInfo = new System.Windows.Controls.DataGridCellInfo(item, column);
        }

        public DataGridCellInfo(System.Windows.Controls.DataGridCell cell)
        {
            _CellInfo = new System.Windows.Controls.DataGridCellInfo(cell);
        }

        private DataGridCellInfo(System.Windows.Controls.DataGridCellInfo cellInfo)
        {
            _CellInfo = cellInfo;
        }

        public object Item
        {
            get { return _CellInfo.Item; }
        }

        public System.Windows.Controls.DataGridColumn Column
        {
            get { return _CellInfo.Column; }
        }

        public static implicit operator System.Windows.Controls.DataGridCellInfo(DataGridCellInfo cellInfo)
        {
            return cellInfo._CellInfo;
        }

        public static implicit operator DataGridCellInfo(System.Windows.Controls.DataGridCellInfo cellInfo)
        {
            return new DataGridCellInfo(cellInfo);
        }
    }
}
