/*
 * Runs a statistics export as progress-dialog work for the selected worklist entry. It walks every
 * node of either all sheets or only the selected sheet, renders each one through a
 * RegularNodeWrapper hosted by this object, and passes the presenter's statistics, cell-cycle,
 * comparison and information exports to the caller's accumulators. Compared sheets are skipped,
 * and report sheets add their master nodes after their regular nodes. Nothing here writes the
 * accumulators to a file. The ISheetItemHost members report fixed print-mode values, so nodes
 * render without a visible sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    public class StatisticsConstituent : ProgressConstituent, ISheetItemHost
    {
        private AnalysisModel _Model;
        private WorklistEntry _SelectedEntry;
        private Model.Sheet _Sheet;
        private StatisticsAccumulator CellCycleCsvAccumulator;
        private StatisticsAccumulator StatisticsCsvAccumulator;
        private StatisticsAccumulator InformationCsvAccumulator;
        private StatisticsAccumulator ComparisonCsvAccumulator;
        private StatisticsAccumulator InformationSheetCsvAccumulator;
        private int ProgressMaximum = 0;
        private int ProgressValue = 0;
        private StatisticExportType _ExportType;

        public static void ExecuteExport(AnalysisModel model, WorklistEntry entry, StatisticsAccumulator statisticsCsvAccumulator, StatisticsAccumulator informationCsvAccumulator, StatisticsAccumulator comparisonCsvAccumulator, StatisticsAccumulator cellcycleCsvAccumulator, StatisticsAccumulator InformationSheetCsvAccumulator, StatisticExportType exportType)
        {
            if (model == null) { throw new ArgumentNullException("model"); }
            if (entry == null) { throw new ArgumentNullException("entry"); }
            if (statisticsCsvAccumulator == null) { throw new ArgumentNullException("statisticsCsvAccumulator"); }
            if (informationCsvAccumulator == null) { throw new ArgumentNullException("informationCsvAccumulator"); }
            if (comparisonCsvAccumulator == null) { throw new ArgumentNullException("comparisonCsvAccumulator"); }
            if (InformationSheetCsvAccumulator == null) { throw new ArgumentNullException("informationsheetCsvAccumulator"); }

            ProgressDialog.DoWork(new StatisticsConstituent(model, entry, statisticsCsvAccumulator, informationCsvAccumulator, comparisonCsvAccumulator, cellcycleCsvAccumulator, InformationSheetCsvAccumulator, exportType));
        }

        /// <summary>
        /// _SelectedEntry must be assigned before the loop, which reads the protocol through the
        /// WorklistEntry property. The progress maximum counts the nodes and report master nodes of
        /// every sheet in the protocol, compared sheets included, whatever the export type.
        /// </summary>
        private StatisticsConstituent(AnalysisModel model, WorklistEntry entry, StatisticsAccumulator statisticsCsvAccumulator, StatisticsAccumulator informationCsvAccumulator, StatisticsAccumulator comparisonCsvAccumulator, StatisticsAccumulator cellcycleCsvAccumulator, StatisticsAccumulator informationSheetCsvAccumulator, StatisticExportType exportType)
            : base(false)
        {
            _Model = model;
            _SelectedEntry = entry;
            StatisticsCsvAccumulator = statisticsCsvAccumulator;
            InformationCsvAccumulator = informationCsvAccumulator;
            ComparisonCsvAccumulator = comparisonCsvAccumulator;
            CellCycleCsvAccumulator = cellcycleCsvAccumulator;
            InformationSheetCsvAccumulator = informationSheetCsvAccumulator;
            _ExportType = exportType;
            foreach (Model.Sheet Sheet in WorklistEntry.Protocol.Sheets)
            {
                ProgressMaximum += Sheet.Count();
                ReportSheet reportSheet = Sheet as ReportSheet;
                if (reportSheet != null) 
                {
                    ProgressMaximum += reportSheet.MasterNodes.Count();
                }
            }
        }

        /// <summary>
        /// Any other export type does nothing, and OnComplete is then not called.
        /// </summary>
        public override void DoWork()
        {
            switch (_ExportType)
            {
                case StatisticExportType.AllSheets:
                    ExportStatisticsAllSheet();
                    break;
                case StatisticExportType.CurrentSheet:
                    ExportStatisticsCurrentSheet();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// _Sheet is set before a sheet's nodes are wrapped, so the Sheet property reports the
        /// sheet being exported.
        /// </summary>
        private void ExportStatisticsAllSheet()
        {
            this.FireProgressUpdate();

            IEnumerable<Model.SheetItemNode> nodes;
            foreach (Model.Sheet sheet in WorklistEntry.Protocol.Sheets)
            {
                if (sheet is ComparedSheet)
                    continue;
                
                _Sheet = sheet;

                nodes = sheet;
                ReportSheet reportSheet = sheet as ReportSheet;
                if (reportSheet != null)
                {
                    nodes = nodes.Concat(reportSheet.MasterNodes);
                }
                
                foreach (Model.SheetItemNode node in nodes)
                {
                    // The wrapper uses this object as its host and is disposed in finally even
                    // when an export throws. Such an exception still ends the export, so
                    // OnComplete is not reached.
                    RegularNodeWrapper wrapper = new RegularNodeWrapper(node, this);
                    try
                    {
                        wrapper.Update();

                        // Each data row of these exports becomes its own output row.
                        this.StatisticsCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportStatistics());
                        this.CellCycleCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportCellCycle());

                        // A blank line follows only a node whose comparison export held data,
                        // separating the nodes' blocks in that output.
                        if (this.ComparisonCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportComparison()))
                        {
                            this.ComparisonCsvAccumulator.AccumulateBlankLine();
                        }

                        // InformationEx plot presenters get one row per data row. Every other
                        // presenter's information joins one shared row, which gains
                        // duplicate-header columns as needed and throws InvalidOperationException
                        // for an export with data but fewer than two rows.
                        if (wrapper.Presenter is InformationExPlotSheetItemPresenter)
                        {
                            this.InformationSheetCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportInformation());
                        }
                        else
                        {
                            this.InformationCsvAccumulator.AccumulateToSingleLine(wrapper.Presenter.ExportInformation());
                        }
                    }
                    finally
                    {
                        if (wrapper != null) { ((IDisposable)wrapper).Dispose(); }
                    }

                    // Progress is reported once before the first node and once after each node.
                    // ProgressValue is post-incremented, so the first report shows 0.
                    this.FireProgressUpdate();
                }
            }

            // Closes the shared information row once, after all nodes, so all nodes' information
            // ends up on a single line.
            InformationCsvAccumulator.EndSingleLineAccumulation();
            this.OnComplete();
        }

        /// <summary>
        /// Same steps as ExportStatisticsAllSheet, for the selected sheet only. A compared sheet
        /// returns before OnComplete.
        /// </summary>
        private void ExportStatisticsCurrentSheet()
        {
            this.FireProgressUpdate();

            Model.Sheet sheet = WorklistEntry.Protocol.Sheets.SelectedSheet;

            if (sheet is ComparedSheet)
                return;

            _Sheet = sheet;

            IEnumerable<Model.SheetItemNode> nodes = sheet;
            ReportSheet reportSheet = sheet as ReportSheet;
            if (reportSheet != null)
            {
                nodes = nodes.Concat(reportSheet.MasterNodes);
            }

            foreach (Model.SheetItemNode node in nodes)
            {
                RegularNodeWrapper wrapper = new RegularNodeWrapper(node, this);
                try
                {
                    wrapper.Update();

                    this.StatisticsCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportStatistics());
                    this.CellCycleCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportCellCycle());

                    if (this.ComparisonCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportComparison()))
                    {
                        this.ComparisonCsvAccumulator.AccumulateBlankLine();
                    }

                    if (wrapper.Presenter is InformationExPlotSheetItemPresenter)
                    {
                        this.InformationSheetCsvAccumulator.AccumulateToManyLines(wrapper.Presenter.ExportInformation());
                    }
                    else
                    {
                        this.InformationCsvAccumulator.AccumulateToSingleLine(wrapper.Presenter.ExportInformation());
                    }
                }
                finally
                {
                    if (wrapper != null) { ((IDisposable)wrapper).Dispose(); }
                }

                this.FireProgressUpdate();
            }

            InformationCsvAccumulator.EndSingleLineAccumulation();
            this.OnComplete();
        }

        /// <summary>
        /// Cancellation is ignored, so a started export runs to the end.
        /// </summary>
        public override void Cancel()
        {
            // Do nothing
        }

        /// <summary>
        /// LeftText names the entry's data set, and RightText is empty.
        /// </summary>
        private void FireProgressUpdate()
        {
            OnProgressUpdate(new ProgressDialogEventArgs()
            {
                IsIndeterminate = false,
                ProgressMaximum = this.ProgressMaximum,
                ProgressMinimum = 0,
                ProgressValue = this.ProgressValue++,
                LeftText = string.Format(CultureInfo.CurrentCulture, Resources.Sheet_StatsExportText, this.WorklistEntry.DataSet.DisplayName),
                RightText = string.Empty,
                Trim = ProgressDialogTrim.Right,
            });
        }

        #region ISheetItemHost Members

        /// <summary>
        /// The host members from here on give fixed answers for off-screen rendering: no selection
        /// adorner, scale 1 with no transform, the selection tool, print mode, and a model that is
        /// always valid.
        /// </summary>
        public System.Windows.Documents.Adorner CreateSelectionAdorner(Sheet.SheetItems.BaseSheetItemView itemView)
        {
            return null;
        }

        public void Invalidate()
        {
        }

        public AnalysisModel Model
        {
            get { return _Model; }
        }

        public WorklistEntry WorklistEntry
        {
            get { return _SelectedEntry; }
        }

        public int WorklistEntryIndex
        {
            get { return _Model.Worklist.IndexOf(WorklistEntry); }
        }

        public Model.Sheet Sheet
        {
            get { return _Sheet; }
        }

        public double ScaleFactor
        {
            get { return 1.0; }
        }

        public System.Windows.Media.ScaleTransform ScaleTransform
        {
            get { return null; }
        }

        public SheetTool CurrentSheetToolType
        {
            get { return SheetTool.Selection; }
        }

        public InteractionMode InteractionMode
        {
            get { return InteractionMode.Print; }
        }

        public bool ResetToDefaultTool()
        {
            return true;
        }

        public bool IsModelValid
        {
            get { return true; }
        }
        
        #endregion
    }
}
