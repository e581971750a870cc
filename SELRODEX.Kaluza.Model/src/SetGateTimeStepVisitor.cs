using System;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Used to set the TimeStep for a gate.
    /// </summary>
    public class SetGateTimeStepVisitor : IGateVisitor, IGateConstraintVisitor
    {
        /// <summary>
        /// Needed to work out the gate ranges
        /// </summary>
        private readonly TransformationPlotSheetItem _plotSheetItem;

        /// <summary>
        /// Null means restore each time axis's original step; a value means apply that exact step
        /// to every time axis of the gate.
        /// </summary>
        private readonly double? _TimeStep;

        /// <summary>
        /// The same step goes to X and Y when both are time axes; there is no separate step per
        /// axis.
        /// </summary>
        public SetGateTimeStepVisitor(double? timeStep, TransformationPlotSheetItem item)
        {
            _TimeStep = timeStep;
            _plotSheetItem = item;
        }

        /// <summary>
        /// Boolean gate does not have settable parameters dependent
        /// on plot
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(BooleanGate gate)
        {
            // Boolean Gate( ! A && B) does not need to set the TimeStep
            // Constraints(A, B) need to set the TimeStep
        }

        /// <summary>
        /// Sets TimeStep for an elliptical gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(EllipticalGate gate)
        {
            // With no plot, no axis types are known, so nothing is changed.
            if (_plotSheetItem == null) return;

            var axisX = _plotSheetItem.GetXAxis();
            // A missing X measurement ends the visit before Y, so a gate whose Y axis is time also
            // keeps its old Y step.
            if (axisX == null || axisX.Measurement == null) return;
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // Example: a time step of 0.5 sets axisXTimeStep to 0.5; null puts back
                // OriginalTimeStep. The time range is never touched here.
                if (_TimeStep != null)
                    gate.axisXTimeStep = _TimeStep.Value;
                else
                    gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
            var axisY = _plotSheetItem.GetYAxis();
            // Y is only reached once X has a measurement.
            if (axisY == null || axisY.Measurement == null) return;
            if (axisY.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // Same null-means-original rule as for X.
                if (_TimeStep != null)
                    gate.axisYTimeStep = _TimeStep.Value;
                else
                    gate.axisYTimeStep = axisY.Measurement.OriginalTimeStep;
            }
        }

        /// <summary>
        /// Sets TimeStep for a linear gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(LinearGate gate)
        {
            if (_plotSheetItem == null) return;

            var axisX = _plotSheetItem.GetXAxis();
            // Only X applies, because linear gates have no Y time step.
            if (axisX == null || axisX.Measurement == null) return;
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // The step changes only on a time axis; on other axes the gate keeps its current
                // step.
                if (_TimeStep != null)
                    gate.axisXTimeStep = _TimeStep.Value;
                else
                    gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
        }

        /// <summary>
        /// Sets TimeStep of the polygonal gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(PolygonalGate gate)
        {
            if (_plotSheetItem == null) return;

            var axisX = _plotSheetItem.GetXAxis();
            // A missing X measurement skips the Y update too.
            if (axisX == null || axisX.Measurement == null) return;
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // Null restores the axis's original step; any other value, zero included, is
                // assigned as given.
                if (_TimeStep != null)
                    gate.axisXTimeStep = _TimeStep.Value;
                else
                    gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
            var axisY = _plotSheetItem.GetYAxis();
            if (axisY == null || axisY.Measurement == null) return;
            // The Y step is written only when Y is a time axis.
            if (axisY.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                if (_TimeStep != null)
                    gate.axisYTimeStep = _TimeStep.Value;
                else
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
        /// Sets TimeStep of the rectangular gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RectangularGate gate)
        {
            if (_plotSheetItem == null) return;

            var axisX = _plotSheetItem.GetXAxis();
            // Same early return as the other gates, so both axes stay unchanged if X has no
            // measurement.
            if (axisX == null || axisX.Measurement == null) return;
            if (axisX.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // Only the step changes; the time range set by SetTimeGateVisitor stays as it is.
                if (_TimeStep != null)
                    gate.axisXTimeStep = _TimeStep.Value;
                else
                    gate.axisXTimeStep = axisX.Measurement.OriginalTimeStep;
            }
            var axisY = _plotSheetItem.GetYAxis();
            if (axisY == null || axisY.Measurement == null) return;
            if (axisY.Measurement.MeasurementType == SELRODEX.Kaluza.Core.SignalMeasurement.Time)
            {
                // Same rule as X: an explicit step wins, null puts back the Y axis's original
                // step.
                if (_TimeStep != null)
                    gate.axisYTimeStep = _TimeStep.Value;
                else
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
