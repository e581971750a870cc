/*
 * Attaches one given gate object to a plot sheet item. The gate is changed in place, not copied.
 * Only histogram, scatter and radar plots accept a gate, and every other item type throws
 * InvalidOperationException. For an accepted item, the visitor builds a nested GateUpdater bound
 * to that item's input gate and axes, then lets the gate accept it. The updater rebinds the gate's
 * measurements and scales to the item's axes and adds the gate, and any constraint partners, to
 * the item's VisibleGates. The radar path first stops axis animation and copies the item's origin
 * and zoom onto the gate.
 */
using System;
using System.Collections.Generic;

using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    internal class AddGateToSheetItemVisitor : ISheetItemVisitor
    {
        /// <summary>
        /// This gate is changed by GateUpdater and added as the same instance to the target item's
        /// visible gates.
        /// </summary>
        private readonly Gate NewGate;

        public AddGateToSheetItemVisitor(Gate newGate)
        {
            NewGate = newGate;
        }

        public void Visit(CorrelationSheetItem item)
        {
            // Item types without plot axes reject gates with this exception, and the same pattern
            // repeats for every non-plot Visit below.
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(DateTimeSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(CellCyclePlotSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(QCSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(HistogramPlotSheetItem item)
        {
            // A histogram has one axis, so the updater gets null for Y; only visits that read
            // XAxis alone, such as the linear gate path, stay off YAxis.
            var updater = new GateUpdater(item, item.InputGate, item.Axis, null);
            NewGate.Accept(updater);
        }

        public void Visit(ImageSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(CytoSettingsSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(InformationSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(InformationExSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(OverlaySheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(PageNumberSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(RadarPlotSheetItem item)
        {
            // The axis-list constructor leaves XAxis and YAxis null, so only the radar gate visits
            // fit this updater.
            var updater = new GateUpdater(item, item.InputGate, item.Axes);

            foreach (var axis in item.Axes)
            {
                // ensure added gate is visible in legend view; this can't occur in the other (non-sheet) plots
                // as the act of drawing a gate will generally animate a properly formed one
                axis.IsAnimating = false;
            }

            // Offset and zoom are set before Accept, so the gate already carries the item's view
            // when it is added to VisibleGates.
            NewGate.Offset = item.Origin;
            NewGate.Zoom = item.Zoom;
            NewGate.Accept(updater);
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            // A scatter plot supplies both axes, so the one- and two-dimensional gate visits and
            // their constraint visits can all run.
            var updater = new GateUpdater(item, item.InputGate, item.XAxis, item.YAxis);
            NewGate.Accept(updater);
        }

        public void Visit(StatisticsSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(TextSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        public void Visit(TreePlotSheetItem item)
        {
            throw new InvalidOperationException("Gates cannot be added to this item type.");
        }

        /// <summary>
        /// This class callback will be used when a Gate is dropped onto a Plot.
        /// </summary>
        private class GateUpdater : IGateVisitor, IGateConstraintVisitor
        {
            /// <summary>
            /// VisibleGates of this item receives the gates. RadarAxes is set only by the radar
            /// constructor, and XAxis/YAxis only by the other one, so each gate kind needs the
            /// matching constructor.
            /// </summary>
            private readonly IDefinesGates DisplayItem;
            private readonly Gate InputGate;
            private readonly IEnumerable<RadarPlotAxis> RadarAxes;
            private readonly IPlotAxis XAxis;
            private readonly IPlotAxis YAxis;

            public GateUpdater(IDefinesGates displayItem, Gate inputGate, IPlotAxis xAxis, IPlotAxis yAxis)
            {
                DisplayItem = displayItem;
                InputGate = inputGate;
                XAxis = xAxis;
                YAxis = yAxis;
            }

            public GateUpdater(IDefinesGates displayItem, Gate inputGate, IEnumerable<RadarPlotAxis> radarAxes)
            {
                DisplayItem = displayItem;
                InputGate = inputGate;
                RadarAxes = radarAxes;
            }

            /// <summary>
            /// Boolean gates are neither rebound nor added to VisibleGates.
            /// </summary>
            public void Visit(BooleanGate gate)
            {
                // nothing to do
            }

            public void Visit(EllipticalGate gate)
            {
                gate.InputGate = InputGate;

                // The gate looks up its own measurement matching the axis measurement, and that
                // result replaces XMeasurement; the scale is taken straight from the axis.
                gate.XMeasurement = gate.GetCorrespondingMeasurement(XAxis.Measurement);
                gate.XScale = XAxis.Scale;

                gate.YMeasurement = gate.GetCorrespondingMeasurement(YAxis.Measurement);
                gate.YScale = YAxis.Scale;

                DisplayItem.VisibleGates.Add(gate);
            }

            public void Visit(LinearGate gate)
            {
                gate.InputGate = InputGate;

                gate.XMeasurement = gate.GetCorrespondingMeasurement(XAxis.Measurement);
                gate.XScale = XAxis.Scale;

                // The gate is added before its constraints are visited, because the constraint
                // visits add only the partner gates.
                DisplayItem.VisibleGates.Add(gate);
                // visit any constraint gates
                foreach (GateConstraint constraint in gate.Constraints)
                {
                    // Each constraint dispatches back into this updater, reaching one of the
                    // constraint Visit methods below.
                    constraint.Accept(this);
                }
            }

            public void Visit(PolygonalGate gate)
            {
                gate.InputGate = InputGate;

                gate.XMeasurement = gate.GetCorrespondingMeasurement(XAxis.Measurement);
                gate.XScale = XAxis.Scale;

                gate.YMeasurement = gate.GetCorrespondingMeasurement(YAxis.Measurement);
                gate.YScale = YAxis.Scale;

                DisplayItem.VisibleGates.Add(gate);
                // visit any constraint gates
                foreach (GateConstraint constraint in gate.Constraints)
                {
                    constraint.Accept(this);
                }
            }

            public void Visit(RadarEllipticalGate gate)
            {
                gate.InputGate = InputGate;

                // One gate axis is appended per radar axis, in plot order, copying angle, length
                // and scale. Axes already on the gate are kept, so the new ones follow after them.
                foreach (var axis in RadarAxes)
                {
                    var gateAxis = gate.Axes.Add();
                    gateAxis.Angle = axis.Angle;
                    gateAxis.Length = axis.Length;
                    gateAxis.Measurement = gate.GetCorrespondingMeasurement(axis.Measurement);
                    gateAxis.Scale = axis.Scale;
                }

                DisplayItem.VisibleGates.Add(gate);
            }

            public void Visit(RadarPolygonalGate gate)
            {
                gate.InputGate = InputGate;

                foreach (var axis in RadarAxes)
                {
                    var gateAxis = gate.Axes.Add();
                    gateAxis.Angle = axis.Angle;
                    gateAxis.Length = axis.Length;
                    gateAxis.Measurement = gate.GetCorrespondingMeasurement(axis.Measurement);
                    gateAxis.Scale = axis.Scale;
                }

                DisplayItem.VisibleGates.Add(gate);
            }

            public void Visit(RadarRectangularGate gate)
            {
                gate.InputGate = InputGate;

                foreach (var axis in RadarAxes)
                {
                    var gateAxis = gate.Axes.Add();
                    gateAxis.Angle = axis.Angle;
                    gateAxis.Length = axis.Length;
                    gateAxis.Measurement = gate.GetCorrespondingMeasurement(axis.Measurement);
                    gateAxis.Scale = axis.Scale;
                }

                DisplayItem.VisibleGates.Add(gate);
            }

            public void Visit(RectangularGate gate)
            {
                gate.InputGate = InputGate;

                gate.XMeasurement = gate.GetCorrespondingMeasurement(XAxis.Measurement);
                gate.XScale = XAxis.Scale;

                gate.YMeasurement = gate.GetCorrespondingMeasurement(YAxis.Measurement);
                gate.YScale = YAxis.Scale;

                DisplayItem.VisibleGates.Add(gate);
                // visit any constraint gates
                foreach (GateConstraint constraint in gate.Constraints)
                {
                    constraint.Accept(this);
                }
            }

            public void Visit(HingedGateConstraint constraint)
            {
                // The measurements are resolved once through UpperLeft and reused for every
                // member, so all four polygons share the same X and Y measurement.
                var xMeasurement = constraint.UpperLeft.GetCorrespondingMeasurement(XAxis.Measurement);
                var yMeasurement = constraint.UpperLeft.GetCorrespondingMeasurement(YAxis.Measurement);
                foreach (PolygonalGate gate in constraint.Gates)
                {
                    gate.InputGate = InputGate;

                    gate.XMeasurement = xMeasurement;
                    gate.XScale = XAxis.Scale;

                    gate.YMeasurement = yMeasurement;
                    gate.YScale = YAxis.Scale;
                }
                // UpperLeft is not added here, because the gate visit that dispatched to this
                // constraint has already added the visited gate itself.
                DisplayItem.VisibleGates.Add(constraint.UpperRight);
                DisplayItem.VisibleGates.Add(constraint.LowerLeft);
                DisplayItem.VisibleGates.Add(constraint.LowerRight);
            }

            /// <summary>
            /// Linked constraints leave their gates unchanged and add nothing.
            /// </summary>
            public void Visit(LinkedGateConstraint constraint)
            {
                // nothing to do
            }

            public void Visit(LinkMultiQuadrantGatesConstraint constraint)
            {
                // nothing to do
            }

            public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
            {
                // nothing to do
            }

            public void Visit(QuadrantGateConstraint constraint)
            {
                // Example: dropping the UpperLeft rectangle first adds it in
                // Visit(RectangularGate), then rebinds all four here and adds the other three, so
                // VisibleGates gains each quadrant gate once.
                var xMeasurement = constraint.UpperLeft.GetCorrespondingMeasurement(XAxis.Measurement);
                var yMeasurement = constraint.UpperLeft.GetCorrespondingMeasurement(YAxis.Measurement);
                foreach (RectangularGate gate in constraint.Gates)
                {
                    gate.InputGate = InputGate;

                    gate.XMeasurement = xMeasurement;
                    gate.XScale = XAxis.Scale;

                    gate.YMeasurement = yMeasurement;
                    gate.YScale = YAxis.Scale;
                }
                DisplayItem.VisibleGates.Add(constraint.UpperRight);
                DisplayItem.VisibleGates.Add(constraint.LowerLeft);
                DisplayItem.VisibleGates.Add(constraint.LowerRight);
            }

            public void Visit(StaggeredGateConstraint constraint)
            {
                // This follows the same pattern as the hinged case: shared measurements from
                // UpperLeft, and the three other corners are added.
                var xMeasurement = constraint.UpperLeft.GetCorrespondingMeasurement(XAxis.Measurement);
                var yMeasurement = constraint.UpperLeft.GetCorrespondingMeasurement(YAxis.Measurement);
                foreach (PolygonalGate gate in constraint.Gates)
                {
                    gate.InputGate = InputGate;

                    gate.XMeasurement = xMeasurement;
                    gate.XScale = XAxis.Scale;

                    gate.YMeasurement = yMeasurement;
                    gate.YScale = YAxis.Scale;
                }
                DisplayItem.VisibleGates.Add(constraint.UpperRight);
                DisplayItem.VisibleGates.Add(constraint.LowerLeft);
                DisplayItem.VisibleGates.Add(constraint.LowerRight);
            }

            public void Visit(VerticalGateConstraint constraint)
            {
                // A vertical constraint has only an X axis. The measurement comes from Left, and
                // only Right is added beside the visited gate.
                var xMeasurement = constraint.Left.GetCorrespondingMeasurement(XAxis.Measurement);
                foreach (LinearGate gate in constraint.Gates)
                {
                    gate.InputGate = InputGate;

                    gate.XMeasurement = xMeasurement;
                    gate.XScale = XAxis.Scale;
                }
                DisplayItem.VisibleGates.Add(constraint.Right);
            }
        }
    }
}
