/*
 * Presents an information-table sheet item as a plot and keeps the plot and the model in step.
 * UpdatePropertiesFromModel refreshes the cached title settings from the item. ApplyPlotSettings
 * then pushes title, border, number formatting and row content into the PlotControl. Edits made in
 * the plot come back through FormulaChanged and RowDeleted, which run undoable-style actions on
 * Model rather than changing the item directly. The computed row results return through the
 * SynchResults callback, and ExportInformation hands out the plot's grid transposed.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class InformationPlotSheetItemPresenter
    : PlotSheetItemPresenter
    {
        #region Data Members

        /// <summary>
        /// Filled from the item by the visitor call in UpdatePropertiesFromModel and read later in
        /// ApplyPlotSettings.
        /// </summary>
        private PlotTitleSettings TitleSettings;

        #endregion

        #region Constructors

        public InformationPlotSheetItemPresenter(
            ISheetItemHost host,
            SheetItemNode node)
        :
            base(host, node)
        {
            TitleSettings = new PlotTitleSettings();
        }

        #endregion

        #region Public Methods

        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        protected internal override BaseTool CreateInteractionTool()
        {
            // Only interactive mode gets a tool. Print mode gets none, and any other mode throws.
            switch (Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    return new InformationPlotSheetItemInteractionTool(View);

                case InteractionMode.Print:
                    return null;

                default: throw new InvalidOperationException();
            }
        }

        public override bool SupportsActiveTool
        {
            get { return Host.CurrentSheetToolType == SheetTool.Selection; }
        }

        protected override void UpdatePropertiesFromModel()
        {
            // Item.Accept lets the item copy its title values into TitleSettings before the base
            // class refreshes the rest.
            Item.Accept(TitleSettings);

            base.UpdatePropertiesFromModel();
        }

        protected internal override void ApplyPlotSettings(
            PlotControl plot)
        {
            plot.PlotType = PlotType.Information;
            // Rollover and selection highlight appear only in interactive mode, so printed output
            // never shows them.
            plot.IsRolloverEnabled = Host.InteractionMode == InteractionMode.Interactive;
            plot.Highlight = Item.IsSelected && Host.InteractionMode == InteractionMode.Interactive;

            // Titles stay on one line only when the user option is set and the host is a report
            // sheet.
            bool noWrap = Settings.Default.User_Options_Title_NoWrap_In_ReportSheet && Host is ReportSheetPresenter;
            TitleSettings.ApplySettings(plot, noWrap);
            ApplyPlotBorderSettings(plot);
            ApplyPlotFormattingSettings(plot);
            ApplyPlotContentSettings(plot);

            base.ApplyPlotSettings(plot);
        }

        #endregion

        #region Implementation

        private void ApplyPlotBorderSettings(
            PlotControl plot)
        {
            // Borders are hidden by making all four axis lines transparent rather than removing
            // the axes.
            SolidColorBrush borderBrush = Item.ShowBorders ? Brushes.Black : Brushes.Transparent;

            plot.PlotSurface.XAxis1.Line.Stroke = borderBrush;
            plot.PlotSurface.XAxis2.Line.Stroke = borderBrush;
            plot.PlotSurface.YAxis1.Line.Stroke = borderBrush;
            plot.PlotSurface.YAxis2.Line.Stroke = borderBrush;

            plot.PlotSurface.Title.ApplyTitleTextFormat(Item.TitleFormat);

            LabeledAxis xAxis = (LabeledAxis)plot.PlotSurface.XAxis1;
            // The x-axis labels act as configuration links and show only in interactive mode with
            // ShowConfigLinks set.
            xAxis.ShowLabels = Host.InteractionMode == InteractionMode.Interactive && Item.ShowConfigLinks;
        }

        private static void ApplyPlotFormattingSettings(
            PlotControl plot)
        {
            StatisticsPlot statsPlot = plot.StatisticsSurface.Plot;
            Settings _settings = Settings.Default;

            statsPlot.FractionalNumberDecimalDigits = _settings.User_Options_Statistics_Float_NumberDecimalPlaces;
            statsPlot.PercentValueDecimalDigits = _settings.User_Options_Statistics_Percent_NumberDecimalPlaces;
            statsPlot.UseFractionalNumberGroupSeparator = _settings.User_Options_Statistics_Float_UseThousandsSeparator;
            statsPlot.UseWholeNumberGroupSeparator = _settings.User_Options_Statistics_Integer_UseThousandsSeparator;
        }

        private void ApplyPlotContentSettings(
            PlotControl plot)
        {
            var item = Item;
            var plotLayer = (InformationPlot)plot.PlotSurface.PlotLayer;

            // The plot layer reports its computed row results through this delegate, and they are
            // forwarded to the item.
            plotLayer.SynchResults = SynchronizeRowResult;
            plotLayer.Context = item.InterpreterContext;
            plotLayer.EvenRowBackground = ColorPalette.BrushFromPatternColor(item.EvenColor);
            plotLayer.OddRowBackground = ColorPalette.BrushFromPatternColor(item.OddColor);
            plotLayer.IsComputeEngineVisible = IsSheetItemDisplayed;
            // Tag points back to this presenter so code holding the plot layer can reach it.
            plotLayer.Tag = this;
            plotLayer.FontFamily = new FontFamily(Item.StatisticsFormat.FontFamily);
            plotLayer.FontSize = Item.StatisticsFormat.FontSize.ToDouble();
            plotLayer.FontWeight = Item.StatisticsFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
            plotLayer.Foreground = ColorPalette.BrushFromPatternColor(Item.StatisticsFormat.ForegroundColor.Value);
            // Existing parameters are reused by index and new ones are appended as needed. Column
            // 0 is the description and column 1 the value. For example, with 5 parameters and 3
            // rows, the first 3 are overwritten and the loop below removes 2.
            for (int i = 0; i < item.RowCount; i++)
            {
                var row = item[i];
                var parameter = i < plotLayer.Parameters.Count ? plotLayer.Parameters[i] : plotLayer.AddParameter();

                parameter.Description = row[0];
                parameter.Value = row[1];
            }

            while (plotLayer.Parameters.Count > item.RowCount)
                plotLayer.RemoveParameter();
        }

        private void SynchronizeRowResult(List<InformationSheetItemRowResult> resultlist)
        {
            Item.UpdateResults(resultlist);
        }

        /// <summary>
        /// This item exports only information; its statistics and comparison exports are null.
        /// </summary>
        public override StatisticsAccumulationInput ExportStatistics()
        {
            return null;
        }

        public override StatisticsAccumulationInput ExportInformation()
        {
            // Transposes the exported grid so that a 3-row by 2-column result becomes 2 rows by 3
            // columns.
            string[,] data = View.PlotDisplay.PlotSurface.PlotLayer.Export(false);
            int nRow = data.GetLength(0), nCol = data.GetLength(1);
            string[,] flippedData = new string[nCol, nRow];
            for (int col = 0; col < nCol; col++)
            {
                for (int row = 0; row < nRow; row++)
                    flippedData[col, row] = data[row, col];
            }

            return new StatisticsAccumulationInput(flippedData, null);
        }

        public override StatisticsAccumulationInput ExportComparison()
        {
            return null;
        }

        public void FormulaChanged(int rowIndex, int columnIndex, string text)
        {
            // An index at or past RowCount means a new row is being typed, so an add action runs
            // and the index itself is not passed on.
            if(rowIndex < Item.RowCount)
                Model.Execute(new ModifyInformationTableRowAction(new SheetItemSelection(this), rowIndex, columnIndex, text));
            else
                Model.Execute(new AddInformationTableRowAction(new SheetItemSelection(this), columnIndex, text));
        }

        public void RowDeleted(int rowIndex)
        {
            Model.Execute(new DeleteInformationTableRowAction(new SheetItemSelection(this), rowIndex));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns null when the node's item is not an InformationSheetItem.
        /// </summary>
        public InformationSheetItem Item
        {
            get { return Node.Item as InformationSheetItem; }
        }

        #endregion
    }
}
