/*
 * Builds the sheets, plots and gates of an automatic compensation protocol inside TargetEntry's
 * protocol, following a template method. The base class fixes the layout of the spillover and
 * autofluorescence sheets, and subclasses supply sheet setup, the gating plot, plot styling, gate
 * names and the verification sheet. Each spillover or autofluorescence method first asks the
 * subclass for a sheet, then for a gating plot and its gate on that sheet, and finally appends one
 * plot per detector fed by that gate. AnalysisCompensationProtocolGenerator fills the hooks with a
 * side/forward scatter ellipse gate, an instruction text item on each sheet and resource-based
 * names.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Represents a strategy for generating the automatic compensation protocol.
    /// </summary>
    public abstract class CompensationProtocolGenerator
    {
        /// <summary>
        /// This is the work-list entry whose protocol receives every sheet, gate and constraint. It
        /// can be replaced between calls but never set to null, and the constructor also goes
        /// through this setter.
        /// </summary>
        public WorklistEntry TargetEntry
        {
            get
            {
                return this._TargetEntry;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this._TargetEntry = value;
            }
        }

        private WorklistEntry _TargetEntry;

        /// <summary>
        /// Kept as given, so a lazily evaluated sequence is enumerated again by each method that
        /// loops over Detectors.
        /// </summary>
        private readonly IEnumerable<String> _Detectors;

        protected IEnumerable<String> Detectors
        {
            get
            {
                return this._Detectors;
            }
        }

        /// <summary>
        /// Both arguments are checked here, and the TargetEntry setter rejects null a second time.
        /// </summary>
        protected CompensationProtocolGenerator(WorklistEntry targetEntry, IEnumerable<String> detectors)
        {
            if (targetEntry == null) { throw new ArgumentNullException("targetEntry"); }
            if (detectors == null) { throw new ArgumentNullException("detectors"); }
            this.TargetEntry = targetEntry;
            this._Detectors = detectors;
        }

        /// <summary>
        /// Configures the sheet for the spillover plot with a positive and negative peak.
        /// </summary>
        /// <returns>The control sub-population.</returns>
        public SELRODEX.Kaluza.Model.Gate CreateSpilloverSheetPositiveNegative(String controlDetector, SELRODEX.Kaluza.Model.DataSetRef dataSetRef)
        {
            // The subclass sheet is created first, so anything it appends (the instruction text in
            // the analysis subclass) comes before the gating plot and the per-detector plots.
            var sheet = this.SetupSpilloverSheet(controlDetector);
            var gate = CreateGatingPlot(sheet, dataSetRef, GetControlPopulationGateName(controlDetector));
            var brightGates = new List<Gate>();
            var dimGates = new List<Gate>();
            
            // The control measurement is looked up once and reused as the x axis of every scatter
            // plot in the loop.
            var controlMeasurement = AddNewSheetItemHelper.GetMeasurementForDetector(dataSetRef, controlDetector, false);
            foreach (var detector in Detectors)
            {
                // The control detector is skipped. With N detectors including it, the sheet gets
                // N-1 scatter plots, each with one bright and one dim gate.
                if (Detector.NameComparer.Equals(detector, controlDetector)) { continue; }

                // Setup scatter plot
                var otherMeasurement = AddNewSheetItemHelper.GetMeasurementForDetector(dataSetRef, detector, false);
                var scatterPlot = new ScatterPlotSheetItem();
                // Append places the item on the sheet and returns a node, and the configuration
                // below is done on that node's Item.
                var scatterPlotNode = sheet.Append(scatterPlot);
                var config = scatterPlotNode.Item as ScatterPlotSheetItem;
                config.DataSetRef = dataSetRef;
                config.XAxis.Measurement = controlMeasurement;
                config.YAxis.Measurement = otherMeasurement;
                config.XAxis.Scale = controlMeasurement.DefaultScale;
                config.YAxis.Scale = otherMeasurement.DefaultScale;
                // Every plot and gate in this loop takes the gating plot's gate as input, so all
                // of them work on the same sub-population.
                config.InputGate = gate;
                // The subclass styles the plot only after its data set, axes and input gate are
                // set.
                this.ConfigurePlotPositiveNegative(config);

                // Set up positive-positive gate
                var brightGate = this.TargetEntry.Protocol.Gates.AddPolygonalGate(dataSetRef, GetBrightGateName(controlDetector, detector));
                // The bright gate is a polygon on the same measurements and scales as its plot,
                // and its vertices are in world units of those scales.
                brightGate.InputGate = gate;
                brightGate.XMeasurement = config.XAxis.Measurement;
                brightGate.YMeasurement = config.YAxis.Measurement;
                brightGate.XScale = config.XAxis.Scale;
                brightGate.YScale = config.YAxis.Scale;

                // The four vertices form a rectangle from logical x 397.55 to 1024, and from the
                // y-axis minimum up to logical y 1007.82. Single coordinates go through the
                // measurement's LogicalToWorld and corner points through the plot's, which agree
                // because the plot axes use the default scales.
                brightGate.Points.Add(new PointM(brightGate.XMeasurement.LogicalToWorld(brightGate.XMeasurement.DefaultScale, 397.55), brightGate.YMeasurement.Minimum(brightGate.YMeasurement.DefaultScale)));
                brightGate.Points.Add(config.LogicalToWorld(new PointM(397.55, 1007.82)));
                brightGate.Points.Add(config.LogicalToWorld(new PointM(1024, 1007.82)));
                brightGate.Points.Add(new PointM(brightGate.XMeasurement.LogicalToWorld(brightGate.XMeasurement.DefaultScale, 1024), brightGate.YMeasurement.Minimum(brightGate.YMeasurement.DefaultScale)));
                
                // Label offsets are fixed values and are not derived from the vertices.
                brightGate.LabelOffset = new PointM(10, 850);
                brightGates.Add(brightGate);
                config.VisibleGates.Add(brightGate);

                // Set up dim gate
                var dimGate = this.TargetEntry.Protocol.Gates.AddPolygonalGate(dataSetRef, GetDimGateName(controlDetector, detector));
                dimGate.InputGate = gate;
                dimGate.XMeasurement = config.XAxis.Measurement;
                dimGate.YMeasurement = config.YAxis.Measurement;
                dimGate.XScale = config.XAxis.Scale;
                dimGate.YScale = config.YAxis.Scale;

                // The dim gate is built the same way as a lower-left rectangle, running from both
                // axis minimums to logical (373.45, 377.47).
                dimGate.Points.Add(new PointM(dimGate.XMeasurement.Minimum(dimGate.XMeasurement.DefaultScale), dimGate.YMeasurement.Minimum(dimGate.YMeasurement.DefaultScale)));
                dimGate.Points.Add(new PointM(dimGate.XMeasurement.LogicalToWorld(dimGate.XMeasurement.DefaultScale, 373.45), dimGate.YMeasurement.Minimum(dimGate.YMeasurement.DefaultScale)));
                dimGate.Points.Add(config.LogicalToWorld(new PointM(373.45, 377.47)));
                dimGate.Points.Add(new PointM(dimGate.XMeasurement.Minimum(dimGate.XMeasurement.DefaultScale), dimGate.YMeasurement.LogicalToWorld(dimGate.YMeasurement.DefaultScale, 377.47)));
                dimGate.LabelOffset = new PointM(0, 512);
                dimGates.Add(dimGate);
                config.VisibleGates.Add(dimGate);
            }

            // A constraint needs at least two gates: the first pair creates it and each later gate
            // is linked in. With detectors A, B and C and control A there are two bright gates,
            // giving one constraint and no Link calls. With only the control detector, nothing is
            // linked.
            if (brightGates.Count >= 2)
            {
                var brightGatesConstraint = this.TargetEntry.Protocol.GateConstraints.AddLinkedGateConstraint(brightGates[0], brightGates[1]);
                if (brightGates.Count >= 3)
                {
                    for (var i = 2; i < brightGates.Count; i++)
                    {
                        brightGatesConstraint.Link(brightGates[i]);
                    }
                }
            }

            // Dim gates are linked the same way, in a constraint separate from the bright gates.
            if (dimGates.Count >= 2)
            {
                var dimGatesConstraint = this.TargetEntry.Protocol.GateConstraints.AddLinkedGateConstraint(dimGates[0], dimGates[1]);
                if (dimGates.Count >= 3)
                {
                    for (var i = 2; i < dimGates.Count; i++)
                    {
                        dimGatesConstraint.Link(dimGates[i]);
                    }
                }
            }

            // Returns the gating plot's gate, not the bright or dim gates. In the analysis
            // subclass this is null when the forward or side measurement is missing, and then
            // every InputGate set above is null as well.
            return gate;
        }

        /// <summary>
        /// Generates a plot sheet for the spillover calculation with only control peaks.
        /// </summary>
        public SELRODEX.Kaluza.Model.Gate CreateSpilloverSheetPositiveOnly(String controlDetector, SELRODEX.Kaluza.Model.DataSetRef dataSetRef)
        {
            var sheet = this.SetupSpilloverSheet(controlDetector);
            var inputGate = CreateGatingPlot(sheet, dataSetRef, GetControlPopulationGateName(controlDetector));
            var controlMeasurement = AddNewSheetItemHelper.GetMeasurementForDetector(dataSetRef, controlDetector, false);
            // A linear gate on the control measurement covers logical 277 to 1024 on its default
            // scale.
            var controlGate = this.TargetEntry.Protocol.Gates.AddLinearGate(dataSetRef, GetPositiveGateName(controlDetector));
            controlGate.XMeasurement = controlMeasurement;
            controlGate.XScale = controlMeasurement.DefaultScale;

            controlGate.X0 = controlMeasurement.LogicalToWorld(controlMeasurement.DefaultScale, 277);
            controlGate.X1 = controlMeasurement.LogicalToWorld(controlMeasurement.DefaultScale, 1024);
            controlGate.Y = 300;
            // It is fed by the gating gate, so the chain runs from the gating gate to controlGate
            // and then to each per-detector gate below.
            controlGate.InputGate = inputGate;

            // Unlike the positive/negative sheet, the control detector gets a plot too, so N
            // detectors give N histograms.
            foreach (var detector in Detectors)
            {
                var measurement = AddNewSheetItemHelper.GetMeasurementForDetector(dataSetRef, detector, false);
                var histogram = new HistogramPlotSheetItem();
                var histogramNode = sheet.Append(histogram);
                var config = histogramNode.Item as HistogramPlotSheetItem;
                config.DataSetRef = dataSetRef;
                config.Axis.Measurement = measurement;
                config.Axis.Scale = measurement.DefaultScale;
                this.ConfigurePlotPositivesOnly(config);

                // The control histogram is fed by the gating gate and shows controlGate. Every
                // other histogram is fed by controlGate and shows a new gate spanning its
                // measurement's full range on the default scale.
                if (Detector.NameComparer.Equals(detector, controlDetector))
                {
                    config.InputGate = inputGate;
                    config.VisibleGates.Add(controlGate);
                }
                else
                {
                    config.InputGate = controlGate;
                    var otherGate = this.TargetEntry.Protocol.Gates.AddLinearGate(dataSetRef, GetNegativeGateName(controlDetector, detector));
                    otherGate.InputGate = controlGate;
                    otherGate.X0 = measurement.Minimum(measurement.DefaultScale);
                    otherGate.X1 = measurement.Maximum(measurement.DefaultScale);
                    otherGate.Y = 300;
                    otherGate.XMeasurement = measurement;
                    otherGate.XScale = measurement.DefaultScale;

                    config.VisibleGates.Add(otherGate);
                }
            }

            // Returns the gating gate; controlGate is reachable only through the protocol's gates.
            return inputGate;
        }

        /// <summary>
        /// Creates the gating plot on the given sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="dataSetRef">The data set.</param>
        /// <param name="gateName">The name of the gate.</param>
        /// <returns>The gated sub-population.</returns>
        protected abstract Gate CreateGatingPlot(PlotSheet sheet, DataSetRef dataSetRef, String gateName);

        /// <summary>
        /// These hooks are called from the methods above: sheet setup, the gating plot and the
        /// control-population name once per call, and plot configuration and pair gate names once
        /// per plotted non-control detector.
        /// </summary>
        public abstract String GetControlPopulationGateName(String detector);

        protected abstract PlotSheet SetupSpilloverSheet(String detector);

        protected abstract void ConfigurePlotPositiveNegative(ScatterPlotSheetItem plot);

        protected abstract String GetBrightGateName(String positive, String negative);

        protected abstract String GetDimGateName(String positive, String negative);

        protected abstract void ConfigurePlotPositivesOnly(HistogramPlotSheetItem histogram);

        protected abstract String GetPositiveGateName(String controlDetector);

        protected abstract String GetNegativeGateName(String controlDetector, String otherDetector);

        /// <summary>
        /// Generates a plot sheet for use in the autofluorescence calculation.
        /// </summary>
        public void CreateAutofluorescenceSheet(SELRODEX.Kaluza.Model.DataSetRef dataSetRef)
        {
            // Follows the same pattern but adds no gates of its own. Every detector, control
            // included, gets a histogram fed by the gating gate, and nothing is returned.
            var sheet = this.SetupAutofluorescenceSheet();
            var gate = CreateGatingPlot(sheet, dataSetRef, AutofluorescenceGateName);
            
            foreach (var detector in Detectors)
            {
                var measurement = AddNewSheetItemHelper.GetMeasurementForDetector(dataSetRef, detector, false);
                var histogram = new HistogramPlotSheetItem();
                var histogramNode = sheet.Append(histogram);
                var config = histogramNode.Item as HistogramPlotSheetItem;
                config.DataSetRef = dataSetRef;
                config.Axis.Measurement = measurement;
                config.Axis.Scale = measurement.DefaultScale;
                config.InputGate = gate;
                this.ConfigureAutofluorescencePlot(config);
            }
        }

        /// <summary>
        /// Gets the name of the autofluorescence gate.
        /// </summary>
        public abstract String AutofluorescenceGateName { get; }

        protected abstract PlotSheet SetupAutofluorescenceSheet();

        protected abstract void ConfigureAutofluorescencePlot(HistogramPlotSheetItem histogram);

        /// <summary>
        /// Each subclass builds the verification sheet on its own, without help from the base
        /// layout.
        /// </summary>
        public abstract void CreateVerificationSheet(SELRODEX.Kaluza.Model.DataSetRef dataSetRef);
    }

    /// <summary>
    /// Fills the hooks by gating on a side-scatter against forward-scatter plot and naming sheets
    /// and gates from UI resources.
    /// </summary>
    public class AnalysisCompensationProtocolGenerator : CompensationProtocolGenerator
    {
        /// <summary>
        /// Detector names looked up to build the scatter gating plot.
        /// </summary>
        private const string Forward = "FS";
        private const string Side = "SS";

        public AnalysisCompensationProtocolGenerator(WorklistEntry targetEntry, IEnumerable<String> detectors)
            : base(targetEntry, detectors)
        { }

        protected override Gate CreateGatingPlot(PlotSheet sheet, DataSetRef dataSetRef, string gateName)
        {
            // Stays null unless both scatter measurements are found.
            var result = default(SELRODEX.Kaluza.Model.Gate);

            var forwardMeasurement = AddNewSheetItemHelper.GetMeasurementForDetector(dataSetRef, SELRODEX.Kaluza.UI.Sheet.Actions.AnalysisCompensationProtocolGenerator.Forward, createInvalid: false);
            var sideMeasurement = AddNewSheetItemHelper.GetMeasurementForDetector(dataSetRef, SELRODEX.Kaluza.UI.Sheet.Actions.AnalysisCompensationProtocolGenerator.Side, createInvalid: false);
            // If either measurement is missing, no plot or gate is added and null is returned.
            if (forwardMeasurement != null && sideMeasurement != null)
            {
                var fsSsNode = new SELRODEX.Kaluza.Model.ScatterPlotSheetItem();
                var fsSsPlotNode = sheet.Append(fsSsNode);
                var fsSsPlot = fsSsPlotNode.Item as SELRODEX.Kaluza.Model.ScatterPlotSheetItem;
                fsSsPlot.DataSetRef = dataSetRef;
                // Side scatter goes on x and forward scatter on y, both on linear scales, matching
                // the gate's measurements and scales below.
                fsSsPlot.XAxis.Measurement = sideMeasurement;
                fsSsPlot.XAxis.Scale = SELRODEX.Kaluza.Core.Scale.Linear;
                fsSsPlot.YAxis.Measurement = forwardMeasurement;
                fsSsPlot.YAxis.Scale = SELRODEX.Kaluza.Core.Scale.Linear;
                fsSsPlot.Statistics.ShowCount = true;
                fsSsPlot.Statistics.ShowPercentGated = true;
                fsSsPlot.ShowDataSetNameInTitle = true;

                var lymphsGate = this.TargetEntry.Protocol.Gates.AddEllipticalGate(dataSetRef, gateName);
                // The ellipse centre starts at logical (260, 412) and is converted through the
                // plot, which needs the plot's axes to be set first. A and B are assigned as they
                // stand, with no conversion.
                var checkpoint = new SELRODEX.Kaluza.Model.PointM(260, 412);
                checkpoint = fsSsPlot.LogicalToWorld(checkpoint);
                lymphsGate.X = checkpoint.X;
                lymphsGate.Y = checkpoint.Y;
                lymphsGate.A = 215;
                lymphsGate.B = 165;
                lymphsGate.XMeasurement = sideMeasurement;
                lymphsGate.XScale = Core.Scale.Linear;
                lymphsGate.YMeasurement = forwardMeasurement;
                lymphsGate.YScale = Core.Scale.Linear;

                // Both statistics flags are combined so the gate reports means and the
                // forward-scatter CV together.
                lymphsGate.GateStatistics = GateStatistics.ArithmeticMeans | GateStatistics.CvOfForwardScatter;
                result = lymphsGate;
                fsSsPlot.VisibleGates.Add(lymphsGate);
            }

            return result;
        }

        public override string GetControlPopulationGateName(string detector)
        {
            // Uses the same format string as the positive and negative gate names, with the
            // control-population resource text in the second slot.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_GateNameFormat, detector, SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_ControlPopulation);
        }

        protected override PlotSheet SetupSpilloverSheet(String detector)
        {
            // IsValidName returns an error object or null. It runs before AddNewPlotSheet, so an
            // invalid detector name adds no sheet.
            var possibleError = Model.Sheet.IsValidName(detector);
            if (possibleError != null)
            {
                // Only this exact message maps to the too-long error. Any other error becomes a
                // generic one that carries the original as its inner exception.
                if (possibleError.Message.Equals("value is too long"))
                {
                    throw new SELRODEX.Kaluza.Core.KaluzaException(SheetMessages.CompensationProtocolDetectorTooLongError(detector));
                }
                throw new SELRODEX.Kaluza.Core.KaluzaException(SheetMessages.CompensationProtocolCouldNotCreateSheetError(detector), possibleError);
            }

            // The sheet is named after the detector. Its first item is the instruction text, built
            // from the detector, the entry's algorithm and the control gate name.
            var result = this.TargetEntry.Protocol.Sheets.AddNewPlotSheet(detector);
            CreateInstructionPlot(result,
                String.Format(System.Globalization.CultureInfo.CurrentCulture,
                              Properties.Resources.Autocompensation_SpilloverInstructionFormat, detector,
                              UI.Common.EnumTranslator.GetString(this.TargetEntry.CompensationAlgorithm),
                              GetControlPopulationGateName(detector)));

            return result;
        }

        /// <summary>
        /// Appends a bold, white, 15-point text item of size 3 by 3 whose background comes from a
        /// global brush resource.
        /// </summary>
        private static void CreateInstructionPlot(Model.Sheet sheet, String content)
        {
            var instruction = new TextSheetItem();
            var instructionNode = sheet.Append(instruction);
            var instructionPlot = instructionNode.Item as TextSheetItem;
            instructionPlot.Text = content;
            instructionPlot.TextFormat.FontSize = 15;
            instructionPlot.TextFormat.Bold = true;
            instructionPlot.TextFormat.Italic = false;
            instructionPlot.TextFormat.ForegroundColor = new ColorPattern(255, 255, 255);

            instructionPlot.Size = new SizeM(3, 3);
            // The brush colour is copied channel by channel, alpha included, into a new Color for
            // ColorToInt, and the result becomes a solid ColorPattern.
            var brTextBackground = UI.Common.Resources.AllStyles.FindGlobalResource<System.Windows.Media.SolidColorBrush>("brAssistiveTextBackground");
            instructionPlot.TextFormat.BackgroundColor = new ColorPattern
            {
                Color = UI.Common.ColorPalette.ColorToInt(new System.Windows.Media.Color
                {
                    R = brTextBackground.Color.R,
                    G = brTextBackground.Color.G,
                    B = brTextBackground.Color.B,
                    A = brTextBackground.Color.A
                }),
                Pattern = Model.Pattern.Solid
            };
        }

        /// <summary>
        /// Each scatter plot shows the event count and the median on both axes.
        /// </summary>
        protected override void ConfigurePlotPositiveNegative(ScatterPlotSheetItem plot)
        {
            plot.ShowDataSetNameInTitle = true;
            plot.Statistics.ShowCount = true;
            plot.XAxis.Statistics.ShowMedian = true;
            plot.YAxis.Statistics.ShowMedian = true;
        }

        protected override string GetBrightGateName(string positive, string negative)
        {
            // The format arguments are the positive detector first, then the negative one.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_BrightNameFormat, positive, negative);
        }

        protected override string GetDimGateName(string positive, string negative)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_DimNameFormat, positive, negative);
        }

        protected override void ConfigurePlotPositivesOnly(HistogramPlotSheetItem histogram)
        {
            histogram.Statistics.ShowCount = true;
            histogram.Axis.Statistics.ShowArithmeticMean = true;
            histogram.ShowDataSetNameInTitle = true;
        }

        protected override string GetPositiveGateName(string controlDetector)
        {
            // Passes the control detector twice. For control FL1 the positive gate uses the format
            // with (FL1, FL1), while the negative gate for FL2 uses (FL1, FL2).
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_GateNameFormat, controlDetector, controlDetector);
        }

        protected override string GetNegativeGateName(string controlDetector, string otherDetector)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_GateNameFormat, controlDetector, otherDetector);
        }

        protected override PlotSheet SetupAutofluorescenceSheet()
        {
            // The sheet name and instruction text come from resources, so this sheet is not
            // checked with Sheet.IsValidName.
            var sheet = this.TargetEntry.Protocol.Sheets.AddNewPlotSheet(SELRODEX.Kaluza.UI.Properties.Resources.ComponentType_Autofluorescence);
            CreateInstructionPlot(sheet, SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_AutofluorescenceInstructionText);
            return sheet;
        }

        public override string AutofluorescenceGateName
        {
            get
            {
                return SELRODEX.Kaluza.UI.Properties.Resources.Autocompensation_AutofluorescentPopulation;
            }
        }

        protected override void ConfigureAutofluorescencePlot(HistogramPlotSheetItem histogram)
        {
            // Shows medians, where the positive-only histograms show arithmetic means.
            histogram.Statistics.ShowCount = true;
            histogram.Axis.Statistics.ShowMedian = true;
            histogram.ShowDataSetNameInTitle = true;
        }

        public override void CreateVerificationSheet(DataSetRef dataSetRef)
        {
            // Adds all plots for the data set with polygons and statistics, then makes the new
            // sheet the selected one.
            var result = this.TargetEntry.Protocol.Sheets.AddNewPlotSheet(SELRODEX.Kaluza.UI.Properties.Resources.ComponentType_Verification);
            AddNewSheetItemHelper.AddAllPlotsHelper(this.TargetEntry, result, acquisitionDataOnly: false, dataSetRef: dataSetRef, polygonsPerPlot: true, statistics: true);
            this.TargetEntry.Protocol.Sheets.SelectedSheet = result;
        }
    }
}
