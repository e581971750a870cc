/*
 * Builds a two-dimensional string grid of a plot's statistics for export, with one Visit overload
 * per plot type, and GetExportData returns it. Most visits follow the same order. They flag the
 * layer as exporting and push the statistics definitions and then the values to the compute
 * engine. They then allocate _Data and reset _RowIndex, write the optional header row, and write
 * one row per statistics row that is not hidden. Each of those rows starts with data set, gate and
 * axis prefix cells. Finally the layer's flag is restored and FinishExport deletes compute engine
 * data that is neither exported nor shown. _Data and _RowIndex are shared state, so the grid must
 * be allocated before the header, and the header written before the rows. Information plots
 * instead evaluate formulas, and cell cycle layers write a single row from the CellCycleResults
 * given to the constructor.
 */
using System;
using System.Data;
using DataColumn = System.Data.DataColumn;
using System.Linq;
using System.Windows.Threading;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot.Layers;
using SELRODEX.Kaluza.Plot.Layers.InformationExPlot;
using InformationParameter = SELRODEX.Kaluza.Plot.InformationParameter;

namespace SELRODEX.Kaluza.Plot
{
    public class ExportStatisticsValuesVisitor : BaseStatisticsVisitor
    {
        #region Constructors

        /// <summary>
        /// Leaves _CellCycleResults unset. Visiting a CellCycle layer needs the other constructor,
        /// because ExportCellCycleResults reads every value from _CellCycleResults.
        /// </summary>
        public ExportStatisticsValuesVisitor(IStatisticsHost host, bool includeHeaders) : base(host)
        {
            _IncludeHeaders = includeHeaders;
        }

        public ExportStatisticsValuesVisitor(IStatisticsHost host, CellCycleResults cellcycleresults, bool includeHeaders) : base(host)
        {
            _CellCycleResults = cellcycleresults;
            _IncludeHeaders = includeHeaders;

        }
        #endregion

        #region Properties

        public bool IncludeHeaders
        {
            get { return _IncludeHeaders; }
        }

        /// <summary>
        /// Width of the statistics part of a row, counting every export column whether visible or
        /// not. Hidden columns keep their slot, and ExportRow leaves those cells null.
        /// </summary>
        protected virtual int ExportColumnCount
        {
            get { return Host.Columns.Count(column => column.IsExportColumn); }
        }

        /// <summary>
        /// Width used by legend export: export columns that are population statistics, gate title
        /// or logical columns. It must use the same filter as ExportPopulationColumnHeaders and
        /// ExportPopulationRow so that the writes fit the grid.
        /// </summary>
        protected virtual int ExportPopulationColumnCount
        {
            get { return Host.Columns.Count(column => column.IsExportColumn && (column.IsPopulationStatisticsColumn || column.IsGateTitleColumn || column.IsLogicalColumn)); }
        }

        protected int HeaderRowCount
        {
            get { return _IncludeHeaders ? 1 : 0; }
        }

        /// <summary>
        /// When statistics columns are not visible, only the header row is counted, which matches
        /// ExportRows and ExportPopulationRows, since both then write nothing. For example, with
        /// headers on and 4 rows of which 1 is hidden, the count is 1 + 3 = 4.
        /// </summary>
        protected virtual int ExportRowCount
        {
            get
            {
                var rowCount = HeaderRowCount;
                if (AreStatisticsColumnsVisible)
                {
                    rowCount += Host.Rows.Count(row => !row.IsHidden);
                }
                return rowCount;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns the grid filled by the last Visit, or null if none has run. Cells of hidden
        /// columns stay null.
        /// </summary>
        public string[,] GetExportData()
        {
            return _Data;
        }

        #endregion

        #region Visitor methods

        /// <summary>
        /// Two columns, description and value, with one row per parameter. The height comes from
        /// the parameter count rather than from ExportRowCount.
        /// </summary>
        public override void Visit(InformationPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                UpdateComputeEngineStatisticsDefinitions(layer);
                UpdateComputeEngineStatisticsValues(layer);

                // ExportRows(InformationPlot) writes one column per formula, so each parameter
                // must yield at most two formula results to fit this width.
                _Data = new string[HeaderRowCount + layer.Parameters.Count, 2];
                _RowIndex = 0;

                ExportColumnHeaders(PlotConstants.DescriptionColumnTitle, PlotConstants.ValueColumnTitle);
                ExportRows(layer);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        /// <summary>
        /// The grid's width comes from the plot's own column name list and its height from
        /// RowsCount, independent of the host's statistics columns.
        /// </summary>
        public override void Visit(InformationExPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                UpdateComputeEngineStatisticsDefinitions(layer);
                UpdateComputeEngineStatisticsValues(layer);

                string[] columnNameList = layer.GetColumnNameList();

                // Header titles come from GetColumnNameList, but the cells come from
                // GetColumnList, so the second must not return more columns than the first has
                // names.
                _Data = new string[HeaderRowCount + layer.RowsCount, columnNameList.Length];
                _RowIndex = 0;

                ExportColumnHeaders(columnNameList);
                ExportRows(layer);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        public override void Visit(LegendPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                // The width is four prefix columns plus only the population, gate title and
                // logical columns, rather than every export column.
                PrepareExport(layer, ExportPopulationColumnCount, StatisticsPrefixColumnCount);
                ExportPopulationColumnHeaders(StatisticsPrefixColumns);

                // This overload passes data set and gate names with null axis names, so the X and
                // Y prefix cells stay null.
                ExportPopulationRows(layer);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        public override void Visit(TreePlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                PrepareExport(layer, StatisticsPrefixColumnCount);
                ExportColumnHeaders(StatisticsPrefixColumns);

                // A null X axis makes GetParameterName return FormatLabel(null) for the X prefix
                // cell.
                ExportRows(layer, null, layer.YAxis);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }
        public override void Visit(OverlayPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                PrepareExport(layer, StatisticsPrefixColumnCount);
                ExportColumnHeaders(StatisticsPrefixColumns);

                // The overlay overload fills the four prefix cells from each overlay row rather
                // than from the plot's parent surface.
                ExportRows(layer);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }
        
        public override void Visit(CorrelationPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                // A prefix width of zero together with the empty prefix arrays below means headers
                // hold only statistics titles, and rows hold only statistics cells.
                PrepareExport(layer, 0);
                ExportColumnHeaders(new string[0]);

                ExportRows(new string[0]);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        public override void Visit(Histogram layer)
        {
            // A CellCycle layer reaching this overload is skipped. Its layout is written by
            // Visit(CellCycle) instead.
            if (layer is CellCycle)
                return;

            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                PrepareExport(layer, StatisticsPrefixColumnCount);
                ExportColumnHeaders(StatisticsPrefixColumns);

                ExportRows(layer, layer.XAxis, layer.YAxis);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }
        public override void Visit(CellCycle layer)
        {
            // The grid is the header row, if any, plus one result row. It is 4 prefix columns plus
            // the 9 cell cycle columns, 13 wide. No compute engine refresh is done for this
            // layout.
            PrepareCellCycleExport(StatisticsPrefixColumnCount);
            ExportCellCycleColumnHeaders(StatisticsPrefixColumns);

            ExportCellCycleResults(layer, layer.XAxis, layer.YAxis);

            layer.IsExport = true;

        }

        public override void Visit(RadarPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                PrepareExport(layer, StatisticsPrefixColumnCount);
                ExportColumnHeaders(StatisticsPrefixColumns);

                ExportRows(layer, null, null);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        public override void Visit(DensityPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                PrepareExport(layer, StatisticsPrefixColumnCount);
                ExportColumnHeaders(StatisticsPrefixColumns);

                ExportRows(layer, layer.XAxis, layer.YAxis);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        public override void Visit(ScatterPlot layer)
        {
            var isExportPreviously = layer.IsExport;
            try
            {
                layer.IsExport = true;

                PrepareExport(layer, StatisticsPrefixColumnCount);
                ExportColumnHeaders(StatisticsPrefixColumns);

                ExportRows(layer, layer.XAxis, layer.YAxis);
            }
            finally
            {
                layer.IsExport = isExportPreviously;
                FinishExport(layer);
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Definitions are pushed before values so that values are read for the current statistics.
        /// The grid is then sized: for example, headers on, 3 visible rows, 6 export columns and 4
        /// prefixes gives 4 rows by 10 columns.
        /// </summary>
        protected void PrepareExport(ComputedPlot plot, int prefixColumnCount)
        {
            UpdateComputeEngineStatisticsDefinitions(plot);
            UpdateComputeEngineStatisticsValues(plot);

            _Data = new string[ExportRowCount, ExportColumnCount + prefixColumnCount]; 
            _RowIndex = 0;
        }

        /// <summary>
        /// Always exactly one data row, plus the header row if included, so ExportCellCycleResults
        /// must write just one row.
        /// </summary>
        protected void PrepareCellCycleExport(int prefixColumnCount)
        {
            int number = HeaderRowCount + 1;

            _Data = new string[number, ExportCellCycleColumnCount + prefixColumnCount];
            _RowIndex = 0;
        }

        /// <summary>
        /// Takes the statistics width from the caller. Legend export passes
        /// ExportPopulationColumnCount here in place of ExportColumnCount.
        /// </summary>
        protected void PrepareExport(ComputedPlot plot, int exportPopulationColumnCount, int prefixColumnCount)
        {
            UpdateComputeEngineStatisticsDefinitions(plot);
            UpdateComputeEngineStatisticsValues(plot);

            _Data = new string[ExportRowCount, exportPopulationColumnCount + prefixColumnCount];
            _RowIndex = 0;
        }

        /// <summary>
        /// Titles follow StatisticsCellCycleColumns in the same order that ExportCellCycleResults
        /// writes the values, so reordering one requires reordering the other.
        /// </summary>
        private void ExportCellCycleColumnHeaders(params string[] prefixColumns)
        {
            if (!_IncludeHeaders)
                return;

            var columnIndex = 0;

            foreach (var prefixColumn in prefixColumns)
            {
                _Data[_RowIndex, columnIndex++] = FormatLabel(prefixColumn);
            }

            foreach (var statisticsColumn in StatisticsCellCycleColumns)
            {
                _Data[_RowIndex, columnIndex++] = FormatLabel(statisticsColumn);
            }

            _RowIndex++;
        }

        private void ExportCellCycleResults(CellCycle layer, LabeledAxis xAxis, LabeledAxis yAxis)
        {
            var dataSetName = GetDataSetName(layer.Parent);
            var gateName = GetInputGateName(layer.Parent);
            var xParameterName = GetParameterName(xAxis);
            var yParameterName = GetParameterName(yAxis);

            ExportCellCycleResults(dataSetName, gateName, xParameterName, yParameterName);

        }

        /// <summary>
        /// Prefix values are copied as given, without FormatLabel, because GetDataSetName,
        /// GetInputGateName and GetParameterName have already formatted them.
        /// </summary>
        private void ExportCellCycleResults(params string[] prefixColumns)
        {
            var columnIndex = 0;

            foreach (var prefixColumn in prefixColumns)
            {
                _Data[_RowIndex, columnIndex++] = prefixColumn;
            }

            // Each value uses the default value format, except AllEvents, which uses the
            // whole-number format with group separators. All of them are passed to the CSV
            // formatter as non-label strings.
            var g1 = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.G1Percentage);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(g1, false);

            var g2 = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.G2Percentage);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(g2, false);

            var s = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.SPercentage);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(s, false);

            var g1mean = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.G1Mean);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(g1mean, false);

            var g2mean = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.G2Mean);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(g2mean, false);

            var cv = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.G1CV);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(cv, false);

            var ratio = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.Ratio);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(ratio, false);

            var allevents = StatisticsFormatProviders.FormatValue(PlotConstants.WholeNumberWithGroupSeparatorFormat, _CellCycleResults.AllEvents);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(allevents, false);

            var diploid = StatisticsFormatProviders.FormatValue(PlotConstants.DefaultValueFormat, _CellCycleResults.DiploidPercentage);
            _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(diploid, false);

            _RowIndex++;
        }

        /// <summary>
        /// Writes every export column title, visible or not, so header positions line up with
        /// ExportRow, which advances its index past hidden columns as well.
        /// </summary>
        private void ExportColumnHeaders(params string[] prefixColumns)
        {
            if (!_IncludeHeaders)
                return;

            var columnIndex = 0;

            foreach (var prefixColumn in prefixColumns)
                _Data[_RowIndex, columnIndex++] = FormatLabel(prefixColumn);

            foreach (var statisticsColumn in Host.Columns.Where(column => column.IsExportColumn))
                _Data[_RowIndex, columnIndex++] = FormatLabel(statisticsColumn.Title);

            _RowIndex++;
        }

        /// <summary>
        /// Uses the same filter as ExportPopulationRow and ExportPopulationColumnCount, so each
        /// title sits above its values.
        /// </summary>
        private void ExportPopulationColumnHeaders(params string[] prefixColumns)
        {
            if (!_IncludeHeaders)
                return;

            var columnIndex = 0;

            foreach (var prefixColumn in prefixColumns)
                _Data[_RowIndex, columnIndex++] = FormatLabel(prefixColumn);

            foreach (var statisticsColumn in Host.Columns.Where(column => column.IsExportColumn && (column.IsPopulationStatisticsColumn || column.IsGateTitleColumn || column.IsLogicalColumn)))
                _Data[_RowIndex, columnIndex++] = FormatLabel(statisticsColumn.Title);

            _RowIndex++;
        }

        /// <summary>
        /// The formatter's label flag comes from each evaluation result, so label text and values
        /// are escaped differently.
        /// </summary>
        private void ExportRows(InformationPlot plot)
        {
            foreach (var param in plot.Parameters)
            {
                var columnIndex = 0;
                foreach (var formatResult in param.Formulas.Select(formula => plot.EvaluateFormula(formula)))
                {
                    _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(formatResult.Value, formatResult.IsLabel);
                }
                _RowIndex++;
            }

        }

        private void ExportRows(InformationExPlot plot)
        {
            foreach (DataRow row in plot.GetRows())
            {
                var columnIndex = 0;

                foreach (DataColumn column in plot.GetColumnList())
                {
                    // Each cell is looked up by column name and read as an InfoExCellUnit, and its
                    // formula is evaluated by the plot.
                    var cell = (row[column.ColumnName] as InfoExCellUnit);
                    var formula = cell.Formula;
                    var formatResult = plot.EvaluateFormula(formula);
                    _Data[_RowIndex, columnIndex++] = CsvFormatter.FormatExportString(formatResult.Value, formatResult.IsLabel);
                }
                _RowIndex++;
            }

        }
        private void ExportRows(OverlayPlot plot)
        {
            // Nothing is written when statistics columns are hidden, and ExportRowCount reserves
            // no rows for them in that case.
            if (!AreStatisticsColumnsVisible)
                return;

            var yGateName = GetParameterName(plot.YAxis);
            foreach (var statisticsRow in Host.Rows)
            {
                if (statisticsRow.IsHidden)
                    continue;

                // Every host row is cast to OverlayStatisticsRow, so this export needs a host
                // whose rows are all of that type.
                var row = (OverlayStatisticsRow)statisticsRow;
                var overlayYDataSetName = FormatLabel(row.OverlayParameter.DataSetName);
                var overlayYGateName = FormatLabel(row.OverlayParameter.FormattedGateName);
                var overlayYParameterName = FormatLabel(row.OverlayParameter.AxisParameter.Label);

                // The overlay's data set, gate and parameter labels and the plot's Y axis name
                // fill the cells under the data set, input gate, X axis and Y axis headers, in
                // that order.
                ExportRow(row,overlayYDataSetName,overlayYGateName,overlayYParameterName,yGateName);
            }
        }

        protected void ExportPopulationRows(ComputedPlot plot)
        {
            // A null parent surface gives FormatLabel(null) for both names.
            var dataSetName = GetDataSetName(plot.Parent);
            var gateName = GetInputGateName(plot.Parent);

            ExportPopulationRows(dataSetName, gateName, null, null);
        }

        protected void ExportPopulationRows(params string[] prefixColumns)
        {
            // When statistics columns are hidden no rows are written, matching ExportRowCount,
            // which then reserves only the header row.
            if (!AreStatisticsColumnsVisible)
                return;

            foreach (var row in Host.Rows.Where(row => !row.IsHidden))
                ExportPopulationRow(row, prefixColumns);
        }

        protected void ExportPopulationRow(StatisticsRow row, params string[] prefixColumns)
        {
            var columnIndex = 0;

            foreach (var prefixColumn in prefixColumns)
                _Data[_RowIndex, columnIndex++] = prefixColumn;

            // Filter must match ExportPopulationColumnHeaders and ExportPopulationColumnCount. A
            // column hidden for the host keeps its slot with a null cell, and string values are
            // escaped as labels.
            foreach (var cell in row.Cells.Where(cell => cell.Column.IsExportColumn && (cell.Column.IsPopulationStatisticsColumn || cell.Column.IsGateTitleColumn || cell.Column.IsLogicalColumn)))
            {
                if (cell.Column.IsVisible(Host))
                    _Data[_RowIndex, columnIndex] = CsvFormatter.FormatExportString(cell.GetExportFormattedValue(Host), cell.Value is string);

                columnIndex++;
            }

            _RowIndex++;
        }
        /// <summary>
        /// Builds the four prefix cells in header order. A null axis or a null parent surface puts
        /// FormatLabel(null) in that slot.
        /// </summary>
        private void ExportRows(ComputedPlot plot, LabeledAxis xAxis, LabeledAxis yAxis)
        {
            var dataSetName = GetDataSetName(plot.Parent);
            var gateName = GetInputGateName(plot.Parent);
            var xParameterName = GetParameterName(xAxis);
            var yParameterName = GetParameterName(yAxis);
            string[] prefixColumns = new[]{dataSetName, gateName, xParameterName, yParameterName};
            ExportRows(prefixColumns);
        }

        private void ExportRows(params string[] prefixColumns)
        {
            if (!AreStatisticsColumnsVisible)
                return;

            foreach (var row in Host.Rows.Where(row => !row.IsHidden))
                ExportRow(row, prefixColumns);
        }

        /// <summary>
        /// Hidden export columns still advance columnIndex so later cells stay under their headers.
        /// For example, with 4 prefixes and columns A visible, B hidden and C visible, A goes to
        /// column 4, B's column 5 stays null and C goes to column 6.
        /// </summary>
        private void ExportRow(StatisticsRow row, params string[] prefixColumns)
        {
            var columnIndex = 0;

            foreach (var prefixColumn in prefixColumns)
                _Data[_RowIndex, columnIndex++] = prefixColumn;

            foreach (var cell in row.Cells.Where(cell => cell.Column.IsExportColumn))
            {
                if (cell.Column.IsVisible(Host))
                    _Data[_RowIndex, columnIndex] = CsvFormatter.FormatExportString(cell.GetExportFormattedValue(Host), cell.Value is string);

                columnIndex++;
            }

            _RowIndex++;
        }

        /// <summary>
        /// Runs in every Visit's finally block after the layer's flag is restored. Host statistics
        /// are deleted only when the host is not exporting and either its compute engine or its
        /// user interface is not visible. The plot's definitions are deleted under the same test on
        /// the plot's own flags.
        /// </summary>
        protected void FinishExport(ComputedPlot plot)
        {
            // No point cleaning up if host is visible
            if (!Host.IsExport)
            {
                if (!Host.IsComputeEngineVisible || !Host.IsUserInterfaceVisible)
                    DeleteComputeEngineStatistics();
            }

            if (!plot.IsExport)
            {
                if (!plot.IsComputeEngineVisible || !plot.IsUserInterfaceVisible)
                    plot.DeleteComputeEngineDefinitions();
            }
        }

        /// <summary>
        /// Pushes statistics definitions into the plot through a visitor. When a current compute
        /// engine exists, it then calls Wait twice at Loaded dispatcher priority before values are
        /// requested.
        /// </summary>
        private void UpdateComputeEngineStatisticsDefinitions(ComputedPlot plot)
        {
            var queryVisitor = new UpdateComputeEngineStatisticsDefinitionsVisitor(Host);

            plot.Accept(queryVisitor);

            if (KaluzaComputeEngine.Current != null)
            {
                KaluzaComputeEngine.Current.Wait(DispatcherPriority.Loaded);
                KaluzaComputeEngine.Current.Wait(DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Fills the host's statistics values by visiting the plot. This must follow the
        /// definitions update.
        /// </summary>
        private void UpdateComputeEngineStatisticsValues(ComputedPlot plot)
        {
            var updateVisitor = new UpdateStatisticsValuesVisitor(Host);
            plot.Accept(updateVisitor);
        }

        /// <summary>
        /// Takes the text of the axis's first label, so an axis needs at least one label. A null
        /// axis yields FormatLabel(null).
        /// </summary>
        private static string GetParameterName(LabeledAxis axis)
        {
            return FormatLabel(axis != null ? axis.Labels[0].Text : null);
        }

        private static string GetDataSetName(PlotSurface plotSurface)
        {
            return FormatLabel(plotSurface != null ? plotSurface.Title.DataSet.Text : null);
        }

        private static string GetInputGateName(PlotSurface plotSurface)
        {
            return FormatLabel(plotSurface != null ? plotSurface.Title.Gate.Text : null);
        }

        /// <summary>
        /// Every label goes through the CSV formatter with the label flag set, so titles and names
        /// are escaped the same way.
        /// </summary>
        protected static string FormatLabel(string label)
        {
            return CsvFormatter.FormatExportString(label, true);
        }

        #endregion

        #region Private data

        protected readonly bool _IncludeHeaders;
        /// <summary>
        /// Titles of the four prefix columns, in the order the prefix values are passed: data set,
        /// input gate, X axis, Y axis.
        /// </summary>
        private static readonly string[] StatisticsPrefixColumns = {PlotConstants.DataSetColumnTitle,
                                                                    PlotConstants.InputGateColumnTitle,
                                                                    PlotConstants.XAxisColumnTitle,
                                                                    PlotConstants.YAxisColumnTitle};

        /// <summary>
        /// Nine titles, in the order ExportCellCycleResults writes the matching values.
        /// </summary>
        private static readonly string[] StatisticsCellCycleColumns = {PlotConstants.G1Title,
                                                                    PlotConstants.G2Title,
                                                                    PlotConstants.STitle,
                                                                    PlotConstants.G1MeanTitle,
                                                                    PlotConstants.G2MeanTitle,
                                                                    PlotConstants.CVTitle,
                                                                    PlotConstants.RatioTitle,
                                                                    PlotConstants.AllEventsTitle,
                                                                    PlotConstants.DiploidTitle
        };

        /// <summary>
        /// Four, used by most Visit methods as the prefix width.
        /// </summary>
        private static readonly int StatisticsPrefixColumnCount = StatisticsPrefixColumns.Length;

        /// <summary>
        /// Set only by the three-argument constructor and read only by the cell cycle export.
        /// </summary>
        protected CellCycleResults _CellCycleResults;
        /// <summary>
        /// The grid being filled, with _RowIndex as the next row to write. Each Prepare method and
        /// the information plot visits reset both.
        /// </summary>
        protected string[,] _Data;
        protected int _RowIndex;

        static readonly int ExportCellCycleColumnCount = StatisticsCellCycleColumns.Length;

        #endregion
    }
}
