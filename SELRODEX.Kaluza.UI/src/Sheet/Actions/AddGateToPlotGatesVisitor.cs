/*
 * Copies gates onto a target plot item. Each copy is bound to the item's data set and axes, placed
 * under the item's input gate, and added both to the item's visible gates and to the protocol's
 * gate history. There is one constructor per plot type: scatter supplies X and Y axes, histogram
 * only X, and radar its axis list. A gate that belongs to a vertical, hinged, staggered or
 * quadrant constraint is copied together with its whole constraint group. The originals are then
 * recorded so that visiting another member of the same group does not copy it again. For that
 * check to work, one visitor instance has to serve every gate of a single copy operation. Boolean
 * gates throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    internal class AddGateToPlotGatesVisitor : IGateVisitor
    {
        #region Data Members

        Gate InputGate;
        /// <summary>
        /// Original gates of constraint groups that have already been copied; each visit checks it
        /// with a linear Contains.
        /// </summary>
        List<Gate> _DealtWith = new List<Gate>();

        IPlotGateList VisibleGates;
        DataSetRef DataSet;
        IPlotAxis XAxis;
        IPlotAxis YAxis;
        IEnumerable<RadarPlotAxis> RadarAxes;

        Protocol Protocol;

        #endregion Data Members


        #region Constructor

        public AddGateToPlotGatesVisitor(ScatterPlotSheetItem item, Protocol protocol)
        {
            DataSet = item.DataSetRef;
            InputGate = item.InputGate;
            VisibleGates = item.VisibleGates;
            Protocol = protocol;
            XAxis = item.XAxis;
            YAxis = item.YAxis;
        }


        /// <summary>
        /// A histogram has a single axis, so YAxis and RadarAxes stay null here.
        /// </summary>
        public AddGateToPlotGatesVisitor(HistogramPlotSheetItem item, Protocol protocol)
        {
            DataSet = item.DataSetRef;
            InputGate = item.InputGate;
            VisibleGates = item.VisibleGates;
            Protocol = protocol;
            XAxis = item.Axis;
        }

        /// <summary>
        /// A radar plot uses only RadarAxes; XAxis and YAxis stay null.
        /// </summary>
        public AddGateToPlotGatesVisitor(RadarPlotSheetItem item, Protocol protocol)
        {
            DataSet = item.DataSetRef;
            InputGate = item.InputGate;
            VisibleGates = item.VisibleGates;
            Protocol = protocol;
            RadarAxes = item.Axes;
        }

        #endregion Constructor

        public void Visit(BooleanGate gate)
        {
            // Boolean gates cannot be copied by this visitor.
            throw new InvalidOperationException();
        }

        public void Visit(EllipticalGate gate)
        {
            EllipticalGate newGate = gate.CreateGateCopy(DataSet, XAxis, YAxis);
            newGate.InputGate = InputGate;
            VisibleGates.Add(newGate);
            Protocol.GateHistory.Add(newGate);
        }

        public void Visit(LinearGate linearGate)
        {
            // Example: a vertical constraint holds two linear gates. Visiting the first copies
            // both and records both originals, so visiting the second returns here without adding
            // anything.
            if (_DealtWith.Contains(linearGate)) return;
            VerticalGateConstraint constraint = linearGate.VerticalConstraint;
            if (constraint == null)
            {
                Gate newGate = linearGate.CreateGateCopy(DataSet, XAxis);
                newGate.InputGate = InputGate;
                VisibleGates.Add(newGate);
                Protocol.GateHistory.Add(newGate);
            }
            else
            {
                // The whole constraint is copied so that the new gates stay linked to each other,
                // and every new member is placed under the item's input gate.
                VerticalGateConstraint newConstraint = constraint.CreateGateCopy(DataSet, XAxis);
                foreach (Gate g in newConstraint.Gates)
                {
                    g.InputGate = InputGate;
                    VisibleGates.Add(g);
                    Protocol.GateHistory.Add(g);
                }
                // The originals are recorded, not the copies, because later Visit calls receive
                // the original gates.
                foreach (Gate g in constraint.Gates)
                {
                    _DealtWith.Add(g);
                }
            }
        }

        public void Visit(PolygonalGate gate)
        {
            if (_DealtWith.Contains(gate)) return;
            HingedGateConstraint hingedConstraint = gate.HingedGateConstraint;
            StaggeredGateConstraint staggeredConstraint = gate.StaggeredGateConstraint;
            // A gate with neither constraint is copied alone. When both constraints are set, the
            // hinged one is used.
            if (hingedConstraint == null && staggeredConstraint == null)
            {
                Gate newGate = gate.CreateGateCopy(DataSet, XAxis, YAxis);
                newGate.InputGate = InputGate;
                VisibleGates.Add(newGate);
                Protocol.GateHistory.Add(newGate);
            }
            else
            {
                GateConstraint constraint = null;
                GateConstraint newConstraint = null;
                if (hingedConstraint != null)
                {
                    constraint = hingedConstraint;
                    newConstraint = hingedConstraint.CreateGateCopy(DataSet, XAxis, YAxis);
                }
                else
                {
                    constraint = staggeredConstraint;
                    newConstraint = staggeredConstraint.CreateGateCopy(DataSet, XAxis, YAxis);

                }
                foreach (Gate g in newConstraint.Gates)
                {
                    g.InputGate = InputGate;
                    VisibleGates.Add(g);
                    Protocol.GateHistory.Add(g);
                }
                foreach (Gate g in constraint.Gates)
                {
                    _DealtWith.Add(g);
                }
            }
        }

        public void Visit(RectangularGate gate)
        {
            if (_DealtWith.Contains(gate)) return;
            QuadrantGateConstraint constraint = gate.QuadrantGateConstraint;
            if (constraint == null)
            {
                Gate newGate = gate.CreateGateCopy(DataSet, XAxis, YAxis);
                newGate.InputGate = InputGate;
                VisibleGates.Add(newGate);
                Protocol.GateHistory.Add(newGate);
            }
            else
            {
                QuadrantGateConstraint newConstraint = constraint.CreateGateCopy(DataSet, XAxis, YAxis);
                foreach (Gate g in newConstraint.Gates)
                {
                    g.InputGate = InputGate;
                    VisibleGates.Add(g);
                    Protocol.GateHistory.Add(g);
                }
                foreach (Gate g in constraint.Gates)
                {
                    _DealtWith.Add(g);
                }
            }
        }

        /// <summary>
        /// Radar gates have no constraint groups, so no duplicate check is made.
        /// </summary>
        public void Visit(RadarEllipticalGate gate)
        {
            var newGate = gate.CreateGateCopy(DataSet, RadarAxes);
            newGate.InputGate = InputGate;
            VisibleGates.Add(newGate);
            Protocol.GateHistory.Add(newGate);
        }

        public void Visit(RadarPolygonalGate gate)
        {
            var newGate = gate.CreateGateCopy(DataSet, RadarAxes);
            newGate.InputGate = InputGate;
            VisibleGates.Add(newGate);
            Protocol.GateHistory.Add(newGate);
        }

        public void Visit(RadarRectangularGate gate)
        {
            var newGate = gate.CreateGateCopy(DataSet, RadarAxes);
            newGate.InputGate = InputGate;
            VisibleGates.Add(newGate);
            Protocol.GateHistory.Add(newGate);
        }
    }
}
