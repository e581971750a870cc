/*
 * Shows and edits the position of hinged gates on a radial menu page through six numeric boxes:
 * the hinge center's X and Y, and where the four arms cross the top, bottom, left and right edges
 * of the axis range. Update builds a HingedDataHelpter for each selected constraint to compute
 * those points in logical coordinates. It merges the points across the selection, converts them to
 * world and then display units, and writes them into the boxes with _updating set. ValueChanged
 * runs that chain in reverse for the one edited box and sends a ModifyHingedGateAction to the
 * model. ValueChanged depends on Update having run first, because it reads the helper and view
 * bounds that Update left behind.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for HingedDataPage.xaml
    /// </summary>
    public partial class HingedDataPage : BaseGateDataRadialPage
    {
        /// <summary>
        /// Set while Update writes limits and values into the boxes, so ValueChanged can tell those
        /// writes apart from user edits and ignore them.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Helper for the first (representative) constraint, rebuilt on every Update with a
        /// non-null state; ValueChanged reads its center and view bounds to fill in the coordinates
        /// the edited box does not change.
        /// </summary>
        private HingedDataHelpter _helper;

        /// <summary>
        /// The first selected constraint stands for the whole selection here, and its LowerLeft
        /// gate is returned.
        /// </summary>
        protected override Gate RepresentativeGate
        {
            get
            {
                HingedGateConstraint c = base.currentState.GateConstraints[0] as HingedGateConstraint;

                return c.LowerLeft;
            }
        }

        public HingedDataPage()
        {
            InitializeComponent();
            // Button clicks that bubble up from inside the page are marked handled at this level,
            // so ordinary handlers higher in the tree do not see them.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));

            // Each box's Tag holds the HingedPointInfo whose GateFunc ValueChanged uses to build
            // the selection for the edit; every box wired to ValueChanged needs a Tag, because the
            // handler casts it without a check.
            _LeftPositionBox.Tag = LeftPointInfo;
            _RightPositionBox.Tag = RightPointInfo;
            _TopPositionBox.Tag = TopPointInfo;
            _BottomPositionBox.Tag = BottomPointInfo;
            _XPositionBox.Tag = OriginPointXInfo;
            _YPositionBox.Tag = OriginPointYInfo;
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        #region Inner Class

        /// <summary>
        /// Computes, for one constraint, the hinge center and the four points where rays from the
        /// center through the constraint's intersection points meet the edges of the axis range,
        /// all in logical coordinates. The results are fixed at construction, so a new instance is
        /// needed after the constraint changes.
        /// </summary>
        private class HingedDataHelpter
        {
            private HingedGateConstraint _constraint;
            /// <summary>
            /// Null when the matching ray is not valid; Update then leaves that side's box empty.
            /// </summary>
            private PointM? _leftIntersection;
            private PointM? _rightIntersection;
            private PointM? _lowerIntersection;
            private PointM? _upperIntersection;

            private PointM _center;

            public HingedDataHelpter(HingedGateConstraint constraint)
            {
                _constraint = constraint;
                // The constraint's points are in world units; they are converted to logical units
                // first, so the rays and the border lines built from the view bounds share one
                // coordinate space.
                PointM leftIntersection = WorldToLogical(_constraint.LeftIntersection);
                PointM rightIntersection = WorldToLogical(_constraint.RightIntersection);
                PointM lowerIntersection = WorldToLogical(_constraint.LowerIntersection);
                PointM upperIntersection = WorldToLogical(_constraint.UpperIntersection);
                _center = WorldToLogical(_constraint.Center);

                // Each ray starts at the center and passes through one of the constraint's
                // intersection points, so it follows one arm of the hinge outward.
                Ray leftRay = new Ray(_center, leftIntersection);
                Ray rightRay = new Ray(_center, rightIntersection);
                Ray lowerRay = new Ray(_center, lowerIntersection);
                Ray upperRay = new Ray(_center, upperIntersection);

                // Left and right rays are clipped against the vertical edges at MinXView and
                // MaxXView within the Y range, giving the Y values the left and right boxes show;
                // lower and upper rays are clipped against the horizontal edges at MinYView and
                // MaxYView, giving the X values for bottom and top.
                _leftIntersection = leftRay.IsValide ? HingedGateConstraint.CalcHorizontalLineIntersection(leftRay, this.LeftBorderView, this.MinYView, this.MaxYView) : null;
                _rightIntersection = rightRay.IsValide ? HingedGateConstraint.CalcHorizontalLineIntersection(rightRay, this.RightBorderView, this.MinYView, this.MaxYView) : null;
                _lowerIntersection = lowerRay.IsValide ? HingedGateConstraint.CalcVerticalLineIntersection(lowerRay, this.LowerBorderView, this.MinXView, this.MaxXView) : null;
                _upperIntersection = upperRay.IsValide ? HingedGateConstraint.CalcVerticalLineIntersection(upperRay, this.UpperBorderView, this.MinXView, this.MaxXView) : null;
            }

            /// <summary>
            /// Converts a world point to logical coordinates using each axis's own measurement and
            /// scale: X through AxisX and Y through AxisY.
            /// </summary>
            public PointM WorldToLogical(PointM point)
            {
                return Measurement.WorldToLogical(this.AxisX.Measurement, this.AxisX.Scale, this.AxisY.Measurement, this.AxisY.Scale, point);
            }

            /// <summary>
            /// Both axes are read from the UpperLeft gate; index 0 is X and index 1 is Y.
            /// </summary>
            public GateAxis AxisX
            {
                get
                {
                    return _constraint.UpperLeft.Axes[0];
                }
            }

            public GateAxis AxisY
            {
                get
                {
                    return _constraint.UpperLeft.Axes[1];
                }
            }

            /// <summary>
            /// The axis coefficient range, converted to logical units, bounds the view; these four
            /// values form the rectangle whose edges the rays are clipped against and where
            /// ValueChanged pins edited side points.
            /// </summary>
            public double MinXView
            {
                get
                {
                    return this.AxisX.WorldToLogical(this.AxisX.CoefficientMin);
                }
            }

            public double MaxXView
            {
                get
                {
                    return this.AxisX.WorldToLogical(this.AxisX.CoefficientMax);
                }
            }

            public double MinYView
            {
                get
                {
                    return this.AxisY.WorldToLogical(this.AxisY.CoefficientMin);
                }
            }

            public double MaxYView
            {
                get
                {
                    return this.AxisY.WorldToLogical(this.AxisY.CoefficientMax);
                }
            }

            /// <summary>
            /// Vertical edge at the low X bound; for example, with X spanning 0 to 100 and Y
            /// spanning 0 to 50 in logical units, it runs from (0, 0) to (0, 50), and the right
            /// edge runs from (100, 0) to (100, 50).
            /// </summary>
            private StraightLine LeftBorderView
            {
                get
                {
                    return new StraightLine(new PointM(this.MinXView, this.MinYView), new PointM(this.MinXView, this.MaxYView));
                }
            }

            private StraightLine RightBorderView
            {
                get
                {
                    return new StraightLine(new PointM(this.MaxXView, this.MinYView), new PointM(this.MaxXView, this.MaxYView));
                }
            }

            private StraightLine LowerBorderView
            {
                get
                {
                    return new StraightLine(new PointM(this.MinXView, this.MinYView), new PointM(this.MaxXView, this.MinYView));
                }
            }

            private StraightLine UpperBorderView
            {
                get
                {
                    return new StraightLine(new PointM(this.MinXView, this.MaxYView), new PointM(this.MaxXView, this.MaxYView));
                }
            }

            public PointM? LeftIntersection
            {
                get
                {
                    return _leftIntersection;
                }
            }

            public PointM? RightIntersection
            {
                get
                {
                    return _rightIntersection;
                }
            }

            public PointM? LowerIntersection
            {
                get
                {
                    return _lowerIntersection;
                }
            }

            public PointM? UpperIntersection
            {
                get
                {
                    return _upperIntersection;
                }
            }

            public PointM Center
            {
                get
                {
                    return _center;
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads one coordinate of an optional point and passes a missing point through as null, so
        /// an invalid ray becomes an empty box.
        /// </summary>
        private static double? GetValue(PointM? point, Func<PointM, double> getFunc)
        {
            if (!point.HasValue)
            {
                return null;
            }
            return getFunc(point.Value);
        }

        /// <summary>
        /// Refreshes all boxes from the given selection; with a null state it stores null and
        /// updates the linked gates component, then returns and leaves the boxes as they were.
        /// </summary>
        public override void Update(SelectionState state)
        {
            this.currentState = state;
            _LinkedGatesComponent.Update(state);

            if (state == null)
            {
                return;
            }

            // Every constraint in the selection is cast directly to HingedGateConstraint, so the
            // page expects a selection made only of hinged gates.
            HingedGateConstraint representConstraint = (HingedGateConstraint)this.currentState.GateConstraints[0];
            _helper = new HingedDataHelpter(representConstraint);

            // Values start from the first constraint; the loop below visits that constraint again
            // and merges it with itself before the others.
            double? x = _helper.Center.X;
            double? y = _helper.Center.Y;
            double? left = GetValue(_helper.LeftIntersection, m => m.Y);
            double? right = GetValue(_helper.RightIntersection, m => m.Y);
            double? top = GetValue(_helper.UpperIntersection, m => m.X);
            double? bottom = GetValue(_helper.LowerIntersection, m => m.X);
            // RadialMenuUtilities.MergeValues folds each constraint's values into the running
            // value for each coordinate, still in logical units.
            foreach (GateConstraint constraint in this.currentState.GateConstraints)
            {
                var tmpConstraint = (HingedGateConstraint)constraint;
                var tempHelper = new HingedDataHelpter(tmpConstraint);

                x = RadialMenuUtilities.MergeValues(x, tempHelper.Center.X);
                y = RadialMenuUtilities.MergeValues(y, tempHelper.Center.Y);

                left = RadialMenuUtilities.MergeValues(left, GetValue(tempHelper.LeftIntersection, m => m.Y));
                right = RadialMenuUtilities.MergeValues(right, GetValue(tempHelper.RightIntersection, m => m.Y));
                top = RadialMenuUtilities.MergeValues(top, GetValue(tempHelper.UpperIntersection, m => m.X));
                bottom = RadialMenuUtilities.MergeValues(bottom, GetValue(tempHelper.LowerIntersection, m => m.X));
            }

            try
            {
                // Both the limit changes and the value writes run while _updating is set, so any
                // ValueChanged they raise is ignored rather than sent back to the model as a gate
                // edit; the finally block clears the flag even if a conversion throws.
                _updating = true;
                // Box limits come from the representative constraint only.
                UpdateBoxLimit(representConstraint);

                // Each merged value goes back to world units through the helper's axes: top and
                // bottom on X, left and right on Y, since those sides carry X and Y coordinates
                // respectively.
                x = x.HasValue ? _helper.AxisX.LogicalToWorld(x.Value) : default(double?);
                y = y.HasValue ? _helper.AxisY.LogicalToWorld(y.Value) : default(double?);
                top = top.HasValue ? _helper.AxisX.LogicalToWorld(top.Value) : default(double?);
                bottom = bottom.HasValue ? _helper.AxisX.LogicalToWorld(bottom.Value) : default(double?);
                left = left.HasValue ? _helper.AxisY.LogicalToWorld(left.Value) : default(double?);
                right = right.HasValue ? _helper.AxisY.LogicalToWorld(right.Value) : default(double?);

                // World values are then mapped to display units with the page's own AxisX and
                // AxisY, the inverse of the DisplayToWorld step in ValueChanged.
                if (x.HasValue)
                {
                    x = WorldToDisplay(x.Value, this.AxisX);
                }
                if (y.HasValue)
                {
                    y = WorldToDisplay(y.Value, this.AxisY);
                }
                if (top.HasValue)
                {
                    top = WorldToDisplay(top.Value, this.AxisX);
                }
                if (bottom.HasValue)
                {
                    bottom = WorldToDisplay(bottom.Value, this.AxisX);
                }
                if (left.HasValue)
                {
                    left = WorldToDisplay(left.Value, this.AxisY);
                }
                if (right.HasValue)
                {
                    right = WorldToDisplay(right.Value, this.AxisY);
                }
                // A null value leaves the box empty, which happens for a side whose ray was
                // invalid or for a coordinate whose merge came back null.
                _XPositionBox.Value = x;
                _YPositionBox.Value = y;
                _TopPositionBox.Value = top;
                _BottomPositionBox.Value = bottom;
                _LeftPositionBox.Value = left;
                _RightPositionBox.Value = right;
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// Describes the point a box edits; GateFunc picks the gate of each constraint that
        /// GetQuadSelection uses to build the selection the action modifies.
        /// </summary>
        private class HingedPointInfo
        {
            public Func<GateConstraint, Gate> GateFunc { get; set; }
            public int PointIndex { get; set; }
            public bool IsXPoint { get; set; }
        }

        /// <summary>
        /// The center X and Y boxes both go through LowerLeft and differ only in IsXPoint.
        /// </summary>
        private static HingedPointInfo OriginPointXInfo = new HingedPointInfo()
        {
            GateFunc = a => ((HingedGateConstraint)a).LowerLeft,
            PointIndex = 2,
            IsXPoint = true,
        };

        private static HingedPointInfo OriginPointYInfo = new HingedPointInfo()
        {
            GateFunc = a => ((HingedGateConstraint)a).LowerLeft,
            PointIndex = 2,
            IsXPoint = false,
        };

        private static HingedPointInfo TopPointInfo = new HingedPointInfo()
        {
            GateFunc = a => ((HingedGateConstraint)a).UpperLeft,
            PointIndex = 2,
            IsXPoint = true,
        };

        private static HingedPointInfo BottomPointInfo = new HingedPointInfo()
        {
            GateFunc = a => ((HingedGateConstraint)a).LowerLeft,
            PointIndex = 1,
            IsXPoint = true,
        };

        private static HingedPointInfo LeftPointInfo = new HingedPointInfo()
        {
            GateFunc = a => ((HingedGateConstraint)a).LowerLeft,
            PointIndex = 3,
            IsXPoint = false,
        };

        private static HingedPointInfo RightPointInfo = new HingedPointInfo()
        {
            GateFunc = a => ((HingedGateConstraint)a).LowerRight,
            PointIndex = 2,
            IsXPoint = false,
        };

        /// <summary>
        /// Turns one user edit into a ModifyHingedGateAction; only the point for the edited box is
        /// filled in, and the action receives null for the other four.
        /// </summary>
        private void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Skipped during Update's own writes and when nothing is selected.
            if (_updating || this.currentState == null)
            {
                return;
            }

            // The edit is dropped when the first constraint is not hinged.
            var representativeConstraint = this.currentState.GateConstraints[0] as HingedGateConstraint;

            if (representativeConstraint == null)
            {
                return;
            }
            // sender must be one of the six NumericUpDown boxes whose Tag was set in the
            // constructor.
            var numBox = (NumericUpDown)sender;
            var info = (HingedPointInfo)numBox.Tag;
            Point? center = null;
            Point? left = null;
            Point? right = null;
            Point? top = null;
            Point? bottom = null;

            // Each branch converts display to world with DisplayToWorld and then world to logical
            // with the helper's axis, the reverse of Update; a cleared box leaves its point null,
            // and the action still runs with all five points null.
            if (ReferenceEquals(numBox, _XPositionBox))
            {
                if (_XPositionBox.Value != null)
                {
                    double? target = _XPositionBox.Value;
                    if (target != null)
                    {
                        target = DisplayToWorld(target.Value, AxisX);
                    }
                    // Center X comes from the box, while Y keeps the representative constraint's
                    // center as of the last Update.
                    center = new Point(_helper.AxisX.WorldToLogical(target.Value), _helper.Center.Y);
                }
            }

            if (ReferenceEquals(numBox, _YPositionBox))
            {
                if (_YPositionBox.Value != null)
                {
                    double? target = _YPositionBox.Value;
                    if (target != null)
                    {
                        target = DisplayToWorld(target.Value, AxisY);
                    }
                    center = new Point(_helper.Center.X, _helper.AxisY.WorldToLogical(target.Value));
                }
            }

            if (ReferenceEquals(numBox, _LeftPositionBox))
            {
                if (_LeftPositionBox.Value != null)
                {
                    double? target = _LeftPositionBox.Value;
                    if (target != null)
                    {
                        target = DisplayToWorld(target.Value, AxisY);
                    }
                    // The left point is pinned to the low X edge and takes its Y from the box,
                    // matching how Update read the left value as a Y on that edge; for example, an
                    // entry that maps to logical Y 20 with MinXView 0 gives the point (0, 20).
                    left = new Point(_helper.MinXView, _helper.AxisY.WorldToLogical(target.Value));
                }
            }

            if (ReferenceEquals(numBox, _RightPositionBox))
            {
                if (_RightPositionBox.Value != null)
                {
                    double? target = _RightPositionBox.Value;
                    if (target != null)
                    {
                        target = DisplayToWorld(target.Value, AxisY);
                    }
                    // The right point is pinned to the high X edge in the same way.
                    right = new Point(_helper.MaxXView, _helper.AxisY.WorldToLogical(target.Value));
                }
            }

            if (ReferenceEquals(numBox, _BottomPositionBox))
            {
                if (_BottomPositionBox.Value != null)
                {
                    double? target = _BottomPositionBox.Value;
                    if (target != null)
                    {
                        target = DisplayToWorld(target.Value, AxisX);
                    }
                    // Bottom and top are pinned to the low and high Y edges and take their X from
                    // the box.
                    bottom = new Point(_helper.AxisX.WorldToLogical(target.Value), _helper.MinYView);
                }
            }

            if (ReferenceEquals(numBox, _TopPositionBox))
            {
                if (_TopPositionBox.Value != null)
                {
                    double? target = _TopPositionBox.Value;
                    if (target != null)
                    {
                        target = DisplayToWorld(target.Value, AxisX);
                    }
                    top = new Point(_helper.AxisX.WorldToLogical(target.Value), _helper.MaxYView);
                }
            }

            // The action gets the selection GetQuadSelection builds with the edited box's
            // GateFunc, the result of IsNewInteraction, and the five optional points.
            this.currentState.Host.Model.Execute(new ModifyHingedGateAction(this.currentState.GetQuadSelection(info.GateFunc), RadialMenuUtilities.IsNewInteraction(), center, top, bottom, left, right));
        }

        /// <summary>
        /// Sets each box's allowed range and precision. Without a hinged constraint, the boxes fall
        /// back to the logical value constants without conversion; otherwise the axis coefficient
        /// range is mapped to display units with the page's axes.
        /// </summary>
        private void UpdateBoxLimit(GateConstraint obj)
        {
            double minX = Constants.MinimumLogicalValue;
            double maxX = Constants.MaximumLogicalValue;
            double minY = Constants.MinimumLogicalValue;
            double maxY = Constants.MaximumLogicalValue;

            var constraint = obj as HingedGateConstraint;
            if (constraint != null)
            {
                GateAxis axisX = constraint.UpperLeft.Axes[0];
                GateAxis axisY = constraint.UpperLeft.Axes[1];

                minX = axisX.CoefficientMin;
                maxX = axisX.CoefficientMax;
                minY = axisY.CoefficientMin;
                maxY = axisY.CoefficientMax;

                minX = WorldToDisplay(minX, this.AxisX);
                maxX = WorldToDisplay(maxX, this.AxisX);
                minY = WorldToDisplay(minY, this.AxisY);
                maxY = WorldToDisplay(maxY, this.AxisY);
            }

            // Boxes that carry X (center X, top, bottom) share the X range, and those that carry Y
            // (center Y, left, right) share the Y range.
            SetLimit(_XPositionBox, minX, maxX);
            SetLimit(_YPositionBox, minY, maxY);
            SetLimit(_TopPositionBox, minX, maxX);
            SetLimit(_BottomPositionBox, minX, maxX);
            SetLimit(_LeftPositionBox, minY, maxY);
            SetLimit(_RightPositionBox, minY, maxY);

            // Precision follows the scale mode of the first selected sheet item: four decimals in
            // Legacy mode, two otherwise.
            if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
            {
                _XPositionBox.DecimalPlaces = _YPositionBox.DecimalPlaces = _TopPositionBox.DecimalPlaces = _BottomPositionBox.DecimalPlaces = _LeftPositionBox.DecimalPlaces = _RightPositionBox.DecimalPlaces = 4;
            }
            else
            {
                _XPositionBox.DecimalPlaces = _YPositionBox.DecimalPlaces = _TopPositionBox.DecimalPlaces = _BottomPositionBox.DecimalPlaces = _LeftPositionBox.DecimalPlaces = _RightPositionBox.DecimalPlaces = 2;
            }
        }

        private static void SetLimit(NumericUpDown control, double min, double max)
        {
            control.Minimum = min;
            control.Maximum = max;
        }
    }
}
