/*
 * Presenter for the cell-cycle histogram sheet item, plus the CellCycleSettings bag it fills.
 * UpdatePropertiesFromModel copies identifiers, formats, highlight flags, axis and title settings
 * and the analysis settings from the model item. ApplyPlotSettings then pushes those values onto
 * the PlotControl and its CellCycle layer, so it depends on that update having run first. The
 * layer reports computed results back through UpdateCellCycleResultsToModel, which stores them on
 * the item, and ExportCellCycle reads those stored values to build a CSV export.
 */
using System;
using System.Collections.Generic;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Plain value holder built in UpdateCellCycleSettings from the sheet item and read by
    /// ConfigCellCycleSetting and ConfigCellCyclePeakMarker.
    /// </summary>
    public class CellCycleSettings
    {
        public Kaluza.Model.CellCycleAnalysis.Alogrithm AlgorithmType
        {
            get;
            set;
        }
        public Kaluza.Model.CellCycleConstraints CellCycleConstraints
        {
            get;
            set;
        }

        public bool ShowSPhase
        {
            get;
            set;
        }
        public bool ShowG1Phase
        {
            get;
            set;
        }
        public bool ShowG2Phase
        {
            get;
            set;
        }

        public bool ShowStatistics
        {
            get;
            set;
        }
        public bool ShowAlgorithmName
        {
            get;
            set;
        }
        /// <summary>
        /// Vertical position copied to the peak marker's Y.
        /// </summary>
        public double PeakMarkerY
        {
            get;
            set;
        }
    }

    public class CellCyclePlotSheetItemPresenter : PlotSheetItemPresenter
    {
        #region Constructors

        /// <summary>
        /// Built from the item's axis on each model update; ConfigureAxis reads it for the one X
        /// axis this plot configures.
        /// </summary>
        internal AxisSettings XAxisSettings { get; private set; }

        /// <summary>
        /// Label text produced by LabelUtilities from the axis settings and the item's
        /// transformation display flags.
        /// </summary>
        private string XAxisLabel;
        public PlotTitleSettings TitleSettings { get; private set; }

        public PlotType PlotType { get; private set; }
        public TextFormat AxisFormat { get; private set; }
        public TextFormat ContentFormat { get; private set; }
        public TextFormat TitleFormat { get; private set; }

        public int? DataSetId { get; private set; }
        public CellCycleSettings CellCycleConfiguration { get; set; }

        public bool IsRolloverHighlightingEnabled { get; private set; }
        public int? InputGateId { get; private set; }

        /// <summary>
        /// YMaximum becomes the histogram's ScaleMaximum in ApplyPlotSettings.
        /// </summary>
        public double YMaximum { get; set; }
        public double YMinimum { get; set; }
        /// <summary>
        /// Chooses which constraint range the peak marker spans and becomes the marker's tag.
        /// </summary>
        public Kaluza.Model.CellCyclePeakEnum PeakEnum { get; set; }
        public bool HighlightLabels { get; private set; }

        /// <summary>
        /// True only while the host's current tool is selection, one of the two peak tools,
        /// annotation, one of the two line tools or the rectangle frame.
        /// </summary>
        public override bool SupportsActiveTool
        {
            get
            {
                return Host.CurrentSheetToolType == SheetTool.Selection ||
                    Host.CurrentSheetToolType == SheetTool.CellCycleG1Peak ||
                    Host.CurrentSheetToolType == SheetTool.CellCycleG2Peak ||
                   Host.CurrentSheetToolType == SheetTool.Annotation ||
                   Host.CurrentSheetToolType == SheetTool.ArrowLine ||
                   Host.CurrentSheetToolType == SheetTool.BasicLine ||
                   Host.CurrentSheetToolType == SheetTool.RectangleFrame;
            }
        }

        public CellCyclePlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {
        }

        #endregion Constructors

        #region Methods

        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        public override Output.StatisticsAccumulationInput ExportStatistics()
        {
            return null;
        }

        public override Output.StatisticsAccumulationInput ExportInformation()
        {

            return null;
        }

        public override Output.StatisticsAccumulationInput ExportComparison()
        {
            return null;
        }

        /// <summary>
        /// Builds two header rows, protocol name and sheet name, each quoted through CsvFormatter,
        /// then copies the results stored on the item into a CellCycleResults for the plot layer to
        /// export.
        /// </summary>
        public override Output.StatisticsAccumulationInput ExportCellCycle()
        {
            var protocolLineAndValue = new List<KeyValuePair<string, string>>();
            protocolLineAndValue.Add(new KeyValuePair<string, string>(
            CsvFormatter.FormatExportString(Properties.Resources.Sheet_StatsExportHeaderPrefix, true),
             CsvFormatter.FormatExportString(View.Presenter.Protocol.Name, true)));

            protocolLineAndValue.Add(new KeyValuePair<string, string>(
            CsvFormatter.FormatExportString(Properties.Resources.Sheet_StatsExportSheetHeader, true),
             CsvFormatter.FormatExportString(View.Presenter.Node.Sheet.Name, true)));

            var item = Node.Item as CellCyclePlotSheetItem;
            var cellCycleResults = new CellCycleResults();
            // Returns null when the node's item is not a cell-cycle item, or below when the plot
            // layer is not a CellCycle, so there is nothing to export.
            if (item == null)
                return null;
            cellCycleResults.AllEvents = item.AllEvents;
            cellCycleResults.G1Percentage = item.G1Percentage;
            cellCycleResults.G2Percentage = item.G2Percentage;
            cellCycleResults.SPercentage = item.SPercentage;
            cellCycleResults.G1Mean = item.G1Mean;
            cellCycleResults.G2Mean = item.G2Mean;
            // The item keeps one CV, written from the layer's G1CV in
            // UpdateCellCycleResultsToModel, so both CV fields here carry that value.
            cellCycleResults.G1CV = item.CV;
            cellCycleResults.G2CV = item.CV;
            cellCycleResults.Ratio = item.G2G1Ratio;
            cellCycleResults.DiploidPercentage = item.Diploid;

            var owner = View.PlotDisplay.PlotSurface.PlotLayer as CellCycle;
            if (owner == null)
                return null;
            return new Output.StatisticsAccumulationInput(owner.Export(cellCycleResults, true), protocolLineAndValue) ;
        }


        /// <summary>
        /// Interactive mode gets the peak-aware tool, print mode gets no tool, and any other mode
        /// throws InvalidOperationException.
        /// </summary>
        protected internal override BaseTool CreateInteractionTool()
        {
            switch (Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    return new CellCyclePlotSheetItemInteractionTool(View);
                case InteractionMode.Print:
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Reads the node's item as IDisplaysGatedEvents for the engine identifiers of its data set
        /// and input gate before the cell-cycle specific copy; base runs last.
        /// </summary>
        protected override void UpdatePropertiesFromModel()
        {
            var item = Node.Item as IDisplaysGatedEvents;

            this.DataSetId = item.DataSetRef.DataSet.EngineID;
            this.InputGateId = GateEngineIdentifiers.GetCheckedEngineID(item.InputGate, item.DataSetRef);

            this.AxisFormat = Node.Item.AxisFormat;
            this.TitleFormat = Node.Item.TitleFormat;
            this.ContentFormat = Node.Item.TextFormat;

            // Labels are highlighted only in interactive mode while the item is selected.
            HighlightLabels = Host.InteractionMode == InteractionMode.Interactive && Node.Item.IsSelected;
            // Rollover highlighting is on only in interactive mode with the selection tool active.
            IsRolloverHighlightingEnabled = Host.InteractionMode == InteractionMode.Interactive && Host.CurrentSheetToolType == SheetTool.Selection;

            CellCyclePlotSheetItem sheet = Node.Item as CellCyclePlotSheetItem;

            this.UpdateCellCycleSettings(sheet);

            base.UpdatePropertiesFromModel();
        }

        /// <summary>
        /// Rebuilds the axis settings, label, title, formats, Y range, constraints and peak choice
        /// from the item each time, replacing CellCycleConfiguration with a fresh instance.
        /// </summary>
        private void UpdateCellCycleSettings(CellCyclePlotSheetItem item)
        {
            PlotType = PlotType.CellCycle;

            XAxisSettings = new AxisSettings(item.Axis);
            XAxisLabel = LabelUtilities.
                GenerateLabel(XAxisSettings, item.Axis.ShowTransformationName, item.Axis.ShowTransformationDescription, item.Axis.ShowTransformationScale);

            TitleSettings = new PlotTitleSettings(XAxisSettings);

            // The title settings are built from the X axis and then take their remaining values
            // from the item.
            TitleSettings.Visit(item);

            AxisFormat = item.AxisFormat;
            TitleFormat = item.TitleFormat;
            ContentFormat = item.TextFormat;

            YMaximum = item.YAxisMaximum;
            YMinimum = item.YAxisMinimum;

            // A new constraints object collects the type, the G1 and G2 ranges and the ratio from
            // the item; the peak marker reads its ranges from it.
            CellCycleConstraints constraints = new CellCycleConstraints();

            constraints.Type = item.ConstraintType;
            constraints.G1Max = item.G1Max;
            constraints.G1Min = item.G1Min;
            constraints.G2Min = item.G2Min;
            constraints.G2Max = item.G2Max;
            constraints.Ratio = item.Ratio;

            PeakEnum = item.SelectPeak;

            CellCycleConfiguration = new CellCycleSettings() { AlgorithmType = item.AlgorithmType, CellCycleConstraints = constraints, ShowG1Phase = item.ShowG1Phase, ShowG2Phase = item.ShowG2Phase, ShowSPhase = item.ShowSPhase, ShowStatistics = item.ShowCellCycleStatistics, ShowAlgorithmName = item.ShowCellCycleAlgorithmName, PeakMarkerY = item.PeakY };
        }

        /// <summary>
        /// Depends on UpdatePropertiesFromModel having set TitleSettings, XAxisSettings and
        /// CellCycleConfiguration, since each is dereferenced here.
        /// </summary>
        protected internal override void ApplyPlotSettings(PlotControl plot)
        {
            plot.PlotType = PlotType;

            plot.PlotSurface.UpdatePlotSurfaceDisplay(false, ContentFormat);

            plot.Highlight = HighlightLabels;
            plot.IsRolloverEnabled = IsRolloverHighlightingEnabled;

            // Title wrapping is suppressed only when the user option is on and the host is a
            // report sheet.
            bool supressTitleWrapping = Settings.Default.User_Options_Title_NoWrap_In_ReportSheet && Host is ReportSheetPresenter;
            TitleSettings.ApplySettings(plot, supressTitleWrapping);

            plot.PlotSurface.ApplyContentTextFormat(ContentFormat, false);

            plot.PlotSurface.Title.ApplyTitleTextFormat(TitleFormat);

            // The plot layer is cast directly, so this assumes the PlotType set above yields a
            // CellCycle layer.
            var cellCyclePlot = (CellCycle)plot.PlotSurface.PlotLayer;
            cellCyclePlot.AnalysisId = DataSetId;
            cellCyclePlot.InputGateId = InputGateId;
            // The compute engine is told whether the sheet item is currently displayed.
            cellCyclePlot.IsComputeEngineVisible = IsSheetItemDisplayed;

            // Callback through which the layer hands its computed results back, to be stored on
            // the model item.
            cellCyclePlot.UpdateCellCycleResults = UpdateCellCycleResultsToModel;

            ConfigureAxis(BivariateAxis.X, cellCyclePlot.AxisParameters[0]);
            plot.PlotSurface.YAxis1.ApplyAxisTextFormat(AxisFormat);

            (cellCyclePlot as Histogram).AxisScale = BinScale.Count;
            (cellCyclePlot as Histogram).AutoScale = true;
            (cellCyclePlot as Histogram).ScaleMaximum = YMaximum;
            (cellCyclePlot as Histogram).ClipChannels = false;

            // The Y axis keeps ticks but shows no labels; the count scale is autoscaled against
            // YMaximum.
            var yAxis = (ScaledAxis)plot.PlotSurface.YAxis1;
            yAxis.ShowLabels = false;
            yAxis.Line.ShowTicks = true;

            // Both flags false, so the grid is hidden and both grid types are None.
            ConfigureGrid(plot, false, false);
            ConfigCellCycleSetting(cellCyclePlot);
            ConfigCellCyclePeakMarker(cellCyclePlot);

            ApplyAnnotationSettings(plot);
            ApplyLineSettings(plot);
        }

        /// <summary>
        /// Writes every result onto the item; G1CV is the single CV the item keeps, and
        /// ExportCellCycle later reads these same fields.
        /// </summary>
        private void UpdateCellCycleResultsToModel(CellCycleResults results)
        {
            CellCyclePlotSheetItem item = Node.Item as CellCyclePlotSheetItem;

            item.G1Mean = results.G1Mean;
            item.G2Mean = results.G2Mean;
            item.G2G1Ratio = results.Ratio;
            item.CV = results.G1CV;
            item.Diploid = results.DiploidPercentage;
            item.G1Percentage = results.G1Percentage;
            item.G2Percentage = results.G2Percentage;
            item.SPercentage = results.SPercentage;
            item.AllEvents = results.AllEvents;
        }

        /// <summary>
        /// Reuses the gate layer's existing peak marker or creates one. For G1Peak the X range is
        /// G1Min to G1Max, and for G2Peak it is G2Min to G2Max; for example, G2Min 180 and G2Max
        /// 220 give X0 180 and X1 220. Any other value leaves X unchanged, but Y and the tag are
        /// still set.
        /// </summary>
        private void ConfigCellCyclePeakMarker(CellCycle plot)
        {
            CellCyclePeakMarker peakMarker = plot.Parent.GateLayer.CellCyclePeakMarker;
            if (peakMarker == null)
            {
                peakMarker = plot.Parent.GateLayer.CreateCellCyclePeakMarker();
            }
            switch (PeakEnum)
            {
                case CellCyclePeakEnum.G1Peak:
                    peakMarker.X0 = CellCycleConfiguration.CellCycleConstraints.G1Min;
                    peakMarker.X1 = CellCycleConfiguration.CellCycleConstraints.G1Max;
                    break;
                case CellCyclePeakEnum.G2Peak:
                    peakMarker.X0 = CellCycleConfiguration.CellCycleConstraints.G2Min;
                    peakMarker.X1 = CellCycleConfiguration.CellCycleConstraints.G2Max;
                    break;
                default:
                    break;
            }
            peakMarker.Y = CellCycleConfiguration.PeakMarkerY;
            // The tag is what the interaction tool checks to pick the peak marker updater.
            peakMarker.Tag = PeakEnum;
        }

        /// <summary>
        /// Copies the algorithm, constraints and phase, statistics and algorithm-name display flags
        /// onto the layer.
        /// </summary>
        private void ConfigCellCycleSetting(CellCycle plot)
        {
            plot.AlgorithmType = CellCycleConfiguration.AlgorithmType;
            plot.Constraints = CellCycleConfiguration.CellCycleConstraints;
            plot.ShowG1Phase = CellCycleConfiguration.ShowG1Phase;
            plot.ShowG2Phae = CellCycleConfiguration.ShowG2Phase;
            plot.ShowSPhase = CellCycleConfiguration.ShowSPhase;
            plot.ShowStatistics = CellCycleConfiguration.ShowStatistics;
            plot.ShowAlgorithmName = CellCycleConfiguration.ShowAlgorithmName;

        }

        /// <summary>
        /// The grid is shown when either direction is enabled; each enabled direction uses the fine
        /// grid type.
        /// </summary>
        private void ConfigureGrid(PlotControl plotDisplay, bool xEnabled, bool yEnabled)
        {
            plotDisplay.PlotSurface.ShowGrid = xEnabled || yEnabled;
            plotDisplay.PlotSurface.GridLayer.HorizontalGridType = xEnabled ? PlotGridType.Fine : PlotGridType.None;
            plotDisplay.PlotSurface.GridLayer.VerticalGridType = yEnabled ? PlotGridType.Fine : PlotGridType.None;
        }

        /// <summary>
        /// Always reads XAxisSettings and XAxisLabel; the axis argument only selects which plot
        /// axis receives the result.
        /// </summary>
        private void ConfigureAxis(BivariateAxis axis, AxisParameter axisParameter)
        {
            var axisSettings = this.XAxisSettings;

            axisParameter.Label = XAxisLabel;

            axisParameter.Index = axisSettings.Index;

            axisSettings.ConfigureAxisScaleAndRangeForDataSet_CellCycle(axisParameter, this.DataSet);

            var scaledAxis = (ScaledAxis)(axis == BivariateAxis.X ? View.PlotDisplay.PlotSurface.XAxis1 : View.PlotDisplay.PlotSurface.YAxis1);

            // Labels show when the axis is unconfigured or the label is non-empty; a configured
            // axis with an empty label hides them.
            scaledAxis.ShowLabels = !axisSettings.IsConfigured || !string.IsNullOrEmpty(axisParameter.Label);
            scaledAxis.Tag = axisSettings;

            // A configured axis gets the item's axis format and ticks; an unconfigured one gets a
            // null format and no ticks.
            if (axisSettings.IsConfigured)
            {
                scaledAxis.ApplyAxisTextFormat(AxisFormat);
                scaledAxis.Line.ShowTicks = true;
            }
            else
            {
                scaledAxis.ApplyAxisTextFormat(null);
                scaledAxis.Line.ShowTicks = false;
            }
        }

        #endregion Methods
    }
}
