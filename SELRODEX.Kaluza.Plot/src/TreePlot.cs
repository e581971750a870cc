/*
 * Draws a bar chart where each bar counts events for one combination of leaf gates, and the branch
 * axis labels those combinations. Branch and leaf parameters sit in two collections, and every
 * insert, remove or change refreshes the branch axis, the legend, the bar colors and the drawing.
 * There is one bar color and one legend entry for each on/off pattern of the leaves. Integer
 * results arrive from the compute engine into _Data and are turned on demand, and cached, into
 * counts or percentages in _BarData. Measuring sets the value-axis range from that data, drawing
 * records each bar rectangle, and hit testing and rollover read those rectangles and the branch
 * tick positions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    [RegisterPlotType]
    public class TreePlot: SimpleComputedPlot
    {
        internal static void RegisterPlotType()
        {
            PlotFactory.RegisterPlotType(PlotType.Tree, TreePlot.ConstructTreePlot);
        }

        /// <summary>
        /// Plot factory callback that hands a new TreePlot to ConstructPlot for the given surface.
        /// </summary>
        private static void ConstructTreePlot(PlotSurface plotSurface)
        {
            ConstructPlot(plotSurface, new TreePlot());
        }

        /// <summary>
        /// Must run once the plot has a Parent, because the XAxis and YAxis setters throw without
        /// one. The branch axis goes on Parent.XAxis2 and the value axis on Parent.YAxis1. The
        /// axis, legend and grid refreshes run only after the axes exist, because each of them
        /// returns early when its axis or legend is missing.
        /// </summary>
        internal override void InitializeAxes()
        {
            base.InitializeAxes();

            Parent.XAxis1 = new SimpleLabeledAxis(PlotConstants.LeafAxisLabel);
            Parent.YAxis2 = new SimpleLabeledAxis();
            YAxis = new LinearAxis();
            TreeBranchAxis axis = new TreeBranchAxis()
            {
                HighlightPath = this.HighlightPath
            };
            XAxis = axis;
            // Two-way binding keeps HighlightPath the same on the axis and on the plot, so a
            // rollover change on either side reaches the other.
            PlotUtilities.BindTwoWay(axis, TreeBranchAxis.HighlightPathProperty, 
                this, TreePlot.HighlightPathProperty.Name);

            this.Legend = new Legend(LegendOrientation.Bottom);
            UpdateValueAxis();
            UpdateTreeBranchAxis();
            UpdateTreePlotLegend();

            Invalidate();

            Grid gridLayer = GridLayer;
            if (gridLayer != null)
                gridLayer.GridXAxis = PlotGridXAxis.Top;
        }

        /// <summary>
        /// The public getters read backing fields, not GetValue, so each field is seeded here from
        /// the property default and then kept current by the change callbacks below.
        /// </summary>
        public TreePlot() : base()
        {
            _AxisScale = (BinScale)this.GetValue(AxisScaleProperty);
            _AutoScale = (bool)this.GetValue(AutoScaleProperty);
            _ScaleMaximum = (double)this.GetValue(ScaleMaximumProperty);
            _ScaleMargin = (double)this.GetValue(ScaleMarginProperty);
            _HighlightPath = (int)this.GetValue(HighlightPathProperty);

            _Branches = new PlotParameterCollection<TreeParameter>();
            _Leafs = new PlotParameterCollection<TreeParameter>();

            // Callers get read-only wrappers, so the only way to add or remove parameters is
            // through the Insert and Remove methods, which also refresh the axis, legend and
            // colors.
            _BranchParameters = _Branches.AsReadOnly();
            _LeafParameters = _Leafs.AsReadOnly();

            _BarPositions = new List<Rect>();

            // Builds the color list for zero leaves, which is 1 << 0 = 1 brush. BarColors is
            // therefore never empty, and Draw's color loop relies on that.
            UpdateBarColorCount();
        }

        public override PlotType PlotType
        {
            get { return PlotType.Tree; }
        }

        public IList<TreeParameter> BranchParameters
        {
            get { return _BranchParameters; }
        }

        public IList<TreeParameter> LeafParameters
        {
            get { return _LeafParameters; }
        }

        public IList<Brush> BarColors
        {
            get { return _BarColors; }
        }

        internal TreeBranchAxis XAxis
        {
            get { return (Parent == null) ? null : Parent.XAxis2 as TreeBranchAxis; }
            set
            {
                if (Parent == null)
                    throw new InvalidOperationException();
                Parent.XAxis2 = value;
            }
        }

        internal LinearAxis YAxis
        {
            get { return (Parent == null) ? null : Parent.YAxis1 as LinearAxis; }
            set
            {
                if (Parent == null)
                    throw new InvalidOperationException();
                Parent.YAxis1 = value;
            }
        }

        /// <summary>
        /// Only checks validity: the gate list it fills is discarded. It fails on the first branch
        /// or leaf whose EngineId is not a valid gate for the current AnalysisId.
        /// </summary>
        internal bool AreAllComputeEngineGatesDefined
        {
            get
            {
                List<int> outputGates = new List<int>();
                return (IsInputGateDefined
                    && GetComputeEngineGates(_Branches, outputGates)
                    && GetComputeEngineGates(_Leafs, outputGates));
            }
        }

        /// <summary>
        /// Builds a new horizontal gradient on every read: grey at both edges and white in the
        /// middle. It is used to fill bar color slots that have no brush yet.
        /// </summary>
        private static Brush DefaultBarColor
        {
            get
            {
                Color c = PlotUtilities.IntToColor(unchecked((int)0xFF7F7F7F));
                LinearGradientBrush brush = new LinearGradientBrush()
                {
                    StartPoint = new Point(0, 0.5),
                    EndPoint = new Point(1, 0.5)
                };
                brush.GradientStops.Add(new GradientStop(c, 0));
                brush.GradientStops.Add(new GradientStop(Colors.White, 0.5));
                brush.GradientStops.Add(new GradientStop(c, 1));
                return brush;
            }
        }

        private IEnumerable<string> LeafClassifiers
        {
            get { return _Leafs.Select(parameter => parameter.Label); }
        }

        /// <summary>
        /// Display rectangles of the bars from the last Draw, in bar index order. Bars with no
        /// height are included, so HitTest indexes match data indexes.
        /// </summary>
        internal IList<Rect> BarPositions
        {
            get { return _BarPositions; }
        }
        #region AxisScale

        public static readonly DependencyProperty AxisScaleProperty =
            Histogram.AxisScaleProperty.AddOwner(
                typeof(TreePlot),
                new FrameworkPropertyMetadata(
                    BinScale.Count,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    AxisScalePropertyChangedCallback)
            );

        public BinScale AxisScale
        {
            get { return _AxisScale; }
            set { SetValue(AxisScaleProperty, value); }
        }

        /// <summary>
        /// A change between count and percent changes every bar value, so the cached _BarData is
        /// cleared and the value-axis range and label are reset.
        /// </summary>
        private static void AxisScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            TreePlot plot = (TreePlot)d;
            plot._AxisScale = (BinScale)eventArgs.NewValue;
            plot._BarData = null;
            plot.UpdateValueAxis();
        }

        #endregion

        #region AutoScale

        public static readonly DependencyProperty AutoScaleProperty =
            Histogram.AutoScaleProperty.AddOwner(
                typeof(TreePlot),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    AutoScalePropertyChangedCallback)
            );

        public bool AutoScale
        {
            get { return _AutoScale; }
            set { SetValue(AutoScaleProperty, value); }
        }

        private static void AutoScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            TreePlot plot = (TreePlot)d;
            plot._AutoScale = (bool)eventArgs.NewValue;
        }

        #endregion

        #region ScaleMaximum

        public static readonly DependencyProperty ScaleMaximumProperty =
            Histogram.ScaleMaximumProperty.AddOwner(
                typeof(TreePlot),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultCountScaleMaximum,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ScaleMaximumPropertyChangedCallback)
            );

        public double ScaleMaximum
        {
            get { return _ScaleMaximum; }
            set { SetValue(ScaleMaximumProperty, value); }
        }

        private static void ScaleMaximumPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            TreePlot plot = (TreePlot)d;
            plot._ScaleMaximum = (double)eventArgs.NewValue;
        }

        #endregion

        #region ScaleMargin

        public static readonly DependencyProperty ScaleMarginProperty =
            Histogram.ScaleMarginProperty.AddOwner(
                typeof(TreePlot),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultScaleMargin,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    ScaleMarginPropertyChangedCallback)
            );

        public double ScaleMargin
        {
            get { return _ScaleMargin; }
            set { SetValue(ScaleMarginProperty, value); }
        }

        private static void ScaleMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            TreePlot plot = (TreePlot)d;
            plot._ScaleMargin = (double)eventArgs.NewValue;
        }

        #endregion

        #region HighlightPath

        /// <summary>
        /// The default of -1 means no branch path is highlighted; rollover sets it back to -1 when
        /// the pointer leaves.
        /// </summary>
        public static readonly DependencyProperty HighlightPathProperty =
            TreeBranchAxis.HighlightPathProperty.AddOwner(
                typeof(TreePlot),
                new FrameworkPropertyMetadata(
                    -1,
                    HighlightPathPropertyChangedCallback)
            );

        public int HighlightPath
        {
            get { return _HighlightPath; }
            set { SetValue(HighlightPathProperty, value); }
        }

        private static void HighlightPathPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            TreePlot plot = (TreePlot)d;
            plot._HighlightPath = (int)eventArgs.NewValue;
        }

        #endregion

        public TreeParameter AddBranchParameter()
        {
            return InsertBranchParameter(_Branches.Count, null, null);
        }

        public TreeParameter AddBranchParameter(int? engineId, string label)
        {
            return InsertBranchParameter(_Branches.Count, engineId, label);
        }

        public TreeParameter InsertBranchParameter(int index)
        {
            return InsertBranchParameter(index, null, null);
        }

        /// <summary>
        /// Refreshes the branch axis labels after the insert. Leaf colors and the legend do not
        /// depend on branches, so they are left alone.
        /// </summary>
        public TreeParameter InsertBranchParameter(int index, int? engineId, string label)
        {
            TreeParameter parameter = InsertTreeParameter(_Branches, index, engineId, label);
            UpdateTreeBranchAxis();
            Invalidate();

            return parameter;
        }

        /// <summary>
        /// Finds the parameter's index and removes by index. A parameter that is not in the
        /// collection gives index -1, which is passed straight to the indexer.
        /// </summary>
        public void RemoveBranchParameter(TreeParameter parameter)
        {
            RemoveBranchParameter(_Branches.IndexOf(parameter));
        }

        public void RemoveBranchParameter(int index)
        {
            RemoveTreeParameter(_Branches, index);
            UpdateTreeBranchAxis();
            Invalidate();
        }

        public TreeParameter AddLeafParameter()
        {
            return InsertLeafParameter(_Leafs.Count, null, null);
        }

        public TreeParameter AddLeafParameter(int? engineId, string label)
        {
            return InsertLeafParameter(_Leafs.Count, engineId, label);
        }

        public TreeParameter InsertLeafParameter(int index)
        {
            return InsertLeafParameter(index, null, null);
        }

        /// <summary>
        /// Each added leaf doubles the number of combinations, so the color list grows before the
        /// legend is rebuilt, and the legend reads colors by combination index.
        /// </summary>
        public TreeParameter InsertLeafParameter(int index, int? engineId, string label)
        {
            TreeParameter parameter = InsertTreeParameter(_Leafs, index, engineId, label);
            UpdateBarColorCount();
            UpdateTreePlotLegend();
            Invalidate();

            return parameter;
        }

        public void RemoveLeafParameter(TreeParameter parameter)
        {
            RemoveLeafParameter(_Leafs.IndexOf(parameter));
        }

        public void RemoveLeafParameter(int index)
        {
            RemoveTreeParameter(_Leafs, index);
            UpdateBarColorCount();
            UpdateTreePlotLegend();
            Invalidate();
        }

        /// <summary>
        /// Builds a short label for combination index by adding the positive or negative branch
        /// suffix to each leaf label, with no separator. When there are no leaves the text is empty
        /// and AllGateLabel is returned instead.
        /// </summary>
        public static string FormClassifierLabel(IEnumerable<string> classifiers, int index)
        {
            if (classifiers == null)
                throw new ArgumentNullException("classifiers");
            string format1 = "{0}" + PlotConstants.PositiveTreeBranchLabel;
            string format2 = "{0}" + PlotConstants.NegativeTreeBranchLabel;
            string errorMessage = FormClassifierFormulaText(classifiers, index, format1, format2, "", false);
            return (errorMessage.Length > 0) ? errorMessage : PlotConstants.AllGateLabel;
        }

        /// <summary>
        /// Builds a boolean expression for combination index. Example: leaves A, B and index 2
        /// (binary 10) give "\"A\" AND NOT \"B\"".
        /// </summary>
        public static string FormClassifierFormula(IEnumerable<string> classifiers, int index)
        {
            if (classifiers == null)
                throw new ArgumentNullException("classifiers");
            return FormClassifierFormulaText(classifiers, index, "{0}", "NOT {0}", " AND ", true);
        }

        /// <summary>
        /// Returns the array itself as received from the compute engine, or null before any data
        /// arrives or after the definitions are deleted.
        /// </summary>
        public int[] GetData()
        {
            return _Data;
        }

        #region IPlotLayer Members

        public override void Accept(IPlotLayerVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        #endregion

        protected override void OnVisibleChanged(EventArgs e)
        {
            UpdateTreeBranchAxis();
            UpdateTreePlotLegend();
            base.OnVisibleChanged(e);
        }

        protected override void OnAnalysisIdChanged(int? oldAnalysisId)
        {
            UpdateTreeBranchAxis();
            UpdateTreePlotLegend();
            base.OnAnalysisIdChanged(oldAnalysisId);
        }

        /// <summary>
        /// The axis and legend are refreshed first so that gate errors show even when the method
        /// then returns false. Gates are collected with branches first and then leaves, and
        /// SetTreeGates receives them in that order.
        /// </summary>
        public override bool UpdateComputeEngineDefinitions()
        {
            UpdateTreeBranchAxis();
            UpdateTreePlotLegend();

            if (!AreAllComputeEngineGatesDefined || !base.UpdateComputeEngineDefinitions())
                return false;

            List<int> outputGates = new List<int>();
            if (!GetComputeEngineGates(_Branches, outputGates)
                || !GetComputeEngineGates(_Leafs, outputGates))
                return false;

            this.Plot.SetTreeGates(outputGates);

            return true;
        }

        internal override void CreateComputeEnginePlotDefinition()
        {
            CreateComputeEnginePlotDefinition(ComputeEnginePlotType.Tree, 1);
        }

        /// <summary>
        /// The value-axis range is set before the base measure so that layout uses the range that
        /// matches the current data.
        /// </summary>
        internal override Size MeasureOverrideInternal(Size constraint)
        {
            if (IsUserInterfaceVisible)
                AdjustScaleMaximum();

            return base.MeasureOverrideInternal(constraint);
        }

        /// <summary>
        /// The rectangle list is cleared before anything else, so an early return leaves no stale
        /// hit-test targets.
        /// </summary>
        protected override void Draw(DrawingContext dc)
        {
            _BarPositions.Clear();

            base.Draw(dc);

            LinearAxis valueAxis = YAxis;
            TreeBranchAxis branchAxis = XAxis;
            double[] barData = GetBarData();
            if (branchAxis == null || valueAxis == null || barData == null)
                return;

            List<double> branchPositions = new List<double>();
            branchAxis.GetTickPositions(null, branchPositions);
            IList<double> displayBranchPositions = branchAxis.WorldToDisplay(branchPositions);

            double barWidth = GetBarWidth(branchAxis, displayBranchPositions);
            IList<double> displayValues = valueAxis.WorldToDisplay(barData, false);
            // One frozen pen per color, built once per draw and reused for every bar of that
            // color.
            Pen[] barPens = new Pen[_BarColors.Count];
            for (int i = 0; i < _BarColors.Count; i++)
            {
                barPens[i] = new Pen(_BarColors[i], PlotConstants.DefaultStrokeThickness);
                if (barPens[i].CanFreeze)
                    barPens[i].Freeze();
            }

            // The baseline is the display position of value zero. Rounding to an integer and
            // adding 0.5 places edges on pixel centers, which keeps one-pixel strokes sharp.
            Rect barRectangle = new Rect { Y = Math.Ceiling(valueAxis.WorldToDisplay(0, false)) + 0.5 };

            // Colors repeat across bars in turn. Example: two leaves give four colors, so eight
            // tick positions get colors 0,1,2,3,0,1,2,3. The inner loop advances both indexes, and
            // the outer loop starts the colors again at 0.
            for (int iBar = 0; iBar < displayBranchPositions.Count; )
            {
                for (int iColor = 0; iColor < _BarColors.Count && iBar < displayBranchPositions.Count; ++iBar, ++iColor)
                {
                    double displayPosition = displayBranchPositions[iBar];
                    barRectangle.X = Math.Floor(displayPosition - 0.5 * barWidth) + 0.5;
                    barRectangle.Width = Math.Floor(displayPosition + 0.5 * barWidth) + 0.5 - barRectangle.X;

                    // Tick positions without a matching data value are drawn as zero.
                    double barDatum = (iBar < barData.Length) ? barData[iBar] : 0;
                    if (barDatum > 0)
                    {
                        double barTop = Math.Ceiling(displayValues[iBar]) + 0.5;
                        // Height is the distance from the baseline to the snapped value position.
                        // It is set to zero when that position has the smaller coordinate.
                        barRectangle.Height = (barTop < barRectangle.Y) ? 0 : barTop - barRectangle.Y;
                        dc.DrawRectangle(_BarColors[iColor], barPens[iColor], barRectangle);
                    }
                    else
                        barRectangle.Height = 0;

                    // Every bar is recorded, including those of zero height, so the list index
                    // matches the bar index.
                    BarPositions.Add(barRectangle);
                }
            }
        }

        internal override void UpdateRolloverHighlights(MouseEventArgs e, bool leave)
        {
            base.UpdateRolloverHighlights(e, leave);

            if (IsRolloverEnabled && !leave)
                UpdateHighlightPath(e);
            else
                HighlightPath = -1;
        }

        /// <summary>
        /// The first pass uses no slop and the second uses ClickSlop. A bar hit exactly therefore
        /// wins over a neighbouring bar that is only near the point.
        /// </summary>
        public override PlotElementHandle HitTest(Point displayPoint)
        {
            foreach (double clickSlop in new double[] { 0.0, ClickSlop })
            {
                for (int iBar = 0; iBar < BarPositions.Count; iBar++)
                {
                    Rect barBoundingBox = BarPositions[iBar];
                    if (!PlotUtilities.IsPointInRectangle(displayPoint, barBoundingBox, clickSlop))
                        continue;

                    TreeBarElement barElement = new TreeBarElement(this, iBar, barBoundingBox);
                    return barElement.CreateHandle(PlotElementHandleType.Bar);
                }
            }

            return base.HitTest(displayPoint);
        }

        public override void DeleteComputeEngineDefinitions()
        {
            base.DeleteComputeEngineDefinitions();

            _Data = null;
            _BarData = null;
        }

        /// <summary>
        /// The cache is cleared so the next GetBarData builds the scaled values from the new
        /// counts.
        /// </summary>
        public override void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            _Data = e.GetData();
            _BarData = null;

            base.OnComputeEngineGetDataCompleted(e);
        }

        /// <summary>
        /// On this axis WorldMax receives the scale's minimum and WorldMin its maximum.
        /// AdjustScaleMaximum follows the same convention by writing the upper bound to WorldMin.
        /// </summary>
        private void UpdateValueAxis()
        {
            LinearAxis valueAxis = YAxis;
            if (valueAxis == null)
                return;

            if (AxisScale == BinScale.Percent)
            {
                valueAxis.Line.WorldMax = PlotConstants.DefaultPercentScaleMinimum;
                valueAxis.Line.WorldMin = PlotConstants.DefaultPercentScaleMaximum;
                valueAxis.Labels[0].Text = PlotConstants.DefaultPercentScaleLabel;
            }
            else
            {
                valueAxis.Line.WorldMax = PlotConstants.DefaultCountScaleMinimum;
                valueAxis.Line.WorldMin = PlotConstants.DefaultCountScaleMaximum;
                valueAxis.Labels[0].Text = PlotConstants.DefaultCountScaleLabel;
            }
        }

        /// <summary>
        /// Adds the gates in collection order and stops at the first invalid one. The gates added
        /// before that one stay in the collection.
        /// </summary>
        private bool GetComputeEngineGates(IEnumerable<TreeParameter> parameters, ICollection<int> gates)
        {
            foreach (TreeParameter parameter in parameters)
            {
                if (!IsValidGateId(AnalysisId, parameter.EngineId))
                    return false;
                gates.Add(parameter.EngineId.Value);
            }

            return true;
        }

        /// <summary>
        /// The collection subscribes to each parameter's Changed event, so edits to a label or gate
        /// refresh the plot. RemoveTreeParameter unsubscribes to match.
        /// </summary>
        private TreeParameter InsertTreeParameter(IList<TreeParameter> parameters,
            int index, int? engineId, string label)
        {
            TreeParameter parameter = new TreeParameter(engineId, label);
            parameters.Insert(index, parameter);
            parameter.Changed += TreeParameterChanged;
            OnChanged();

            return parameter;
        }

        private void RemoveTreeParameter(IList<TreeParameter> parameters, int index)
        {
            TreeParameter parameter = parameters[index];
            parameters.RemoveAt(index);
            parameter.Changed -= TreeParameterChanged;
            OnChanged();
        }

        /// <summary>
        /// Sizes the color list to 2^leaf count. Existing brushes are kept by index and new slots
        /// get the default gradient. Example: going from one leaf to two turns 2 colors into 4,
        /// with slots 2 and 3 set to the default.
        /// </summary>
        private void UpdateBarColorCount()
        {
            try
            {
                Brush[] colors = new Brush[1 << _Leafs.Count];
                int iBar = 0;
                if (_BarColors != null)
                {
                    _BarColors.Changed -= BarColorChanged;
                    for ( ; iBar < colors.Length && iBar < _BarColors.Count; ++iBar)
                        colors[iBar] = _BarColors[iBar];
                }
                Brush color = DefaultBarColor;
                while (iBar < colors.Length)
                    colors[iBar++] = color;

                // A new collection replaces the old one, so code holding the old BarColors list
                // keeps an unchanged copy.
                _BarColors = new PlotParameterCollection<Brush>(colors);
            }
            finally
            {
                // The finally block reattaches the handler to whichever collection is current. If
                // building the new list throws, the old one is subscribed again.
                if (_BarColors != null)
                    _BarColors.Changed += BarColorChanged;
            }
        }

        private void UpdateTreePlotLegend()
        {
            if (Parent == null)
                return;

            Legend legend = Legend;
            if (legend == null)
                return;

            // One entry per leaf on/off pattern, so the legend matches the bar color list by
            // index.
            int legendEntryCount = 1 << _Leafs.Count;

            while (legend.Entries.Count > legendEntryCount)
                legend.RemoveEntry(legend.Entries.Count - 1);

            while (legend.Entries.Count < legendEntryCount)
                legend.AddEntry();

            IEnumerable<KaluzaMessage> leafErrorMessages = IsLeafGateError();
            bool isError = leafErrorMessages != null;
            string errors = leafErrorMessages.ToolTip();

            for (int i = 0; i < legendEntryCount; i++)
            {
                legend.Entries[i].Label = FormClassifierLabel(LeafClassifiers, i);
                // Same index as the bar color in Draw, so each legend swatch matches the bars of
                // that combination.
                legend.Entries[i].Fill = _BarColors[i];
                legend.Entries[i].IsError = isError;
                legend.Entries[i].ToolTip = errors;
            }
        }

        /// <summary>
        /// Returns null when every leaf gate is valid, or when no check runs because the plot is
        /// neither exporting nor showing both the compute engine and the user interface. Otherwise
        /// returns one message per invalid leaf.
        /// </summary>
        private IEnumerable<KaluzaMessage> IsLeafGateError()
        {
            List<KaluzaMessage> errors = null;
            if (IsExport || (IsComputeEngineVisible && IsUserInterfaceVisible))
            {
                foreach (TreeParameter parameter in _Leafs.Where(parameter =>
                    !IsValidGateId(AnalysisId, parameter.EngineId)))
                {
                    if (errors == null)
                        errors = new List<KaluzaMessage>();
                    errors.Add(PlotMessages.GetInvalidInputGateError(DataSetName, parameter.Label));
                }
            }

            return errors;
        }

        /// <summary>
        /// Brings the axis labels in line with _Branches by removing extra labels from the end,
        /// relabelling those that remain, and then appending any missing ones. Each label's error
        /// flag is refreshed as well.
        /// </summary>
        private void UpdateTreeBranchAxis()
        {
            TreeBranchAxis axis = XAxis;
            if (axis != null)
            {
                int branchCount = _Branches.Count;
                while (axis.Branches.Count > branchCount)
                    axis.RemoveBranchLabel(axis.Branches.Count - 1);

                int iBranch = 0;
                for (; iBranch < axis.Branches.Count; ++iBranch)
                {
                    axis.SetBranchLabel(iBranch, _Branches[iBranch].Label);
                    axis.SetBranchLabelError(iBranch, IsBranchGateError(iBranch));
                }
                for (; iBranch < branchCount; ++iBranch)
                {
                    axis.AddBranchLabel(_Branches[iBranch].Label);
                    axis.SetBranchLabelError(iBranch, IsBranchGateError(iBranch));
                }
            }

            // The grid draws from the branch axis, so it is invalidated even when no axis is
            // present.
            Grid gridLayer = GridLayer;
            if (gridLayer != null)
                gridLayer.Invalidate();
        }

        private bool IsBranchGateError(int branchIndex)
        {
            return (IsExport || (IsComputeEngineVisible && IsUserInterfaceVisible))
                && !IsValidGateId(AnalysisId, _Branches[branchIndex].EngineId);
        }

        /// <summary>
        /// With AutoScale off the fixed ScaleMaximum is used. Before any data exists a default
        /// maximum is used. Otherwise the top is the largest bar times ScaleMargin.
        /// </summary>
        private void AdjustScaleMaximum()
        {
            LinearAxis valueAxis = YAxis;
            if (valueAxis == null)
                return;

            if (!AutoScale)
            {
                valueAxis.Line.WorldMin = ScaleMaximum;
                return;
            }

            bool percent = ((AxisScale == BinScale.Percent) ? true : false);
            if (_Data == null)
            {
                valueAxis.Line.WorldMin = Histogram.GetDefaultValueAxisMaximum(percent);
                return;
            }

            if (IsExport || (IsComputeEngineVisible && IsUserInterfaceVisible))
            {
                double[] barData = GetBarData();
                // The appended zero means Max never runs on an empty sequence and never returns
                // less than 0. Example: bars 40 and 60 in percent with margin 1.1 give 66. A
                // result over 100 percent is capped at 100, and a zero result falls back to the
                // default.
                double maximum = barData.Concat(new double[1]).Max() * ScaleMargin;
                if (percent && maximum > 100)
                    maximum = 100;
                if (maximum.IsZero())
                    maximum = Histogram.GetDefaultValueAxisMaximum(percent);
                valueAxis.Line.WorldMin = maximum;
            }
        }

        /// <summary>
        /// Uses the smallest gap between neighbouring positions, starting from the display position
        /// of world 0 and never wider than the measured width, and takes two thirds of it. Example:
        /// origin 0 and positions 10, 30, 50 give a smallest gap of 10 and a width of about 6.67.
        /// </summary>
        private double GetBarWidth(Axis axis, ICollection<double> displayPositions)
        {
            double width = MeasuredSize.Width,
                   position = axis.WorldToDisplay(0.0);
            foreach (double nextPosition in displayPositions)
            {
                double nextWidth = nextPosition - position;
                if (width > nextWidth)
                    width = nextWidth;
                position = nextPosition;
            }

            return width * 2 / 3;
        }

        /// <summary>
        /// Walks the branch boundaries from right to left and selects the index of the left edge of
        /// the interval [left, right) that holds the pointer's X. Example: positions 0, 50, 100 and
        /// X = 70 give path 1. A pointer outside every interval gives -1.
        /// </summary>
        private void UpdateHighlightPath(MouseEventArgs e)
        {
            if (IsRolloverEnabled)
            {
                TreeBranchAxis axis = XAxis;
                if (axis != null)
                {
                    Point mousePosition = e.GetPosition(this);
                    List<double> branchPositions = new List<double>();
                    // Tick positions are requested through the first list argument, while Draw
                    // fills the second.
                    axis.GetTickPositions(branchPositions, null);
                    IList<double> displayBranchPositions = axis.WorldToDisplay(branchPositions);
                    int iBranch = displayBranchPositions.Count - 1;
                    double positionRight = displayBranchPositions[iBranch];
                    while (iBranch-- > 0)
                    {
                        double positionLeft = displayBranchPositions[iBranch];
                        if (positionLeft <= mousePosition.X && mousePosition.X < positionRight)
                        {
                            HighlightPath = iBranch;
                            return;
                        }
                        positionRight = positionLeft;
                    }
                }
            }

            HighlightPath = -1;
        }

        /// <summary>
        /// Goes through the leaves in reverse, so the last leaf is tested against bit 0 and earlier
        /// leaves against higher bits. Each term is put in front of the text built so far, so the
        /// output keeps the original leaf order. The conjunction is placed between terms only,
        /// never before the first.
        /// </summary>
        private static string FormClassifierFormulaText(IEnumerable<string> classifiers, int index,
            string positiveFormat, string negativeFormat, string conjunction, bool quoteIdentifiers)
        {
            string term = "", prefix = "";
            int mask = 1;
            foreach (string leafLabel in classifiers.Reverse())
            {
                // In formula mode each label is wrapped in double quotes, and any quote inside the
                // label is doubled.
                string identifier = (quoteIdentifiers) 
                    ? string.Format(CultureInfo.CurrentCulture, "\"{0}\"", leafLabel.Replace("\"", "\"\"")) 
                    : leafLabel;
                string format = (index & mask) == mask ? positiveFormat : negativeFormat;
                term = string.Format(CultureInfo.CurrentCulture, format, identifier) + prefix + term;
                mask <<= 1;
                prefix = conjunction;
            }

            return term;
        }

        /// <summary>
        /// Builds the scaled values once and keeps them until new data arrives, the scale changes
        /// or the definitions are deleted. In count mode the denominator is 100, so value * 100 /
        /// 100 leaves each count unchanged. In percent mode it is the total, so counts 1 and 3
        /// become 25 and 75.
        /// </summary>
        private double[] GetBarData()
        {
            if (_Data == null)
                _BarData = null;
            else if (_BarData == null)
            {
                double denominator = 100;
                if (AxisScale == BinScale.Percent)
                {
                    denominator = 0;
                    int iBar = _Data.Length;
                    while (iBar-- > 0)
                        denominator += _Data[iBar];
                }
                _BarData = new double[_Data.Length];
                int j = _Data.Length;
                while (j-- > 0)
                    _BarData[j] = _Data[j] * 100.0 / denominator;
            }

            return _BarData;
        }

        /// <summary>
        /// A label or gate change can alter axis labels, legend text and error flags, so all of
        /// them are refreshed and the change is passed on through OnChanged.
        /// </summary>
        private void TreeParameterChanged(object sender, EventArgs e)
        {
            UpdateTreeBranchAxis();
            UpdateTreePlotLegend();
            Invalidate();
            OnChanged();
        }

        /// <summary>
        /// Colors only affect the legend swatches and the bar fills, so the axis is not refreshed
        /// here.
        /// </summary>
        private void BarColorChanged(object sender, EventArgs e)
        {
            UpdateTreePlotLegend();
            Invalidate();
        }

        #region Private Data

        private readonly PlotParameterCollection<TreeParameter> _Branches, _Leafs;
        private readonly IList<TreeParameter> _BranchParameters, _LeafParameters;
        private PlotParameterCollection<Brush> _BarColors;

        private readonly List<Rect> _BarPositions;

        private BinScale _AxisScale;

        private bool _AutoScale;
        private double _ScaleMaximum;
        private double _ScaleMargin;

        private int _HighlightPath;

        /// <summary>
        /// Combination counts as the compute engine returns them, indexed the same way as the bars
        /// and legend entries.
        /// </summary>
        private int[] _Data;
        /// <summary>
        /// Cache derived from _Data by GetBarData. It is null whenever it has to be rebuilt.
        /// </summary>
        private double[] _BarData;
        #endregion
    }
}
