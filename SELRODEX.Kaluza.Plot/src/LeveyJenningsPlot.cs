/*
 * Draws a Levey-Jennings quality-control chart as a WPF plot layer: one point per analysis along a
 * discrete x axis, plus horizontal mean and limit lines. Analyses are added in order through
 * AddLeveyJenningsAnalysis, which also creates a matching statistics or hardware parameter keyed
 * by QC worklist index; the Data property then reads one value per analysis by looking that index
 * up. Legend statistics, the auto-scaled y range, the QC lines and the point colours are all
 * derived from Data through a fresh LeveyJenningsAxisRangeCalculate. Pointer handling maps a mouse
 * position to the nearest analysis within ClickSlop to show a tooltip or to pass the worklist
 * index to SwitchDatasetAction. InitializeAxes needs a parent surface, because the XAxis setter
 * throws without one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot.Properties;

namespace SELRODEX.Kaluza.Plot
{
    [RegisterPlotType]
    public class LeveyJenningsPlot : CompositeComputedPlot
    {
        /// <summary>
        /// Ordered analyses; the position of an analysis in this collection is both its x-axis
        /// world coordinate (see AnalysisDisplayPositions) and its index into Data.
        /// </summary>
        readonly PlotParameterCollection<LeveyJenningsAnalysis> Analyses;
        /// <summary>
        /// Parameters for non-hardware indices. They are matched to analyses by QCWorklistIndex,
        /// not by list position, so their order does not affect Data.
        /// </summary>
        private List<QCIndexStatisticsParameter> _StatisticsParameters;
        /// <summary>
        /// Parameters for hardware indices, matched to analyses by QCWorklistIndex like the
        /// statistics list. AddLeveyJenningsAnalysis fills only one of the two lists, chosen by
        /// IsHardwareIndex.
        /// </summary>
        private List<QCIndexHardWareParameter> _HardwareParameters;
        /// <summary>
        /// Legend settings; when null or when ShowLJPlotStatistics is false, UpdateLegend hides the
        /// whole legend.
        /// </summary>
        private StatisticsSummary _StatSummary;
        /// <summary>
        /// Fallback y range, used whenever auto-scaling is off or no usable display range can be
        /// computed.
        /// </summary>
        private double _ScaleMinimum;
        private double _ScaleMaximum;

        public AnalysisModel Model { get; set; }

        /// <summary>
        /// Must be set before Data, Draw, AddLeveyJenningsAnalysis or UpdatePlotParameter run,
        /// since they dereference it and its IndexType without a null check on the index itself.
        /// </summary>
        public QCIndex EvaluateIndex { get; set; }

        public List<QCIndexHardWareParameter> HardwareParameters
        {
            get { return _HardwareParameters; }
            set { _HardwareParameters = value; }
        }

        public StatisticsSummary StatSummary
        {
            get { return _StatSummary; }
            set { _StatSummary = value; }
        }

        /// <summary>
        /// Receives the QC worklist index of a data point clicked with the left button; a null
        /// value means clicks do nothing.
        /// </summary>
        public Action<int> SwitchDatasetAction { get; set; }

        private string ParameterName
        {
            get { return EvaluateIndex.ParameterName; }
        }

        public ColorPattern ColorInAlarmBoundary { get; set; }
        public Brush ColorInAlarmBoundaryStoke { get; set; }

        public ColorPattern ColorAboveAlarmBoundary { get; set; }
        public Brush ColorAboveAlarmBoundaryStoke { get; set; }

        public ColorPattern ColorDataSetComment { get; set; }
        public Brush ColorDataSetCommentStoke { get; set; }

        public ColorPattern QCLineColor { get; set; }
        public Brush QCLineStoke { get; set; }

        public ColorPattern QCOffsetSDLineColor { get; set; }
        private Brush _QCOffsetSDLineStoke;
        public Brush QCOffsetSDLineStoke 
        { 
            get { return _QCOffsetSDLineStoke; }
            // Rebuilds SdPen only when the brush reference changes. The pen uses the full stroke
            // thickness and flat caps, so lines end exactly at their endpoints; freezing it makes
            // it unmodifiable, which lets WPF render it without change tracking.
            set
            {
                if (_QCOffsetSDLineStoke != value)
                {
                    _QCOffsetSDLineStoke = value; 
                    var sdpen = new Pen(_QCOffsetSDLineStoke, strokeThickness) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
                    if (sdpen.CanFreeze) sdpen.Freeze();
                    this.SdPen = sdpen;
                }
            }
        }

        public ColorPattern QCMeanLineColor { get; set; }
        private Brush _QCMeanLineStoke;
        public Brush QCMeanLineStoke 
        {
            get { return _QCMeanLineStoke; }
            // Same pattern as QCOffsetSDLineStoke: a changed brush yields a new frozen,
            // flat-capped MeanPen at full stroke thickness.
            set
            {
                if (_QCMeanLineStoke != value)
                {
                    _QCMeanLineStoke = value; 
                    var meanpen = new Pen(_QCMeanLineStoke, strokeThickness) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
                    if (meanpen.CanFreeze) meanpen.Freeze();
                    this.MeanPen = meanpen;
                }
            }
        }

        /// <summary>
        /// Total number of horizontal lines in Mean alarm mode; (N - 1) / 2 lines are drawn on each
        /// side of the mean, so 7 gives mean ±1, ±2 and ±3 SD, while 1 gives only the mean line.
        /// </summary>
        public int QCLineNumber { get; set; }

        internal static void RegisterPlotType()
        {
            // Ties PlotType.LeveyJennings to ConstructLJPlot so the plot factory can create this
            // layer for a surface.
            PlotFactory.RegisterPlotType(global::SELRODEX.Kaluza.Plot.PlotType.LeveyJennings, ConstructLJPlot);
        }

        private static void ConstructLJPlot(PlotSurface plotSurface)
        {
            ComputedPlot.ConstructPlot(plotSurface, new LeveyJenningsPlot());
        }

        internal LJPlotDiscreteVaueAxis XAxis
        {
            // Returns null when there is no parent or when the parent's first x axis is not an
            // LJPlotDiscreteVaueAxis.
            get { return this.Parent != null ? this.Parent.XAxis1 as LJPlotDiscreteVaueAxis : null; }
            set
            {
                // The axis lives on the parent surface, so it cannot be stored before the layer is
                // attached.
                if (this.Parent == null)
                    throw new InvalidOperationException();
                this.Parent.XAxis1 = value;
            }
        }

        public IList<LeveyJenningsAnalysis> LJPlotAnalyses
        {
            get { return Analyses; }
        }

        internal override void InitializeAxes()
        {
            // Sets the axes first, then fills the legend map, and only then calls UpdateLegend,
            // which indexes _EntryIndexMap by every ShowStatistics key and would fail on an empty
            // map.
            base.InitializeAxes();

            this.XAxis = new LJPlotDiscreteVaueAxis();
            this.YAxis = new LinearAxis(PlotConstants.DefaultLeveyJenningsYAxisLabel, PlotConstants.DefaultCountScaleMinimum, DefaultYAxisMaximum);

            // Add second (external) labels
            this.Parent.XAxis2 = new SimpleLabeledAxis(PlotConstants.DefaultParameterLabel);
            this.Parent.YAxis2 = new SimpleLabeledAxis();

            // no headings
            this.Parent.ShowTitle = false;

            // Make and add a legend.
            this.Legend = new Legend(LegendOrientation.Right);
            // Legend entries are created in the fixed order Mean, SD, CV, Min, Max; the map lets
            // UpdateLegend address each by statistic instead of by position.
            this._EntryIndexMap.Add(ShowStatistics.ShowMean, this.Legend.AddEntry());
            this._EntryIndexMap.Add(ShowStatistics.ShowSD, this.Legend.AddEntry());
            this._EntryIndexMap.Add(ShowStatistics.ShowCV, this.Legend.AddEntry());
            this._EntryIndexMap.Add(ShowStatistics.ShowMin, this.Legend.AddEntry());
            this._EntryIndexMap.Add(ShowStatistics.ShowMax, this.Legend.AddEntry());
            this.UpdateLegend();

            // Visual parameters (perthaps come from derived classes)
            this.GridLayer.VerticalGridType = PlotGridType.Fine;
            this.GridLayer.HorizontalGridType = PlotGridType.Coarse;
        }

        protected override void UpdateLegend()
        {
            // The legend exists only after InitializeAxes, so earlier calls have nothing to
            // update.
            if (this.Legend == null)
                return;

            // Hides the legend when statistics are switched off or when Data is null, so no entry
            // shows stale or missing numbers.
            if (_StatSummary == null || _StatSummary.ShowLJPlotStatistics == false || this.Data == null)
            {
                this.Legend.Visibility = Visibility.Hidden;
                return;
            }
            // With every statistic disabled an empty legend box would remain, so it is hidden
            // instead.
            if (_StatSummary.ShowMean == false
                && _StatSummary.ShowSD == false
                && _StatSummary.ShowCV == false
                && _StatSummary.ShowMin == false
                && _StatSummary.ShowMax == false)
            {
                this.Legend.Visibility = Visibility.Hidden;
                return;
            }

            this.Legend.Visibility = Visibility.Visible;
            this._EntryIndexMap[ShowStatistics.ShowMean].IsVisible = _StatSummary.ShowMean;
            this._EntryIndexMap[ShowStatistics.ShowSD].IsVisible = _StatSummary.ShowSD;
            this._EntryIndexMap[ShowStatistics.ShowCV].IsVisible = _StatSummary.ShowCV;
            this._EntryIndexMap[ShowStatistics.ShowMin].IsVisible = _StatSummary.ShowMin;
            this._EntryIndexMap[ShowStatistics.ShowMax].IsVisible = _StatSummary.ShowMax;

            // Labels are recomputed after visibility is set; UpdateLegendData only rewrites labels
            // of entries that are shown.
            UpdateLegendData();

            // CompositeCount equals the number of legend entries, so every entry loses its colour
            // swatch and rollover; the legend shows text only.
            for (int i = 0; i < this.CompositeCount; ++i)
            {
                var null_icon = this.Legend.Entries[i];
                var null_xl = this.Legend.Visuals[i];

                // no icon
                null_xl.Color.Visibility = Visibility.Hidden;

                // no rollover for statistics
                null_xl.Label.IsRolloverEnabled = false;
            }
        }

        public void UpdateLegendStatistic()
        {
            this.UpdateLegend();
        }

        /// <summary>
        /// Builds a new calculator from the current Data on every call. Each shown statistic is
        /// formatted in the current culture with two decimals, so a mean of 12.345 becomes "Mean =
        /// 12.35", and CV gets a trailing "%"; a NaN value shows the NA resource text instead.
        /// </summary>
        private void UpdateLegendData()
        {
            var calculate = new LeveyJenningsAxisRangeCalculate(this.Data, this);
            calculate.CalculateDisplayRange();

            if (_StatSummary.ShowMean)
            {
                if (double.IsNaN(calculate.Mean))
                    this._EntryIndexMap[ShowStatistics.ShowMean].Label = String.Format(CultureInfo.CurrentCulture, "Mean = {0}", Properties.Resources.StatisticsValueNA);
                else
                    this._EntryIndexMap[ShowStatistics.ShowMean].Label = String.Format(CultureInfo.CurrentCulture, "Mean = {0:F2}"
                        , calculate.Mean);
            }
            if (_StatSummary.ShowSD)
            {
                if (double.IsNaN(calculate.Variance))
                    this._EntryIndexMap[ShowStatistics.ShowSD].Label = String.Format(CultureInfo.CurrentCulture, "SD = {0}", Properties.Resources.StatisticsValueNA);
                else
                    this._EntryIndexMap[ShowStatistics.ShowSD].Label = String.Format(CultureInfo.CurrentCulture, "SD = {0:F2}"
                        , calculate.Variance);
            }
            if (_StatSummary.ShowCV)
            {
                if (double.IsNaN(calculate.CV))
                    this._EntryIndexMap[ShowStatistics.ShowCV].Label = String.Format(CultureInfo.CurrentCulture, "CV = {0}", Properties.Resources.StatisticsValueNA);
                else
                    this._EntryIndexMap[ShowStatistics.ShowCV].Label = String.Format(CultureInfo.CurrentCulture, "CV = {0:F2}%"
                        , calculate.CV);
            }
            if (_StatSummary.ShowMin)
            {
                if (double.IsNaN(calculate.MinY))
                    this._EntryIndexMap[ShowStatistics.ShowMin].Label = String.Format(CultureInfo.CurrentCulture, "Min = {0}", Properties.Resources.StatisticsValueNA);
                else
                    this._EntryIndexMap[ShowStatistics.ShowMin].Label = String.Format(CultureInfo.CurrentCulture, "Min = {0:F2}"
                        , calculate.MinY);
            }
            if (_StatSummary.ShowMax)
            {
                if (double.IsNaN(calculate.MaxY))
                    this._EntryIndexMap[ShowStatistics.ShowMax].Label = String.Format(CultureInfo.CurrentCulture, "Max = {0}", Properties.Resources.StatisticsValueNA);
                else
                    this._EntryIndexMap[ShowStatistics.ShowMax].Label = String.Format(CultureInfo.CurrentCulture, "Max = {0:F2}"
                        , calculate.MaxY);
            }
        }

        protected override void SetDefaultYAxisRange()
        {
            // With auto-scaling on, the y range comes from the calculator's display range; the
            // manual YScaleMinimum/YScaleMaximum are used when Data is null, when either display
            // bound is NaN, or when auto-scaling is off.
            if (this.AutoScale)
            {
                if (this.Data == null)
                {
                    this.YAxis.Line.WorldMin = YScaleMinimum;
                    this.YAxis.Line.WorldMax = YScaleMaximum;
                    return;
                }

                var calculate = new LeveyJenningsAxisRangeCalculate(this.Data, this);
                calculate.CalculateDisplayRange();
                
                if (double.IsNaN(calculate.DisplayMinY) || double.IsNaN(calculate.DisplayMaxY))
                {
                    this.YAxis.Line.WorldMin = YScaleMinimum;
                    this.YAxis.Line.WorldMax = YScaleMaximum;
                }
                else
                {
                    this.YAxis.Line.WorldMin = calculate.DisplayMinY;
                    this.YAxis.Line.WorldMax = calculate.DisplayMaxY;
                }
            }
            else
            {
                this.YAxis.Line.WorldMin = YScaleMinimum;
                this.YAxis.Line.WorldMax = YScaleMaximum;
            }
        }

        public double YScaleMinimum
        {
            get { return _ScaleMinimum; }
            set { _ScaleMinimum = value; }
        }
        public double YScaleMaximum
        {
            get { return _ScaleMaximum; }
            set { _ScaleMaximum = value; }
        }

        /// <summary>
        /// AlarmBoundaryLowerValue and AlarmBoundaryUpperValue are overwritten by DrawDataLine on
        /// each draw with the calculator's boundary values.
        /// </summary>
        public double? AlarmBoundary { get; set; }
        public double? AlarmStandard { get; set; }
        public LJPlotAlarmType AlarmType { get; set; }
        public double AlarmBoundaryLowerValue { get; set; }
        public double AlarmBoundaryUpperValue { get; set; }

        public IList<QCIndexStatisticsParameter> StatisticsParameters
        {
            get { return _StatisticsParameters; }
        }

        internal IList<double> Data
        {
            get
            {
                // Returns null when there is no index type, or when a hardware index or a
                // parameter statistic has no parameter name; Draw repeats this same guard.
                if (this.EvaluateIndex.IndexType == null
                    || (EvaluateIndex.IndexType.IsHardwareIndex && string.IsNullOrEmpty(EvaluateIndex.ParameterName))
                    || (!EvaluateIndex.IndexType.IsHardwareIndex && QCIndexType.IsParameterStatistic(EvaluateIndex.IndexType.StatisticIndex)
                                                                 && string.IsNullOrEmpty(EvaluateIndex.ParameterName))
                   )
                {
                    return null;
                }

                List<double> values;
                // Each analysis must have a parameter with the same worklist index, as supplied by
                // AddLeveyJenningsAnalysis or UpdatePlotParameter. For analyses with worklist
                // indices [5, 2] and parameters stored as [2, 5], the result is [value of 5, value
                // of 2]. Each access builds a new list.
                if (EvaluateIndex.IndexType.IsHardwareIndex)
                {
                    if (this._HardwareParameters.Count == 0)
                    {
                        return null;
                    }

                    values  = new List<double>();
                    foreach (var analysis in this.LJPlotAnalyses)
                    {
                        var index = analysis.QCWorklistIndex;
                        var qcparam = this._HardwareParameters.Find(p => p.QCWorklistIndex == index);
                        values.Add(qcparam.Value);
                    }
                    return values;
                }
                else
                {
                    if (this._StatisticsParameters.Count == 0)
                    {
                        return null;
                    }

                    values = new List<double>();
                    foreach (var analysis in this.LJPlotAnalyses)
                    {
                        var index = analysis.QCWorklistIndex;
                        var qcparam = this._StatisticsParameters.Find(p => p.QCWorklistIndex == index);
                        values.Add(qcparam.Value);
                    }
                    return values;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the collection handler attached in the constructor and empties the
            // statistics parameters.
            if (disposing)
            {
                this.Analyses.Changed -= AnalysesCollectionChanged;
                this._StatisticsParameters.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Filled once by InitializeAxes; UpdateLegend and UpdateLegendData look entries up here by
        /// statistic.
        /// </summary>
        readonly Dictionary<ShowStatistics, LegendEntry> _EntryIndexMap = new Dictionary<ShowStatistics, LegendEntry>();
        private enum ShowStatistics { ShowMean, ShowSD, ShowCV, ShowMin, ShowMax};

        public LeveyJenningsPlot()
        {
            // The tooltip is set up before the pens. The pens take whatever brushes are set at
            // this point and the current Highlight state; assigning the brush properties later
            // replaces them.
            InitializeComponent();

            this.Analyses = new PlotParameterCollection<LeveyJenningsAnalysis>();
            this.Analyses.Changed += AnalysesCollectionChanged;

            this._StatisticsParameters = new List<QCIndexStatisticsParameter>();
            this._HardwareParameters = new List<QCIndexHardWareParameter>();

            InitializeToolTip();
            SdPen = new Pen(QCOffsetSDLineStoke, this.Highlight ? strokeThickness : halfStrokeThickness);
            MeanPen = new Pen(QCMeanLineStoke, this.Highlight ? strokeThickness : halfStrokeThickness);
        }

        static void ContextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var plot = (LeveyJenningsPlot) d;
            // Any change of the Context dependency property discards the compute engine
            // definitions of the layer.
            plot.DeleteComputeEngineDefinitions();
        }

        private void AnalysesCollectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the DependencyProperty that provides the context for this component.
        /// </summary>
        /// <value>The context.</value>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.Register("Context",
                                        typeof(InterpreterContext),
                                        typeof(LeveyJenningsPlot),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, ContextPropertyChangedCallback));

        // the pen to draw lines
        Pen SdPen;
        /// <summary>
        /// MeanPen draws the middle QC line; SdPen draws every other QC line.
        /// </summary>
        Pen MeanPen;
        /// <summary>
        /// Highlighted plots draw with strokeThickness (1); others with halfStrokeThickness (0.5).
        /// </summary>
        double strokeThickness=1;
        double halfStrokeThickness=.5;

        /// <summary>
        /// Gets or sets the tooltip.
        /// </summary>
        /// <value>The tooltip.</value>
        public ToolTip ToolTip
        {
            // Hides the base ToolTip property with a typed one; returns null if the base tooltip
            // is not a ToolTip instance.
            get { return base.ToolTip as ToolTip; }
            set { base.ToolTip = value; }
        }

        /// <summary>
        /// Initializes the tooltip.
        /// </summary>
        private void InitializeToolTip()
        {
            ToolTip = new ToolTip();
            // Disabling the service stops WPF from opening the tooltip on its own; OnMouseMove
            // opens and closes it through IsOpen instead.
            ToolTipService.SetIsEnabled(this, false);
            // Relative placement makes HorizontalOffset and VerticalOffset positions inside this
            // control, matching the pointer coordinates set in UpdateToolTipContent.
            ToolTip.Placement = PlacementMode.Relative;
            ToolTip.PlacementTarget = this;
        }

        /// <summary>
        /// Called when [MouseMove] is invoked on a tree component.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Hit test in two stages: FindClosestAnalysis checks the horizontal distance and
            // ClosedToDataPoint the vertical one. The tooltip opens only when both pass and closes
            // on every other move.
            bool bHitPoint = false;
            if (this.IsMouseOver && this.Data != null)
            {
                Point position = e.GetPosition(this);
                int analysisIndex = this.FindClosestAnalysis(position);
                bool bClosed = ClosedToDataPoint(position, analysisIndex);
                if (bClosed)
                {
                    bHitPoint = this.UpdateToolTipContent(position, analysisIndex);
                }
            }
            this.ToolTip.IsOpen = bHitPoint;

            base.OnMouseMove(e);
        }

        #region Take code from LJPlot
        /// <summary>
        /// Override to switch to the dataset of the data point clicked with the left button.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The base handler runs first. Only a left click within ClickSlop of a drawn point
            // switches dataset, and the worklist index, not the plot position, is passed on.
            base.OnMouseDown(e);

            if (this.Data == null)
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            Point position = e.GetPosition(this);
            int analysisIndex = this.FindClosestAnalysis(position);
            bool bClosed = ClosedToDataPoint(position, analysisIndex);
            if (bClosed)
            {
                int worklistIndex = Analyses[analysisIndex].QCWorklistIndex;
                if (this.SwitchDatasetAction != null)
                {
                    SwitchDatasetAction(worklistIndex);
                }
            }
        }

        /// <summary>
        /// Called when [MouseLeave] is invoked on a tree component.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // The pointer has left the control, so no point can be under it.
            this.ToolTip.IsOpen = false;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Draw the content of this component.
        /// </summary>
        /// <param name="dc">The <see cref="DrawingContext"/> passed down during rendering.</param>
        /// <remarks>
        /// NOTE: all drawing on the views is layered. The re-rendering is cumulative.
        /// In general, re-rendering is acceptable for tutorials where only small amounts
        /// of data are involved. But this is potentially intolerable for large amounts
        /// of data.
        /// The optimizations that can be brought to bear are:
        /// <list type="number">
        /// <item>
        /// Use DrawingVisual directly to provide WPF with a list of things to
        /// draw that it can optimize internally. This is a considerable amount of work
        /// for the optimization gained and cannot be recommended in most cases
        /// </item>
        /// <item>
        /// Use a DynamicRenderer. This is better than the first option, but requires
        /// more work than just overriding Draw(). But the payoff can be significant.
        /// </item>
        /// <item>
        /// Examine the clip bounds and use that to rapidly limit rendering to just
        /// those things that are considered potentially visible.
        /// </item>
        /// <item>
        /// Use the ComputeEngine to compute the size of the data being rendered on the server.
        /// </item>
        /// </list>
        /// </remarks>
        protected override void Draw(DrawingContext dc)
        {
            // The base layers are drawn first. Drawing is skipped when the index has no usable
            // type or parameter name, or when no values exist.
            base.Draw(dc);
            if (this.EvaluateIndex.IndexType == null
                || (EvaluateIndex.IndexType.IsHardwareIndex && string.IsNullOrEmpty(EvaluateIndex.ParameterName))
                || (!EvaluateIndex.IndexType.IsHardwareIndex && QCIndexType.IsParameterStatistic(EvaluateIndex.IndexType.StatisticIndex) 
                                                                && string.IsNullOrEmpty(EvaluateIndex.ParameterName)))
            {
                return;
            }

            if (this.Data == null)
            {
                return;
            }

            // QC lines go first so the data points and their connecting lines are painted over
            // them.
            this.DrawQCLine(dc);
            this.DrawDataLine(dc);
        }

        internal override int CompositeCount
        {
            // Equals the number of legend entries, five once InitializeAxes has run; throws if the
            // legend is not yet created.
            get { return Legend.Entries.Count; }
        }

        internal override Size MeasureOverrideInternal(Size constraint)
        {
            return base.MeasureOverrideInternal(constraint);
        }

        private void DrawQCLine(DrawingContext dc)
        {
            // The line list is ordered from top to bottom, so its middle element (Count - 1) / 2
            // is the centre line: index 3 of 7, index 1 of 3. An empty list draws nothing.
            var lines = ConstructQCLine();

            var qcPen = new Pen(QCLineStoke, this.Highlight ? strokeThickness : halfStrokeThickness);
            // The pen only supplies the thickness here. Rounding to whole pixels and adding half
            // the thickness centres the line on a pixel row; the +1 and -1 pull each end in by one
            // pixel.
            double dOffset = 0.5 * qcPen.Thickness;  //adjust origin to Pixel Center

            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];

                if (i == (lines.Count - 1) /2 ) //draw Mean Line
                {
                    dc.DrawLine(this.MeanPen, new Point(Math.Round(line.X1) + dOffset + 1, Math.Round(line.Y1) + dOffset), new Point(Math.Round(line.X2) + dOffset - 1, Math.Round(line.Y2) + dOffset));
                }
                else
                {
                    dc.DrawLine(this.SdPen, new Point(Math.Round(line.X1) + dOffset + 1, Math.Round(line.Y1) + dOffset), new Point(Math.Round(line.X2) + dOffset - 1, Math.Round(line.Y2) + dOffset));
                }
            }
        }

        /// <summary>
        /// Mean alarm type draws SD multiples around the computed mean; TargetMean and CalMean draw
        /// the calculator's boundaries around the computed mean; every other type uses the custom
        /// layout centred on AlarmStandard.
        /// </summary>
        private List<Line> ConstructQCLine()
        {
            
            if (this.AlarmType == LJPlotAlarmType.Mean)
                return ConstructQCLineBySD();
            if (this.AlarmType == LJPlotAlarmType.TargetMean || this.AlarmType == LJPlotAlarmType.CalMean)
                return ConstructQCLineByMean();

            return ConstructQCLineByCustom();
        }

        /// <summary>
        /// Produces three lines, upper limit, centre and lower limit, by walking the array from
        /// index 2 down to 0. The centre is AlarmStandard when set and the computed mean otherwise.
        /// A NaN mean yields an empty list.
        /// </summary>
        private List<Line> ConstructQCLineByCustom()
        {
            List<Line> lines = new List<Line>();
            double xLineStart = this.XAxis.Line.Origin - this.XAxis.Line.Base;
            double xLineEnd = this.XAxis.Line.X2;

            double upperLimit = 0.0;
            double lowerLimit = 0.0;

            var calculate = new LeveyJenningsAxisRangeCalculate(this.Data, this);

            double mean = calculate.CalcMean();
            if (double.IsNaN(mean))
            {
                return lines;
            }

            double alarmMean = AlarmStandard == null ? mean : (double)AlarmStandard;

            calculate.CalculateBoundaryValue(out upperLimit, out lowerLimit);

            double[] values = new double[3] { lowerLimit, alarmMean, upperLimit };

            for (int i = 2; i >= 0; --i)
            {
                var line = new Line();
                var y = this.YAxis.WorldToDisplay(values[i]);

                line.Y1 = line.Y2 = y;
                line.X1 = xLineStart;
                line.X2 = xLineEnd;
                lines.Add(line);
            }

            return lines; 
        }

        private List<Line> ConstructQCLineBySD()
        {
            List<Line> lines = new List<Line>();
            // Example: QCLineNumber 7 gives 3, so i runs 3 down to -3 and yields mean+3SD through
            // mean-3SD, seven lines with the mean at position 3. An even value such as 6 gives 2,
            // so five lines.
            int iQCLineCount = (this.QCLineNumber - 1) / 2;
            double xLineStart = this.XAxis.Line.Origin - this.XAxis.Line.Base;
            // Unlike the other two layouts, the right end here is also shifted left by the axis
            // Base.
            double xLineEnd = this.XAxis.Line.X2 - this.XAxis.Line.Base;

            var calculate = new LeveyJenningsAxisRangeCalculate(this.Data, this);

            double mean = calculate.CalcMean();
            double SD = calculate.CalcSD();

            // No lines are drawn when either the mean or the SD cannot be computed.
            if (double.IsNaN(mean) || double.IsNaN(SD))
            {
                return lines;
            }

            for (int i = iQCLineCount; i >= -iQCLineCount; --i)
            {
                var line = new Line();
                var y = this.YAxis.WorldToDisplay(mean + i * SD);

                line.Y1 = line.Y2 = y;
                line.X1 = xLineStart;
                line.X2 = xLineEnd;
                lines.Add(line);
            }

            return lines; 
        }

        /// <summary>
        /// Same three-line layout as ConstructQCLineByCustom, but the centre is always the computed
        /// mean, with the calculator's boundary values above and below it.
        /// </summary>
        private List<Line> ConstructQCLineByMean()
        {
            List<Line> lines = new List<Line>();
            double xLineStart = this.XAxis.Line.Origin - this.XAxis.Line.Base;
            double xLineEnd = this.XAxis.Line.X2;

            double upperLimit = 0.0;
            double lowerLimit = 0.0;

            var calculate = new LeveyJenningsAxisRangeCalculate(this.Data, this);

            double mean = calculate.CalcMean();
            if (double.IsNaN(mean))
            {
                return lines;
            }

            calculate.CalculateBoundaryValue(out upperLimit, out lowerLimit);

            double[] values = new double[3] { lowerLimit, mean, upperLimit };

            for (int i = 2; i >= 0; --i)
            {
                var line = new Line();
                var y = this.YAxis.WorldToDisplay(values[i]);

                line.Y1 = line.Y2 = y;
                line.X1 = xLineStart;
                line.X2 = xLineEnd;
                lines.Add(line);
            }

            return lines;
        }

        private void DrawDataLine(DrawingContext dc)
        {
            double lowerValue;
            double upperValue;
            var calculate = new LeveyJenningsAxisRangeCalculate(this.Data, this);
            // The boundaries are stored in public properties during drawing, so other readers see
            // the values from the last draw.
            calculate.CalculateBoundaryValue(out lowerValue, out upperValue);

            this.AlarmBoundaryLowerValue = lowerValue;
            this.AlarmBoundaryUpperValue = upperValue;

            var qcPenStoke = new Pen(QCLineStoke, this.Highlight ? strokeThickness : halfStrokeThickness);
            // The point radius grows with the plot Scale.
            double r = PlotConstants.CorrelationDataPointRadius * this.Scale;
            double dOffset = 0.5 * qcPenStoke.Thickness;  //adjust origin to Pixel Center

            Point lastPoint = new Point();
            bool isClosePre = false;

            // Colour priority for a point: analyses with a dataset comment, then values outside
            // the alarm boundaries, then values inside them. Consecutive valid points are joined
            // by a line drawn after the current point.
            for (int i = 0; i < Data.Count; i++)
            {
                double value=Data[i];

                // A NaN value is drawn at the bottom of the y axis in the out-of-boundary colour
                // and breaks the connecting line, so the next valid point is not joined to the one
                // before the gap.
                if (double.IsNaN(value))
                {
                    isClosePre = false;

                    var ap = new Point(this.AnalysisDisplayPositions[i]+dOffset, this.YAxis.WorldToDisplay(YAxis.Line.WorldMin) + dOffset);
                    dc.DrawEllipse(this.ColorAboveAlarmBoundaryStoke, null, ap, r, r);
                }
                else
                {
                    var ap = new Point(this.AnalysisDisplayPositions[i]+dOffset, this.YAxis.WorldToDisplay(value) + dOffset);


                    if (!string.IsNullOrEmpty(LJPlotAnalyses[i].DataSetComment))
                    {
                        dc.DrawEllipse(this.ColorDataSetCommentStoke, null, ap, r, r);
                    }
                    else if (value > AlarmBoundaryUpperValue || value < AlarmBoundaryLowerValue)
                    {
                        dc.DrawEllipse(this.ColorAboveAlarmBoundaryStoke, null, ap, r, r);
                    }
                    else
                    {
                        dc.DrawEllipse(this.ColorInAlarmBoundaryStoke, null, ap, r, r);
                    }

                    if (isClosePre)
                    {
                        dc.DrawLine(qcPenStoke, lastPoint, ap);
                    }

                    lastPoint = ap;
                    isClosePre = true;
                }
            }
        }
        #endregion Take code from LJPlot

        /// <summary>
        /// Gets the display positions of all analyses based upon the current
        /// axis properties.
        /// </summary>
        /// <value>The analysis display positions.</value>
        protected IList<double> AnalysisDisplayPositions
        {
            get
            {
                // Analysis i sits at world x = i, so n analyses occupy 0 to n - 1; all are
                // converted to display positions in one axis call.
                int length = this.Analyses.Count;
                List<double> list = new List<double>(length);
                for (int ii = 0; ii < length; ii++)
                {
                    list.Add(ii);
                }
                return XAxis.WorldToDisplay(list);
            }
        }


        /// <summary>
        /// Adds a Levey-Jennings QC plot parameter to this plot.
        /// </summary>
        /// <param name="worklistIndex">The QC worklist index of the analysis to be added.</param>
        /// <returns>Returns the Levey-Jennings QC plot parameter added to this plot.</returns>
        /// <remarks>
        /// USAGE CONTRACT:
        /// Each time a Levey-Jennings QC plot parameter is passed out of the Interpreter, this method
        /// is called.
        /// </remarks>
        public LeveyJenningsAnalysis AddLeveyJenningsAnalysis(int worklistIndex)
        {
            // Appends at the end, so the new analysis takes the next x position.
            return AddLeveyJenningsAnalysis(Analyses.Count, worklistIndex);
        }

        private LeveyJenningsAnalysis AddLeveyJenningsAnalysis(int index, int worklistIndex)
        {
            var Analysis = new LeveyJenningsAnalysis();

            // The parameter, when created, is inserted at the same index as the analysis. No
            // parameter is created when the index type is null, or for a statistic without a
            // parameter name; UpdatePlotParameter can add them later.
            Analyses.Insert(index, Analysis);
            Analysis.QCWorklistIndex = worklistIndex;

            // StatisticsParameters is used to evaluate datas
            if (this.EvaluateIndex.IndexType == null)
            {
                return Analysis;
            }

            if (!this.EvaluateIndex.IndexType.IsHardwareIndex)
            {
                if (!string.IsNullOrEmpty(this.ParameterName))
                {
                    var param = new QCIndexStatisticsParameter(this, this.Model);
                    param.QCWorklistIndex = worklistIndex;
                    this._StatisticsParameters.Insert(index, param);
                }
            }
            else
            {
                var hardwareParameter = new QCIndexHardWareParameter(this);
                hardwareParameter.QCWorklistIndex = worklistIndex;
                this._HardwareParameters.Insert(index, hardwareParameter);                
            }

            return Analysis;
        }

        public void UpdatePlotParameter()
        {
            // Adds a parameter for each analysis whose worklist index has none yet; existing
            // parameters are kept and new ones appended, which is enough because Data matches by
            // worklist index. Requires EvaluateIndex.IndexType to be non-null.
            if (this.EvaluateIndex.IndexType.IsHardwareIndex)
            {
                for (int i = 0; i < this.Analyses.Count; ++i)
                {
                    int index = this.Analyses[i].QCWorklistIndex;
                    var paramIndex = this._HardwareParameters.FindIndex(h => h.QCWorklistIndex == index);
                    if (paramIndex == -1) // not found
                    {
                        var param = new QCIndexHardWareParameter(this);
                        param.QCWorklistIndex = index;
                        this._HardwareParameters.Add(param);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.Analyses.Count; ++i)
                {
                    int index = this.Analyses[i].QCWorklistIndex;
                    var paramIndex = this._StatisticsParameters.FindIndex(h => h.QCWorklistIndex == index);
                    if (paramIndex == -1) // not found
                    {
                        var param = new QCIndexStatisticsParameter(this, this.Model);
                        param.QCWorklistIndex = index;
                        this._StatisticsParameters.Add(param);
                    }
                }
            }
        }

        public void UpdateAnalysisAxisValue()
        {
            // Clears the axis labels and writes one label per analysis in analysis order.
            ClearAnalysisAxisValue(this.XAxis);

            for (int i = 0; i < this.Analyses.Count; i++)
            {
                UpdateAnalysisAxisValue(this.XAxis, i);
            }
        }

        private void ClearAnalysisAxisValue(DiscreteValueAxis axis)
        {
            axis.Line.RemoveAllDiscreteValue();
        }

        private void UpdateAnalysisAxisValue(DiscreteValueAxis axis, int index)
        {
            string label = this.GetAnalysisAxisLabel(index);
            bool bErrorFlag = this.Analyses[index].IsError;
            // Overwrites the label and error flag in an existing slot for this index, and appends
            // a new discrete value otherwise.
            if (index < axis.Line.DiscreteValues.Count)
            {
                axis.Line.DiscreteValues[index].Value = label;
                axis.Line.DiscreteValues[index].IsError = bErrorFlag;
            }
            else
            {
                axis.Line.AddDiscreteValue(label, bErrorFlag);
            }
        }

        /// <summary>
        /// Method to clear Levey-Jennings QC plot parameters.
        /// </summary>
        /// <remarks>
        /// USAGE CONTRACT:
        /// This method is called to clear the accumulated set of Levey-Jennings QC plot parameters.
        /// It could become problematic in many situations if the parameters are accumulated without bounds.
        /// </remarks>
        public void ClearLeveyJenningsAnalysis()
        {
            // Clears the analyses and both parameter lists together, so no parameter outlives the
            // analyses it matches.
            Analyses.Clear();
            _StatisticsParameters.Clear();
            _HardwareParameters.Clear();
        }

        internal string GetAnalysisAxisLabel(int index)
        {
            // A null label becomes an empty string, so axis labels are never null.
            string analysisAxisLabel = this.Analyses[index].AxisLabel;
            if (!(string.IsNullOrEmpty(analysisAxisLabel)))
            {
                return analysisAxisLabel;
            }

            return string.Empty;
        }

        /// <summary>
        /// Visitor accept method.
        /// </summary>
        /// <param name="visitor">Visitor to call.</param>
        public override void Accept(IPlotLayerVisitor visitor)
        {
            // Rejects a null visitor before dispatching to Visit with this layer.
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        #region Plot Comment
        private bool UpdateToolTipContent(Point position, int analysisIndex)
        {
            // Returns true for any valid analysis index, which OnMouseMove uses to open the
            // tooltip.
            bool bRet = false;

            if (analysisIndex >= 0)
            {
                string oldComment = this.ToolTip.Content as string;
                string newComment = this.GetToolTipContent(analysisIndex);

                // Content is replaced and remeasured only when the text changes, so moving along
                // the same point updates only the position.
                if (oldComment != newComment)
                {
                    this.ToolTip.Content = newComment;
                    this.ToolTip.InvalidateMeasure();
                    this.ToolTip.InvalidateArrange();
                    this.ToolTip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                }

                // The tooltip is offset by ClickSlop from the pointer in both directions.
                this.ToolTip.HorizontalOffset = position.X + this.ClickSlop;
                this.ToolTip.VerticalOffset = position.Y + this.ClickSlop;
                bRet = true;
            }

            return bRet;
        }

        private string GetToolTipContent(int analysisIndex)
        {
            // Lines built: dataset name, acquisition date, value or NA, the dataset comment when
            // present, a blank line, then the hint text. The date is always formatted as
            // yyyy-MM-dd with invariant culture, whatever the current culture is.
            string dataSetName = string.Format(CultureInfo.CurrentCulture, Properties.Resources.LeveyJennings_Tooltip_Dataset, this.Analyses[analysisIndex].DataSetName);

            string timeFormat = "yyyy-MM-dd";
            var date = this.Analyses[analysisIndex].Date.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo);
            string acquisitionTime = string.Format(CultureInfo.CurrentCulture, Properties.Resources.LeveyJennings_Tooltip_Acquring_Time, date);

            string data = string.Empty;
            if (double.IsNaN(this.Data[analysisIndex]))
            {
                data = string.Format(CultureInfo.CurrentCulture, Properties.Resources.LeveyJennings_Tooltip_Value, Properties.Resources.StatisticsValueNA);
            }
            else
            {
                data = string.Format(CultureInfo.CurrentCulture, Properties.Resources.LeveyJennings_Tooltip_IndexValue, this.Data[analysisIndex]);
            }
            if (string.IsNullOrEmpty(this.Analyses[analysisIndex].DataSetComment))
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}{3}{4}{5}{6}{7}",
                                                dataSetName, Environment.NewLine,
                                                acquisitionTime, Environment.NewLine,
                                                data, Environment.NewLine, Environment.NewLine,
                                                Properties.Resources.LeveyJennings_Tooltip_HitPoint
                                                );
                
            }
            else
            {
                var datasetComment = string.Format(CultureInfo.CurrentCulture, Properties.Resources.LeveyJennings_Tooltip_DataSetComment, this.Analyses[analysisIndex].DataSetComment);
                return string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}",
                                                dataSetName, Environment.NewLine,
                                                acquisitionTime, Environment.NewLine,
                                                data, Environment.NewLine, datasetComment, Environment.NewLine, Environment.NewLine,
                                                Properties.Resources.LeveyJennings_Tooltip_HitPoint
                                                );
            }
        }

        public int FindClosestAnalysis(Point position)
        {
            // The pointer x is converted to world units and rounded to the nearest analysis index:
            // world 2.4 picks analysis 2. The pick is kept only if that point's display x lies
            // within ClickSlop pixels of the pointer; otherwise the result is -1.
            int distance = (int)Math.Round(this.XAxis.DisplayToWorld(position.X));
            if (distance >= 0 && distance < this.Analyses.Count)
            {
                if (Math.Abs(position.X - this.XAxis.WorldToDisplay(distance)) <= this.ClickSlop) 
                {
                    return distance;
                }
            }

            return -1;
        }

        public bool ClosedToDataPoint(Point position, int analysisIndex)
        {
           // NaN values are tested at the y-axis minimum, the same place DrawDataLine draws them.
           // Together with FindClosestAnalysis this gives a hit box of ±ClickSlop pixels around
           // each point.
           if(analysisIndex >= 0 && analysisIndex < this.Analyses.Count)
           {
               double value = this.Data[analysisIndex];
               if (double.IsNaN(value))
               {
                   value = this.YAxis.Line.WorldMin;
               }
               double dYValue = this.YAxis.WorldToDisplay(value);
               double dYDistance = Math.Abs(position.Y - dYValue);
               if (dYDistance <= this.ClickSlop)
               {
                   return true;
               }
           }

           return false;
        }
        #endregion Plot Comment
    }
}
