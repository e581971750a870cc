/*
 * Moves, inserts, appends or removes vertices of polygonal gates in a selection as one action. The
 * action keeps its parameters in a private visitor, ModifyVertexSettings, and Execute hands that
 * visitor to each selected gate, whose type picks the Visit overload that runs. Plain polygonal
 * gates get their coordinates converted from logical to world units through their first two axes,
 * while radar polygonal gates take them as given. Any other gate type makes the visitor throw
 * InvalidOperationException.
 */
using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyPolygonGateVertexAction : BaseAction, IPlotItemModificationAction
    {
        /// <summary>
        /// Holds every parameter of the edit and also performs it, so Execute needs nothing besides
        /// this object.
        /// </summary>
        private ModifyVertexSettings Settings;
        bool _StartsNewInteraction;

        //
        // Summary:
        //     Gets whether or not the gate should be defined bounding after this action has been applied.
        internal bool FinishedDefining
        {
            get { return this.Settings.FinishedDefining; }
            set { this.Settings.FinishedDefining = value; }
        }

        /// <summary>
        /// Index into the gate's point list that the edit targets; Coalesce also checks it so that
        /// only edits of the same vertex merge.
        /// </summary>
        internal int Vertex
        {
            get { return this.Settings.Vertex; }
        }

        public new GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
        }

        public bool StartsNewInteraction 
        { 
            get { return _StartsNewInteraction; } 
        }

        /// <summary>
        /// Forwards with TrackingPointOptions.None and no center, which takes the branch that only
        /// moves an existing vertex.
        /// </summary>
        public ModifyPolygonGateVertexAction(GateSelection selection, bool newInteraction, int vertexIndex, double? x, double? y)
            : this(selection, newInteraction, vertexIndex, x, y, TrackingPointOptions.None)
        {
        }

        public ModifyPolygonGateVertexAction(GateSelection selection, bool newInteraction, int vertexIndex, double? x, double? y, double? centerX, double? centerY)
            : this(selection, newInteraction, vertexIndex, x, y, TrackingPointOptions.None, centerX, centerY)
        {
        }

        public ModifyPolygonGateVertexAction(GateSelection selection, bool newInteraction, int vertexIndex, double? x, double? y, TrackingPointOptions trackingPoint, double? centerX, double? centerY)
            : base(selection)
        {
            _StartsNewInteraction = newInteraction;
            this.Settings = new ModifyVertexSettings(vertexIndex, x, y, trackingPoint, centerX, centerY);
        }

        public ModifyPolygonGateVertexAction(GateSelection selection, bool newInteraction, int vertexIndex, double? x, double? y, TrackingPointOptions trackingPoint)
            : base(selection)
        {
            _StartsNewInteraction = newInteraction;
            // No center is given, so the gate keeps its center.
            this.Settings = new ModifyVertexSettings(vertexIndex, x, y, trackingPoint, null, null);
        }
        public override string Description
        {
            get
            {
                // First throws if the selection holds no gate names, and only the first name
                // appears even when several gates are selected.
                return string.Format(CultureInfo.CurrentCulture, Resources.Sheet_Action_ModifyPolygonGateVertex, Selection.GateNames.First());
            }
        }

        protected override void Execute(IModel model)
        {
            foreach (Gate gate in Selection.GetGates(model))
                gate.Accept(this.Settings);
        }
        /// <summary>
        /// Returns true only for another vertex action that continues the interaction and targets
        /// the same gates and the same vertex index; coordinates and the tracking option are not
        /// compared.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            ModifyPolygonGateVertexAction modify = action as ModifyPolygonGateVertexAction;
            bool result = modify != null
                && modify.StartsNewInteraction == false
                && GateSelection.AreSameSelection(Selection, modify.Selection)
                && modify.Vertex == this.Vertex;
            return result;
        }

        [Serializable]
        private class ModifyVertexSettings : IGateVisitor
        {
            private TrackingPointOptions TrackingPointOperation;
            private double? X;
            private double? Y;
            private double? CenterX;
            private double? CenterY;

            public int Vertex { get; set; }

            public bool FinishedDefining
            {
                get;
                set;
            }

            public ModifyVertexSettings(int vertex, double? x, double? y, TrackingPointOptions op, double? centerX, double? centerY)
            {
                TrackingPointOperation = op;
                this.Vertex = vertex;
                this.X = x;
                this.Y = y;
                this.CenterX = centerX;
                this.CenterY = centerY;
            }

            public void Visit(PolygonalGate gate)
            {
                // IsDefining is cleared before the point change and whatever the tracking option
                // is.
                if (this.FinishedDefining == true)
                    gate.IsDefining = false;

                // Remove drops the last point, not the one at Vertex, and ignores X and Y.
                if (TrackingPointOperation == TrackingPointOptions.Remove)
                {
                    gate.Points.RemoveAt(gate.Points.Count - 1);
                }
                else if (TrackingPointOperation == TrackingPointOptions.Insert)
                {
                    // Insert needs both X and Y, because reading Value of an empty nullable throws
                    // InvalidOperationException; the new point goes at index Vertex and later
                    // points shift up.
                    GateAxis x = gate.Axes[0];
                    GateAxis y = gate.Axes[1];
                    gate.Points.Insert(this.Vertex, new PointM(x.LogicalToWorld(this.X.Value), y.LogicalToWorld(this.Y.Value)));
                }
                else
                {
                    GateAxis x = gate.Axes[0];
                    GateAxis y = gate.Axes[1];
                    // Moving (and Add) first rewrites the point at Vertex and keeps the stored
                    // world coordinate for any axis whose value is null; e.g. with X given and Y
                    // null, X is converted through axis 0 and the point's old Y stays.
                    PointM point = gate.Points[this.Vertex];
                    double valueX = (this.X.HasValue == true) ? x.LogicalToWorld(this.X.Value) : point.X;
                    double valueY = (this.Y.HasValue == true) ? y.LogicalToWorld(this.Y.Value) : point.Y;
                    gate.Points[this.Vertex] = new PointM(valueX, valueY);
                    // Add then appends a second copy of the moved point to the end of the list.
                    if (TrackingPointOperation == TrackingPointOptions.Add)
                    {
                        gate.Points.Add(new PointM(valueX, valueY));
                    }
                    // Records the axis scales that the stored world coordinates were computed for;
                    // only this branch does so, not Insert or Remove.
                    gate.XScaleShapeBasedOn = x.Scale;
                    gate.YScaleShapeBasedOn = y.Scale;
                }

                // The center changes only when both coordinates are given; a single one is
                // ignored.
                if (this.CenterX.HasValue && this.CenterY.HasValue)
                {
                    gate.CenterX = gate.Axes[0].LogicalToWorld(this.CenterX.Value);
                    gate.CenterY = gate.Axes[1].LogicalToWorld(this.CenterY.Value);
                }
            }

            /// <summary>
            /// Same steps as the polygonal overload, but coordinates and center are stored as
            /// given, with no axis conversion and no scale recorded.
            /// </summary>
            public void Visit(RadarPolygonalGate gate)
            {
                if (this.FinishedDefining == true)
                    gate.IsDefining = false;

                if (TrackingPointOperation == TrackingPointOptions.Remove)
                {
                    gate.Points.RemoveAt(gate.Points.Count - 1);
                }
                else if (TrackingPointOperation == TrackingPointOptions.Insert)
                {
                    gate.Points.Insert(this.Vertex, new PointM(this.X.Value, this.Y.Value));
                }
                else
                {
                    PointM point = gate.Points[this.Vertex];
                    double valueX = (this.X.HasValue == true) ? this.X.Value : point.X;
                    double valueY = (this.Y.HasValue == true) ? this.Y.Value : point.Y;
                    gate.Points[this.Vertex] = new PointM(valueX, valueY);
                    if (TrackingPointOperation == TrackingPointOptions.Add)
                    {
                        gate.Points.Add(new PointM(valueX, valueY));
                    }
                }

                if (this.CenterX.HasValue && this.CenterY.HasValue)
                {
                    gate.CenterX = this.CenterX.Value;
                    gate.CenterY = this.CenterY.Value;
                }
            }

            /// <summary>
            /// Every gate type other than the two polygonal ones throws, and gates visited earlier
            /// in Execute have already been changed by then.
            /// </summary>
            public void Visit(BooleanGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(EllipticalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(LinearGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarEllipticalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarRectangularGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RectangularGate gate)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
