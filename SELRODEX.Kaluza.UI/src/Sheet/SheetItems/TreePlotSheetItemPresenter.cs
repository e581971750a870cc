using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Presenter for a tree chart sheet item. It copies model state into local properties and then
    /// pushes them onto the PlotControl.
    /// </summary>
    public class TreePlotSheetItemPresenter : PlotSheetItemPresenter
    {
        public TreePlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        { }
        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        #region Presenter Properties
        public int? DataSetID { get; set; }

        public int? InputGateID { get; set; }

        public StatisticsSettings Statistics { get; set; }

        public bool HideEmptyStatRows { get; set; }
        #endregion

        #region Display Properties
        public IList<Brush> BarBrushes { get; private set; }

        /// <summary>
        /// Should the plot display grid lines?
        /// </summary>
        public bool DisplayGridLines { get; set; }

        /// <summary>
        /// Should the plot highlight labels?
        /// </summary>
        public bool HighlightLabels { get; set; }

        /// <summary>
        /// Should the plot allow rollover highlighting?
        /// </summary>
        public bool IsRolloverHighlightingEnabled { get; set; }

        /// <summary>
        /// Should the plot display its title?
        /// </summary>
        public PlotTitleSettings TitleSettings { get; private set; }

        /// <summary>
        /// Should the plot display its legend?
        /// </summary>
        public bool ShowLegend { get; private set; }

        /// <summary>
        /// Should the plot display white text on a black background, or vice-versa?
        /// </summary>
        public bool IsUsingBlackBackground { get; private set; }

        public TextFormat AxisFormat { get; private set; }

        public TextFormat TitleFormat { get; private set; }

        /// <summary>
        /// Should the plot display its X2 (i.e., gate) axis labels?
        /// </summary>
        public bool IsBranchLinkVisible { get; set; }
        /// <summary>
        /// Should the plot display its X1 (i.e., gate) axis labels?
        /// </summary>
        public bool IsLeafLinkVisible { get; set; }

        /// <summary>
        /// Should the plot automatically compute the maximum value for its Y (i.e., proportion) axis?
        /// </summary>
        public bool AutoComputeYAxisMaximum { get; set; }

        /// <summary>
        /// Should the plot display its Y axis label?
        /// </summary>
        public bool DisplayYAxisLabel { get; set; }

        /// <summary>
        /// Should the plot display its Y axis tick-marks?
        /// </summary>
        public bool DisplayYAxisTickMarks { get; set; }

        public double YAxisMaximum { get; set; }
        public double YAxisMinimum { get; set; }
        public BinScale YAxisScale { get; set; }
        /// <summary>
        /// This reads straight from the model item, unlike YAxisScale, which is a snapshot taken at
        /// update time.
        /// </summary>
        public BinScale BinScale => ((TreePlotSheetItem)Node.Item).YAxisScale;
        
        public IList<Gate> BranchGates { get; private set; }

        public IList<Gate> LeafGates { get; private set; }

        public IList<ColorPattern> BarColors { get; private set; }
        #endregion

        #region BasePresenter implementation
        protected internal override BaseTool CreateInteractionTool()
        {
            switch (Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    return new TreePlotInteractionTool(View);
                case InteractionMode.Print:
                    // Print mode has no interaction tool.
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }

        protected override void UpdatePropertiesFromModel()
        {
            // This cast is unchecked, so the node must hold a TreePlotSheetItem or the next lines
            // throw.
            TreePlotSheetItem plotItem = Node.Item as TreePlotSheetItem;

            DataSetID = DataSet.EngineID;
            InputGateID = GateEngineIdentifiers.GetCheckedEngineID(plotItem.InputGate, DataSetRef);
            Statistics = new StatisticsSettings(
                plotItem.ShowStatistics,
                plotItem.Statistics,
                plotItem);
            HideEmptyStatRows = plotItem.HideEmptyStatisticsRows;

            DisplayGridLines = plotItem.ShowGrid;
            ShowLegend = plotItem.ShowLegend;
            HighlightLabels = Host.InteractionMode == InteractionMode.Interactive && plotItem.IsSelected;
            IsRolloverHighlightingEnabled = Host.InteractionMode == InteractionMode.Interactive;
            IsUsingBlackBackground = plotItem.IsHighContrast;
            AxisFormat = plotItem.AxisFormat;
            TitleFormat = plotItem.TitleFormat;

            TitleSettings = new PlotTitleSettings();
            TitleSettings.Visit(plotItem);

            // Plot Item bar colors are translated into a local property, in order to guarantee
            // all bars have a color.
            BarColors = new List<ColorPattern>(plotItem.ClassifierColors);

            // This is the fallback bar color if the user ungated a regular gate designated as default.
            if (BarColors.Count == 0)
            {
                // The fallback guarantees at least one entry, so BarColors[0] always exists after
                // an update.
                BarColors.Add(Host.WorklistEntry.Protocol.DefaultEventColor);
            }

            // Construct brushes from those colors using the ColorPalette converter.
            BarBrushes = new List<Brush>(plotItem.ClassifierColors.Count);
            // One brush is built per BarColors entry, including the fallback. The capacity is only
            // a hint, so a count of zero still yields one brush.
            foreach (var pattern in BarColors)
            {
                BarBrushes.Add(ColorPalette.BrushFromPatternColor(pattern));
            }

            IsBranchLinkVisible = Host.InteractionMode == InteractionMode.Interactive;
            IsLeafLinkVisible = Host.InteractionMode == InteractionMode.Interactive;
            DisplayYAxisLabel = plotItem.ShowYAxisLabel;
            DisplayYAxisTickMarks = plotItem.ShowTickMarks;
            YAxisScale = plotItem.YAxisScale;
            AutoComputeYAxisMaximum = plotItem.ComputeYAxisMaximum;
            YAxisMaximum = plotItem.YAxisMaximum;
            YAxisMinimum = plotItem.YAxisMinimum;

            // Null gate lists in the model become empty copies, so callers can use Count and
            // indexers without null checks.
            BranchGates = plotItem.BranchGates != null ? new List<Gate>(plotItem.BranchGates) : new List<Gate>();
            LeafGates = plotItem.LeafGates != null ? new List<Gate>(plotItem.LeafGates) : new List<Gate>();

            // The base is called last so it sees the derived properties already set.
            base.UpdatePropertiesFromModel();
        }

        protected internal override void ApplyPlotSettings(PlotControl plot)
        {
            plot.PlotType = PlotType.Tree;
            // The cast is unchecked, so PlotType.Tree must make the layer a TreePlot.
            TreePlot plotLayer = plot.PlotSurface.PlotLayer as TreePlot;

            plotLayer.IsComputeEngineVisible = IsSheetItemDisplayed;

            // Title wrapping is disabled only for report sheets, and only when the user option is
            // set.
            var wrap = Properties.Settings.Default.User_Options_Title_NoWrap_In_ReportSheet && ((Host as ReportSheetPresenter) != null);
            TitleSettings.ApplySettings(plot, wrap);

            plot.Highlight = HighlightLabels;
            plot.IsRolloverEnabled = IsRolloverHighlightingEnabled;
            plot.PlotSurface.ShowGrid = DisplayGridLines;
            plot.PlotSurface.GridLayer.HorizontalGridType = PlotGridType.Coarse;
            plot.PlotSurface.ShowLegend = ShowLegend;
            plot.PlotSurface.UpdatePlotSurfaceDisplay(IsUsingBlackBackground, null);
            plot.PlotSurface.YAxis1.ApplyAxisTextFormat(AxisFormat);
            plot.PlotSurface.XAxis2.ApplyAxisTextFormat(AxisFormat);
            plot.PlotSurface.Title.ApplyTitleTextFormat(TitleFormat);
            plot.PlotSurface.Legend.ApplyLegendTextFormat(AxisFormat);

            plotLayer.AxisScale = YAxisScale;
            plotLayer.AutoScale = AutoComputeYAxisMaximum;
            plotLayer.ScaleMaximum = YAxisMaximum;

            var X1Axis = plot.PlotSurface.XAxis1 as SimpleLabeledAxis;
            X1Axis.ShowLabels = IsLeafLinkVisible;

            var X2Axis = plot.PlotSurface.XAxis2 as TreeBranchAxis;
            X2Axis.ShowLabels = IsBranchLinkVisible;

            var Y1Axis = plot.PlotSurface.YAxis1 as LinearAxis;
            Y1Axis.ShowLabels = DisplayYAxisLabel;
            Y1Axis.Line.ShowTicks = DisplayYAxisTickMarks;

            // The plot's parameter lists are synced in place rather than rebuilt. Shared indices
            // are updated, missing ones are appended, and extra ones are removed from the end. For
            // example, plot 4 and model 2 means update 2 and remove 2; plot 1 and model 3 means
            // update 1 and add 2.
            for (int i = 0; i < plotLayer.BranchParameters.Count && i < BranchGates.Count; ++i)
            { // Update gate names that exist in both the model and plot
                var gateM = BranchGates[i];
                plotLayer.BranchParameters[i].EngineId = gateM.EngineID;
                plotLayer.BranchParameters[i].Label = gateM.Name;
            }
            for (int i = plotLayer.BranchParameters.Count; i < BranchGates.Count; ++i)
            { // Add any gate that is in the model, but not the plot
                var gateM = BranchGates[i];
                plotLayer.AddBranchParameter(gateM.EngineID, gateM.Name);
            }
            while (plotLayer.BranchParameters.Count > BranchGates.Count)
            { // Remove any gates in the plot that are not in the model
                plotLayer.RemoveBranchParameter(plotLayer.BranchParameters.Count - 1);
            }

            for (int i = 0; i < plotLayer.LeafParameters.Count && i < LeafGates.Count; ++i)
            { // Update gate names that exist in both the model and plot
                var gateM = LeafGates[i];
                plotLayer.LeafParameters[i].EngineId = gateM.EngineID;
                plotLayer.LeafParameters[i].Label = gateM.Name;
            }
            for (int i = plotLayer.LeafParameters.Count; i < LeafGates.Count; ++i)
            { // Add any gate that is in the model, but not the plot
                var gateM = LeafGates[i];
                plotLayer.AddLeafParameter(gateM.EngineID, gateM.Name);
            }
            while (plotLayer.LeafParameters.Count > LeafGates.Count)
            { // Remove any gates in the plot that are not in the model
                plotLayer.RemoveLeafParameter(plotLayer.LeafParameters.Count - 1);
            }

            // Update bar colors for the plot
            for (int i = 0; i < plotLayer.BarColors.Count; ++i)
            {
                plotLayer.BarColors[i] = BarBrushes[i];
            }

            Statistics.ApplySettings(plot);
            plot.StatisticsSurface.Plot.HideEmptyRows = HideEmptyStatRows;

            plotLayer.InputGateId = InputGateID;
            plotLayer.AnalysisId = DataSetID;

            // The base is applied after all tree-specific settings.
            base.ApplyPlotSettings(plot);
        }
        #endregion Overrides
    }
}
