/*
 * Runs a cell-cycle analysis on the histogram counts delivered by the compute engine and overlays
 * the fitted G1, S and G2 curves on the drawn histogram. When data arrives,
 * OnComputeEngineGetDataCompleted stores it, converts the counts to doubles and fits them with the
 * chosen algorithm and constraints. It then copies the outcome into a lazily created
 * CellCycleResults and hands that object to the UpdateCellCycleResults callback. Draw renders the
 * histogram first and then either the phase overlays or a failure message from that same results
 * object. A parameter with a linear scale gets an axis whose span comes from calibration
 * coefficients, while other scales get an empty axis.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot {

    /// <summary>
    /// Registered with PlotFactory under PlotType.CellCycle through RegisterPlotType, and each
    /// construction attaches a fresh instance to the given surface.
    /// </summary>
    [RegisterPlotType]
    public class CellCycle: Histogram {

        /// <summary>
        /// Fit limits passed unchanged to CellCycleAnalysis.CreateAnalysis on every analysis run.
        /// </summary>
        private CellCycleConstraints _Constraints;
        /// <summary>
        /// Selects the fit algorithm for the analysis, and is copied onto the results before each
        /// draw so the algorithm label matches it.
        /// </summary>
        private CellCycleAnalysis.Alogrithm _AlgorithmType;
        /// <summary>
        /// Backing field for CellCycleResults; it stays null until the first read with data present
        /// and is cleared when data is absent or definitions are deleted.
        /// </summary>
        private CellCycleResults _CellCycleResults;
        /// <summary>
        /// Invoked after every analysis, successful or failed, with the shared results object.
        /// </summary>
        private CellCycleResultsToModel _UpdateCellCycleResults;

        public CellCycleConstraints Constraints {
            get {
                return _Constraints;
            }
            set {
                _Constraints = value;
            }
        }

        public CellCycleAnalysis.Alogrithm AlgorithmType {
            get { return _AlgorithmType; }
            set { _AlgorithmType = value; }
        }

        public Boolean ShowG1Phase {
            get;
            set;
        }

        /// <summary>
        /// Gates the G2 curve in Draw and is passed to the results as their showG2 argument.
        /// </summary>
        public Boolean ShowG2Phae {
            get;
            set;
        }

        public Boolean ShowSPhase {
            get;
            set;
        }

        public Boolean ShowStatistics {
            get;
            set;
        }

        public Boolean ShowAlgorithmName {
            get;
            set;
        }

        /// <summary>
        /// Creates the results object on the first read once _Data is set, and resets it to null
        /// whenever _Data is null, so reads before any data arrives return null.
        /// </summary>
        public CellCycleResults CellCycleResults {
            get {
                if (_Data == null) {
                    _CellCycleResults = null;
                } else if (_CellCycleResults == null) {
                    _CellCycleResults = new CellCycleResults();
                }
                return _CellCycleResults;
            }
        }

        public CellCycleResultsToModel UpdateCellCycleResults {
            get { return _UpdateCellCycleResults; }
            set { _UpdateCellCycleResults = value; }
        }

        internal static void RegisterPlotType() {
            PlotFactory.RegisterPlotType(PlotType.CellCycle, new PlotConstructor(ConstructCellCycle));
        }

        private static void ConstructCellCycle(PlotSurface plotSurface) {
            ComputedPlot.ConstructPlot(plotSurface, new CellCycle());
        }

        public CellCycle() {

        }

        protected override void Draw(DrawingContext dc) {

            // The histogram is drawn first so that the translucent phase areas and the text land
            // on top of it.
            base.Draw(dc);

            if (CellCycleResults == null) {
                return;
            }

            // After a failed fit only the centered failure message is drawn: no curves, legend or
            // statistics.
            if (CellCycleResults.ShowError) {
                CellCycleResults.DrawFailMessage(dc, MeasuredSize.Width, MeasuredSize.Height);
                return;
            }

            // Axis 1 converts the phase curve values to vertical display coordinates inside
            // CellCycleResults.Draw.
            ScaledAxis axis = GetScaledParameterAxis(1);
            // Copied on each draw, so a changed AlgorithmType shows in the label without running
            // the analysis again.
            CellCycleResults.AlgorithmType = _AlgorithmType;
            CellCycleResults.Draw(dc, axis, MeasuredSize.Width, MeasuredSize.Height, ShowG1Phase, ShowSPhase, ShowG2Phae, ShowStatistics, Scale, ShowAlgorithmName);
        }

        public override void Accept(IPlotLayerVisitor visitor) {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        /// <summary>
        /// The visitor is built from StatisticsPlot and the results passed in, not this plot's own
        /// CellCycleResults; Accept routes it back to this instance before the table is read.
        /// </summary>
        public String[,] Export(CellCycleResults results, bool includeheaders) {
            ExportStatisticsValuesVisitor visitor = new ExportStatisticsValuesVisitor(StatisticsPlot, results, includeheaders);
            Accept(visitor);
            return visitor.GetExportData();
        }

        public override void DeleteComputeEngineDefinitions() {
            base.DeleteComputeEngineDefinitions();
            // With the results dropped, the next read of CellCycleResults creates an empty object,
            // or returns null if there is no data.
            _CellCycleResults = null;
        }

        public override void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e) {
            // _Data has to be assigned before the analysis because the CellCycleResults getter
            // returns null while _Data is null.
            this._Data = e.GetData();
            DoCellCycleAnalysis(_Data, false);
            base.OnComputeEngineGetDataCompleted(e);
        }

        private void DoCellCycleAnalysis(Int32[] data, Boolean isRawData) {
            // The measurement range of the first axis parameter becomes the analysis's maximum
            // channel.
            Double maxChannel = AxisParameters[0].Measurement.Range;
            Double[] histogramdata = ConverIntArrayToDouble(data);
            CellCycleAnalysis _CellCycleAnalysis = CellCycleAnalysis.CreateAnalysis(histogramdata, _AlgorithmType, maxChannel, _Constraints, false);
            // Smoothing is turned on before the fit, and GenerateDNAHistogram reports success as a
            // Boolean that picks between storing results and marking failure.
            _CellCycleAnalysis.SetSmooth(true);
            Boolean ok = _CellCycleAnalysis.GenerateDNAHistogram();
            if (ok) {
                CellCycleResults.SynchCellCycleResult(_CellCycleAnalysis, histogramdata);
            } else {
                CellCycleResults.AnalysisFailed();
            }
            UpdateCellCycleResults(CellCycleResults);
        }

        /// <summary>
        /// Widens each count to Double element by element; a null array throws when its Length is
        /// read.
        /// </summary>
        private Double[] ConverIntArrayToDouble(Int32[] data) {
            Double[] result = new Double[data.Length];
            for (int i = 0; i < data.Length; i++) {
                result[i] = data[i];
            }
            return result;
        }

        protected override void UpdateParameterAxis(int axisIndex) {
            AxisParameter parameter = Parameters[axisIndex];
            UpdateCellCycleParameterAxis(Parent, axisIndex, parameter);
            UpdateParameterName(axisIndex);
        }

        private void UpdateCellCycleParameterAxis(PlotSurface surface, Int32 axisIndex, AxisParameter parameter) {
            // A missing parameter, an unset scale or a logarithmic scale leaves an empty axis, and
            // every other scale gets a calibrated linear axis.
            if (parameter == null || !parameter.Scale.HasValue || parameter.Scale == SELRODEX.Kaluza.Core.Scale.Logarithmic) {
                UpdateEmptyParameterAxis(surface, axisIndex);
            } else {
                UpdateCellCycleLinearParameterAxis(surface, axisIndex, parameter);
            }
        }

        private static void UpdateCellCycleLinearParameterAxis(PlotSurface surface, Int32 axisIndex, AxisParameter parameter) {
            Axis axis = GetParameterAxis(surface, axisIndex);

            LinearAxis linearAxis;
            // A non-linear axis is replaced by a new LinearAxis that carries over its settings,
            // plus the first label text when the old axis was labeled.
            if (!(axis is LinearAxis)) {
                linearAxis = new LinearAxis();

                linearAxis.CopySettingsFrom(axis);

                SetParameterAxis(surface, axisIndex, linearAxis);
                LabeledAxis labAxis = axis as LabeledAxis;

                if (labAxis != null)
                    linearAxis.Labels[0].Text = labAxis.Labels[0].Text;
            } else {
                linearAxis = (LinearAxis)axis;
            }

            // NOTE: Because the underlying axis model does not store the data range min and max, which is 
            // wrong because World ranges for Linear axes are always defined [0, 1], but does store the data min 
            // and max calibration coefficients (c0 and c1), we have to do some contortions...

            // NOTE: For the moment the linear parameter scale range is fixed (see LabeledAxis.AssignDefaultAppData()).
            double multiplier = 1.0;

            if (parameter.Range != null) {
                // NOTE: For the moment the linear parameter scale range is fixed.
                multiplier = parameter.Range.Value / 1024;
            }

            // Example: a Range of 262144 gives a multiplier of 256, so a Coefficients[1] of 512
            // sets WorldMin to 2 and a Coefficients[0] of 1024 adds 4, making WorldMax 6. Without
            // a Range the multiplier stays 1 and the coefficients are used directly.
            linearAxis.Line.WorldMin = (parameter.Coefficients[1] / multiplier);

            // Watch out! CytometerPlotData.xml currently has values stored as float such that quantization
            // can easily yield zero for the first element.
            if (parameter.Coefficients[0] == 0) {
                // A zero scale coefficient gives a zero span, with WorldMin and WorldMax equal.
                linearAxis.Line.WorldMax = linearAxis.Line.WorldMin;
            } else {
                linearAxis.Line.WorldMax = linearAxis.Line.WorldMin + parameter.Coefficients[0] / multiplier;
            }
        }
    }
}
