namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Used to set the drawing range for a gate.
    /// Basically the minimum and maximum x and y values the gate
    /// is allowed to retain, in its current LogicalDrawingScale
    /// </summary>
    public class SetGateRangeVisitor : IGateVisitor, IGateConstraintVisitor
    {
        /// <summary>
        /// Needed to work out the gate ranges
        /// </summary>
        private readonly TransformationPlotSheetItem _plotSheetItem;

        /// <summary>
        /// When true, a time axis on either side is treated as unbounded: its min and max become
        /// infinities, and constraints fall back to their own current extents instead of the axis
        /// range.
        /// </summary>
        private readonly bool _exceptTime;

        /// <summary>
        /// When false, no time-based position sync runs, and hinged constraints get SettingRange;
        /// when true, hinged constraints skip SettingRange.
        /// </summary>
        private bool _IsTimeLoaded = false;
        public bool IsTimeLoaded
        {
            get { return _IsTimeLoaded; }
            set { _IsTimeLoaded = value; }
        }

        /// <summary>
        /// Passed straight through to Gate.SyncTimeGatePosition; this class never reads it
        /// otherwise.
        /// </summary>
        private bool _BeExecutedOnlyOne = false;
        public bool BeExecutedOnlyOne
        {
            get { return _BeExecutedOnlyOne; }
            set { _BeExecutedOnlyOne = value; }
        }

        /// <summary>
        /// Time axes stay bounded by the plot range with this constructor, because _exceptTime is
        /// false.
        /// </summary>
        public SetGateRangeVisitor(TransformationPlotSheetItem item)
        {
            _exceptTime = false;
            _plotSheetItem = item;
        }

        /// <summary>
        /// Sets the minimum and maximum x and y values
        /// a gate is allowed to retain
        /// </summary>
        /// <param name="item"></param>
        /// <param name="exceptTime">
        /// Time axis will be exclusive Range:(-Infinity, Infinity)
        /// </param>
        public SetGateRangeVisitor(TransformationPlotSheetItem item, bool exceptTime)
        {
            _exceptTime = exceptTime;
            _plotSheetItem = item;
        }

        /// <summary>
        /// Example: an excepted time axis on X gives XMin = -Infinity and XMax = +Infinity, so
        /// ClampToRange leaves x positions on that axis alone.
        /// </summary>
        private double XMin { get { var axis = _plotSheetItem.GetXAxis(); return IsExceptedAxis(axis) == true ? double.NegativeInfinity : axis.Minimum; } }

        private double XMax { get { var axis = _plotSheetItem.GetXAxis(); return IsExceptedAxis(axis) == true ? double.PositiveInfinity : axis.Maximum; } }

        private double YMin { get { var axis = _plotSheetItem.GetYAxis(); return IsExceptedAxis(axis) == true ? double.NegativeInfinity : axis.Minimum; } }

        private double YMax { get { var axis = _plotSheetItem.GetYAxis(); return IsExceptedAxis(axis) == true ? double.PositiveInfinity : axis.Maximum; } }

        /// <summary>
        /// True only for an axis whose measurement is Time while _exceptTime is set; an axis with
        /// no measurement is never excepted.
        /// </summary>
        private bool IsExceptedAxis(IPlotAxis axis) { return axis.Measurement != null && axis.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time && _exceptTime == true ? true : false; }

        /// <summary>
        /// Boolean gate does not have settable parameters dependent
        /// on plot
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(BooleanGate gate)
        {
            // Boolean Gate( ! A && B) does not need to set the rang
            // Constraints(A, B) need to set the rang
        }

        /// <summary>
        /// Sets allow x and y range for an elliptical gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(EllipticalGate gate)
        {
            // The sync has to run before clamping, so the clamp acts on the synced position; in
            // the other order the sync could move the gate back outside the range.
            SyncTimeGatePosition(gate);//must before SetGateRange

            // Each call reads the axes again, so the current plot range is used, not one cached
            // when the visitor was built.
            gate.ClampToRange(XMin, XMax, YMin, YMax);
        }

        /// <summary>
        /// Sets allowed x and y range for a linear gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(LinearGate gate)
        {
            // A linear gate that is part of a vertical constraint is ranged through the
            // constraint, so the shared divider lines are set once.
            if (gate.VerticalConstraint == null)
            {
                SyncTimeGatePosition(gate);//must before SetGateRange

                // Note that Y range is set as infinite - linear 
                // constrained gates have no y position
                gate.ClampToRange(XMin, XMax, double.NegativeInfinity, double.PositiveInfinity);
            }
            else if (object.ReferenceEquals(gate.VerticalConstraint.Left, gate))
                // Only set the ranges for the left-most gate
                // Note: this uses reference equality
                Visit(gate.VerticalConstraint);
        }

        /// <summary>
        /// Sets allowed x and y range of the polygonal gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(PolygonalGate gate)
        {
            // A hinged constraint takes precedence over a staggered one: a gate that has both is
            // handled only through the hinged constraint.
            if (gate.HingedGateConstraint != null)
            {
                // Note: this uses reference equality
                if (object.ReferenceEquals(gate, gate.HingedGateConstraint.UpperLeft))
                    // Only set the ranges for the upper-left
                    Visit(gate.HingedGateConstraint);
            }
            else if (gate.StaggeredGateConstraint != null)
            {
                // Note: this uses reference equality
                if (object.ReferenceEquals(gate, gate.StaggeredGateConstraint.UpperLeft))
                    // Only set the ranges for the upper-left
                    Visit(gate.StaggeredGateConstraint);
            }
            else
            {
                // Only free polygonal gates reach here; constrained ones are positioned by their
                // constraint.
                SyncTimeGatePosition(gate);//must before SetGateRange

                // The Y range comes from the plot here, unlike linear gates, whose Y range is
                // always infinite.
                gate.ClampToRange(XMin, XMax, YMin, YMax);
            }
        }

        /// <summary>
        /// Radar gates do not have settable parameters dependent
        /// on plot
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RadarEllipticalGate gate)
        {
            // noop
        }

        /// <summary>
        /// Radar gates do not have settable parameters dependent
        /// on plot
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RadarPolygonalGate gate)
        {
            // noop
        }

        /// <summary>
        /// Radar gates do not have settable parameters dependent
        /// on plot
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RadarRectangularGate gate)
        {
            // noop
        }

        /// <summary>
        /// Sets allowed x and y range of the rectangular gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RectangularGate gate)
        {
            // A rectangular gate that is a constraint can NOT free move.
            if (gate.QuadrantGateConstraint != null)
            {
                // Note: this uses reference equality
                if (object.ReferenceEquals(gate, gate.QuadrantGateConstraint.UpperLeft))
                    // Only set the ranges for the upper-left
                    Visit(gate.QuadrantGateConstraint);
            }
            else
            {
                // A free rectangular gate is synced and clamped the same way as elliptical and
                // polygonal gates.
                SyncTimeGatePosition(gate);//must before SetGateRange

                gate.ClampToRange(XMin, XMax, YMin, YMax);
            }
        }

        /// <summary>
        /// Does nothing unless time has been loaded, so the same Visit calls work both before and
        /// after time data exists.
        /// </summary>
        private void SyncTimeGatePosition(Gate gate)
        {
            if (_IsTimeLoaded == true)
            {
                gate.SyncTimeGatePosition(BeExecutedOnlyOne);
            }
        }

        /// <summary>
        /// The four type checks are independent casts; a constraint matches at most one of them,
        /// and an unknown type does nothing.
        /// </summary>
        private void SyncTimeGateCenterPosition(GateConstraint constraint)
        {
            if (_IsTimeLoaded == true)
            {
                //Hinged Gate Constraint
                var hingedConstraint = constraint as HingedGateConstraint;
                if (hingedConstraint != null)
                {
                    var axisX = _plotSheetItem.GetXAxis();
                    var axisY = _plotSheetItem.GetYAxis();
                    // A null measurement marks an excepted time axis, so the hinged constraint
                    // does not sync that axis to time.
                    var measurementX = IsExceptedAxis(axisX) == true ? null : axisX.Measurement;
                    var measurementY = IsExceptedAxis(axisY) == true ? null : axisY.Measurement;
                    hingedConstraint.SyncTimeGateCenterPosition(measurementX, measurementY);
                }

                //Staggered Gate Constraint
                var staggeredConstraint = constraint as StaggeredGateConstraint;
                if (staggeredConstraint != null)
                {
                    // Staggered and vertical constraints take no measurements, unlike hinged and
                    // quadrant ones.
                    staggeredConstraint.SyncTimeGateCenterPosition();
                }

                //Quadrant Gate Constraint
                var quadrantConstraint = constraint as QuadrantGateConstraint;
                if (quadrantConstraint != null)
                {
                    var axisX = _plotSheetItem.GetXAxis();
                    var axisY = _plotSheetItem.GetYAxis();
                    // Same null-for-excepted rule as the hinged case.
                    var measurementX = IsExceptedAxis(axisX) == true ? null : axisX.Measurement;
                    var measurementY = IsExceptedAxis(axisY) == true ? null : axisY.Measurement;
                    quadrantConstraint.SyncTimeGateCenterPosition(measurementX, measurementY);
                }

                //Vertical Gate Constraint
                var verticalConstraint = constraint as VerticalGateConstraint;
                if (verticalConstraint != null)
                {
                    verticalConstraint.SyncTimeGateCenterPosition();
                }
            }
        }

        /// <summary>
        /// Sets the allowed range of the horizontal and
        /// vertical lines of the hinged gate constraint
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(HingedGateConstraint constraint)
        {
            var axisX = _plotSheetItem.GetXAxis();
            var axisY = _plotSheetItem.GetYAxis();

            // Null here means the axis is an excepted time axis; a non-excepted axis passes its
            // measurement through, which may itself be null.
            var measurementX = IsExceptedAxis(axisX) == true ? null : axisX.Measurement;
            var measurementY = IsExceptedAxis(axisY) == true ? null : axisY.Measurement;
            //hinged gate constraint's lines can move, not gates(gate use TimeStep property)
            SyncTimeGateCenterPosition(constraint);//must before SettingRange

            // An excepted time axis on either side skips SettingRange, leaving that constraint
            // unbounded along time.
            if (axisX.Measurement != null && axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time && measurementX == null) return;
            if (axisY.Measurement != null && axisY.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time && measurementY == null) return;

            // Once time is loaded, the range is not applied again, so the synced positions are not
            // overridden.
            if (IsTimeLoaded == false)
            {
                constraint.SettingRange(measurementX, axisX.Scale, measurementY, axisY.Scale);
            }
        }

        /// <summary>
        /// Linked gates do not have settable parameters dependent
        /// on plot
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(LinkedGateConstraint constraint)
        {
            // noop
        }

        /// <summary>
        /// Sets the maximum and minimum divider lines of the quadrant gate
        /// constraint
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(QuadrantGateConstraint constraint)
        {
            //quadrant and staggered use the same properties(They are equal), move together
            SyncTimeGateCenterPosition(constraint);//must before SettingRange
        }

        /// <summary>
        /// Sets the maximum and minimum divider lines of the staggered gate constraint
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(StaggeredGateConstraint constraint)
        {
            var axisX = _plotSheetItem.GetXAxis();
            var axisY = _plotSheetItem.GetYAxis();

            // On an excepted time axis the constraint keeps its current extent. Example: MinX 3
            // and MaxX 8 stay 3..8 and do not widen to the axis range.
            var x0 = IsExceptedAxis(axisX) == true ? constraint.MinX : axisX.Minimum;
            var x1 = IsExceptedAxis(axisX) == true ? constraint.MaxX : axisX.Maximum;
            var y0 = IsExceptedAxis(axisY) == true ? constraint.MinY : axisY.Minimum;
            var y1 = IsExceptedAxis(axisY) == true ? constraint.MaxY : axisY.Maximum;
            //quadrant and staggered use the same properties(They are equal), move together
            SyncTimeGateCenterPosition(constraint);//must before SettingRange

            constraint.SettingRange(x0, x1, y0, y1);
        }

        /// <summary>
        /// Sets the allowed left and right divider lines of the
        /// vertical gate constraint
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(VerticalGateConstraint constraint)
        {
            var axisX = _plotSheetItem.GetXAxis();
            // On an excepted axis the outer bounds are the left gate's X0 and the right gate's X1,
            // so the lines stay between the current outer edges.
            var minimum = IsExceptedAxis(axisX) == true ? constraint.Left.X0 : axisX.Minimum;
            var maximum = IsExceptedAxis(axisX) == true ? constraint.Right.X1 : axisX.Maximum;
            //vertical gate constraint's lines can move, not gates
            SyncTimeGateCenterPosition(constraint);//must before SettingRange

            constraint.SettingRange(minimum, maximum);
        }

        /// <summary>
        /// LinkMultiQuadrantGatesConstraint do not have settable 
        /// parameters dependent on plot
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(LinkMultiQuadrantGatesConstraint constraint)
        {
            // noop
        }

        /// <summary>
        /// LinkVerticalAndStaggeredGatesConstraint do not have settable 
        /// parameters dependent on plot
        /// </summary>
        /// <param name="linkConstraint"></param>
        public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
        {
            // noop
        }
    }
}
