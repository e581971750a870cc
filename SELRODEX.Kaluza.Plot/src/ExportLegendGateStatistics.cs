/*
 * Copies a legend plot's statistics table into the base visitor's string grid. Unlike the base
 * legend export, it writes no data set, gate or axis prefix columns. Only export columns that are
 * also visible for the host are written. Visit marks the layer as exporting and lets the base
 * refresh the compute engine statistics. The grid is sized from the two overridden counts, and
 * then the optional header row and one row per row that is not hidden are written. The layer's
 * flag is restored before FinishExport decides what compute engine data to delete.
 */
using SELRODEX.Kaluza.Core;
using System.Linq;

namespace SELRODEX.Kaluza.Plot
{
    public class ExportLegendGateStatistics : ExportStatisticsValuesVisitor
    {
        #region Constructors

        public ExportLegendGateStatistics(IStatisticsHost host, bool includeHeaders) : base(host, includeHeaders)
        {
        }

        #endregion

        #region Visitor methods

        /// <summary>
        /// Counts the header row plus every row that is not hidden. Unlike the base count, it does
        /// not depend on AreStatisticsColumnsVisible, which matches ExportRows below, since that
        /// method has no such check either.
        /// </summary>
        protected override int ExportRowCount
        {
            get
            {
                var rowCount = HeaderRowCount;
                rowCount += Host.Rows.Count(row => !row.IsHidden);
                return rowCount;
            }
        }

        /// <summary>
        /// Only columns that are both export columns and visible for the host are counted, using
        /// the same filter as the header and row writers. For example, 5 export columns with 2
        /// hidden gives a width of 3.
        /// </summary>
        protected override int ExportColumnCount
        {
            get { return Host.Columns.Count(column => (column.IsExportColumn && column.IsVisible(Host))); }
        }

        public override void Visit(LegendPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                // A prefix width of zero makes the grid exactly ExportColumnCount wide, so the
                // header and rows start at column 0.
                PrepareExport(layer, 0);
                ExportColumnHeaders();

                ExportRows();
            }
            finally
            {
                // Restored before FinishExport, because FinishExport reads the plot's IsExport
                // flag to decide whether to delete the plot's compute engine definitions.
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        #endregion

        #region Helper methods

        private void ExportColumnHeaders()
        {
            if (!_IncludeHeaders)
                return;

            var columnIndex = 0;

            foreach (var statisticsColumn in Host.Columns.Where(column => (column.IsExportColumn && column.IsVisible(Host))))
                _Data[_RowIndex, columnIndex++] = FormatLabel(statisticsColumn.Title);

            _RowIndex++;
        }

        private void ExportRows()
        {
            foreach (var row in Host.Rows.Where(row => !row.IsHidden))
            {
                var columnIndex = 0;

                foreach (var cell in row.Cells.Where(cell => (cell.Column.IsExportColumn && cell.Column.IsVisible(Host))))
                {
                    if (cell.Column.IsVisible(Host))
                        _Data[_RowIndex, columnIndex] = CsvFormatter.FormatExportString(cell.GetExportFormattedValue(Host), cell.Value is string);

                    columnIndex++;
                }

                _RowIndex++;
            }
        }

        #endregion
    }
}
