namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Used to set the TimeRage/TimeStep for a gate.
    /// </summary>
    public class SetTimeGateVisitor : IGateVisitor, IGateConstraintVisitor
    {
        /// <summary>
        /// Needed to work out the gate ranges
        /// </summary>
        private readonly TransformationPlotSheetItem _plotSheetItem;

        /// <summary>
        /// Item may be null; every Visit then returns without changing the gate.
        /// </summary>
        public SetTimeGateVisitor(TransformationPlotSheetItem item)
        {
            _plotSheetItem = item;
        }

        /// <summary>
        /// Boolean gate does not have settable parameters dependent
        /// on plot
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(BooleanGate gate)
        {
            // Boolean Gate( ! A && B) does not need to set the time
            // Constraints(A, B) need to set the time
        }

        /// <summary>
        /// Sets time range for an elliptical gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(EllipticalGate gate)
        {
            // Without a plot there is no axis to copy time values from.
            if (_plotSheetItem == null) return;

            var axisX = _plotSheetItem.GetXAxis();
            // A missing X axis or measurement returns before the Y axis is looked at, so Y time
            // values are also left unchanged.
            if (axisX == null || axisX.Measurement == null) return;
            // Only time axes copy values; on a non-time axis the gate's time fields stay as they
            // were.
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // Range and step are copied together, so the gate always pairs the original range
                // with the original step of the same axis.
                gate.axisXTimeRange = axisX.Measurement.OriginalTimeRange;
                gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
            var axisY = _plotSheetItem.GetYAxis();
            // Y is checked only after X has a measurement; an X-only update can still happen even
            // when Y is missing.
            if (axisY == null || axisY.Measurement == null) return;
            if (axisY.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                gate.axisYTimeRange = axisY.Measurement.OriginalTimeRange;
                gate.axisYTimeStep = axisY.Measurement.OriginalTimeStep;
            }
        }

        /// <summary>
        /// Sets time range for a linear gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(LinearGate gate)
        {
            if (_plotSheetItem == null) return;

            // Linear gates only have an X time range, because they have no y position.
            var axisX = _plotSheetItem.GetXAxis();
            // Returning here leaves the gate unchanged if the X axis has no measurement.
            if (axisX == null || axisX.Measurement == null) return;
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                gate.axisXTimeRange = axisX.Measurement.OriginalTimeRange;
                gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
        }

        /// <summary>
        /// Sets time range of the polygonal gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(PolygonalGate gate)
        {
            if (_plotSheetItem == null) return;

            var axisX = _plotSheetItem.GetXAxis();
            if (axisX == null || axisX.Measurement == null) return;
            // Same rule as the elliptical case: X time values first, and an early return on X also
            // skips Y.
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                gate.axisXTimeRange = axisX.Measurement.OriginalTimeRange;
                gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
            var axisY = _plotSheetItem.GetYAxis();
            if (axisY == null || axisY.Measurement == null) return;
            // Y time values are copied only when the Y axis measurement is Time.
            if (axisY.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                gate.axisYTimeRange = axisY.Measurement.OriginalTimeRange;
                gate.axisYTimeStep = axisY.Measurement.OriginalTimeStep;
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
        /// Sets time range of the rectangular gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RectangularGate gate)
        {
            if (_plotSheetItem == null) return;

            var axisX = _plotSheetItem.GetXAxis();
            if (axisX == null || axisX.Measurement == null) return;
            // Same X-then-Y order as the other gates; a missing X measurement leaves both axes
            // untouched.
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                gate.axisXTimeRange = axisX.Measurement.OriginalTimeRange;
                gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
            var axisY = _plotSheetItem.GetYAxis();
            if (axisY == null || axisY.Measurement == null) return;
            if (axisY.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // Range and step for Y are copied from the Y axis's own measurement, never from X.
                gate.axisYTimeRange = axisY.Measurement.OriginalTimeRange;
                gate.axisYTimeStep = axisY.Measurement.OriginalTimeStep;
            }
        }

        /// <summary>
        /// Hinged gate constraint do not have settable 
        /// parameters dependent on plot
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(HingedGateConstraint constraint)
        {
            // noop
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
        /// Quadrant gate constraint do not have settable 
        /// parameters dependent on plot
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(QuadrantGateConstraint constraint)
        {
            // noop
        }

        /// <summary>
        /// Staggered gate constraint do not have settable 
        /// parameters dependent on plot
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(StaggeredGateConstraint constraint)
        {
            // noop
        }

        /// <summary>
        /// Vertical gate constraint do not have settable 
        /// parameters dependent on plot
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(VerticalGateConstraint constraint)
        {
            // noop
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
