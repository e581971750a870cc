namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common.Actions;
    using SELRODEX.Kaluza.UI.Properties;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// A graph-axis aware action for moving one or more sheet gates around on a plot.
    /// </summary>
    [Serializable]
    public class MoveGateAction : BaseAction, IGateVisitor
    {
        /// <summary>
        /// Cache the description so that changes to the selection wouldn't be reflected in the item that is saved in the history.
        /// </summary>
        private string _Description;

        /// <summary>
        /// The amount in graph units by which a gate should move in x.
        /// </summary>
        private double OffsetX;

        /// <summary>
        /// The amount in graph units by which a gate should move in y.
        /// </summary>
        private double OffsetY;

        /// <summary>
        /// If true, the action does not coalesce with following actions.
        /// If false, all following actions are aggregated into one action.
        /// </summary>
        private bool StartsNewInteraction;

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public GateSelection GateSelection
        {
            get
            {
                return Selection as GateSelection;
            }
        }

        /// <summary>
        /// Gets the annotations moved by this action.
        /// </summary>
        public AnnotationSelection AnnotationSelection
        {
            get
            {
                return Selection as AnnotationSelection;
            }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public OverlayMarkerSelection MarkerSelection
        {
            get
            {
                return Selection as OverlayMarkerSelection;
            }
        }

        /// <summary>
        /// Gets the lines moved by this action.
        /// </summary>
        public LineItemSelection LineSelection
        {
            get
            {
                return Selection as LineItemSelection;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveGateAction"/> class.
        /// </summary>
        /// <param name="selection">The selection of gates to move.</param>
        /// <param name="newInteraction">if set to <c>true</c>, the action does not coalesce with following actions.</param>
        /// <param name="offset">The change to apply.</param>
        public MoveGateAction(ISelection selection, bool newInteraction, Vector offset)
            : this(selection, newInteraction, offset.X, offset.Y)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveGateAction" /> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="newInteraction">if set to <c>true</c>, the action does not coalesce with following actions.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="selection" /> is is null.</exception>
        public MoveGateAction(ISelection selection, bool newInteraction, double x, double y)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }
            this.OffsetX = x;
            this.OffsetY = y;
            this.StartsNewInteraction = newInteraction;

            // Only the first matching selection type sets the description and returns, so a
            // selection is treated as exactly one kind of plot element in this order: gates,
            // annotations, markers, lines.
            GateSelection gates = selection as GateSelection;
            if (gates != null)
            {
                if (this.GateSelection.GateNames.Count > 1)
                {
                    _Description = Resources.Sheet_Action_MoveGate_Plural;
                }
                else
                {
                    // A single-gate description names the gate, taking the first of GateNames,
                    // which the Count check above guarantees holds exactly one entry.
                    _Description = string.Format(CultureInfo.CurrentCulture, Resources.Sheet_Action_MoveGate_Singular, this.GateSelection.GateNames.First());

                }

                return;
            }

            AnnotationSelection annotations = selection as AnnotationSelection;
            if (annotations != null)
            {
                if (annotations.Count > 1)
                {
                    _Description = Resources.Sheet_Action_ModifyAnnotation_Plural;
                }
                else
                {
                    _Description = Resources.Sheet_Action_ModifyAnnotation_Singular;
                }

                return;
            }

            OverlayMarkerSelection markers = selection as OverlayMarkerSelection;
            if (markers != null)
            {
                if (markers.Count > 1)
                {
                    _Description = Resources.Sheet_Action_ModifyMarker_Plural;
                }
                else
                {
                    // A single marker reuses the singular move-gate text, filled with the marker's
                    // FirstName.
                    _Description = string.Format(CultureInfo.CurrentCulture, Resources.Sheet_Action_MoveGate_Singular, markers.FirstName);
                }

                return;
            }

            LineItemSelection lines = selection as LineItemSelection;
            if (lines != null)
            {
                if (lines.Count > 1)
                {
                    _Description = Resources.Sheet_Action_ModifyLine_Plural;
                }
                else
                {
                    _Description = Resources.Sheet_Action_ModifyLine_Singular;
                }

                return;
            }

            // Any other selection type is rejected at construction, so Execute never meets an
            // unknown selection.
            throw new NotSupportedException("Selection does not represent a supported plot element.");
        }

        /// <summary>
        /// Gets a description of the edit that can be displayed in a user interface.
        /// </summary>
        /// <value>A description of the edit that can be displayed in a user interface.</value>
        public override string Description
        {
            get { return _Description; }
        }

        /// <summary>
        /// Update the description to reflect the types of lines that were moved.
        /// </summary>
        /// <param name="lineTypes">The combined line types of the moved lines.</param>
        private void UpdateDescriptionByTypes(int lineTypes)
        {
            // lineTypes is the bitwise OR of every moved line's type, so it equals a single flag
            // only when all lines share that type; any mix falls through to the generic shapes
            // text.
            if (lineTypes == (int)LineItemType.LineItem)
            {
                _Description = Properties.Resources.Sheet_Action_MoveLine_Description;
                return;
            }

            if (lineTypes == (int)LineItemType.ArrowItem)
            {
                _Description = Properties.Resources.Sheet_Action_MoveArrow_Description;
                return;
            }

            if (lineTypes == (int)LineItemType.RectangleItem)
            {
                _Description = Properties.Resources.Sheet_Action_MoveRectangle_Description;
                return;
            }
            _Description = Properties.Resources.Sheet_Action_MoveShapes_Description;
        }

        /// <summary>
        /// Perform the action.
        /// </summary>
        /// <param name="model">The model on which to operate.</param>
        protected override void Execute(IModel model)
        {
            // The four blocks are independent checks, but the constructor accepts exactly one
            // selection kind, so only one block runs.
            if (this.GateSelection != null)
            {
                // Each gate dispatches back to the matching Visit overload below, which applies
                // the offset in that gate's own coordinate space.
                foreach (Gate gate in this.GateSelection.GetGates(model))
                {
                    gate.Accept(this);
                }
            }
            if (this.AnnotationSelection != null)
            {
                foreach (Annotation annotation in this.AnnotationSelection.GetAnnotations(model))
                {
                    // Annotations, markers and lines are shifted directly by the offset with no
                    // axis conversion.
                    annotation.X0 += OffsetX;
                    annotation.X1 += OffsetX;
                    annotation.Y0 += OffsetY;
                    annotation.Y1 += OffsetY;
                }
            }
            if (this.MarkerSelection != null)
            {
                foreach (OverlayMarker parentGate in this.MarkerSelection.GetMarkers(model))
                {
                    parentGate.X0 += OffsetX;
                    parentGate.X1 += OffsetX;
                    parentGate.Y += OffsetY;
                }
            }

            if (this.LineSelection != null)
            {
                // The description is recomputed on every execution, from the lines actually found
                // in the model.
                int lineTypes = 0;
                foreach (LineItem line in this.LineSelection.GetLines(model))
                {
                    line.X0 += OffsetX;
                    line.X1 += OffsetX;
                    line.Y0 += OffsetY;
                    line.Y1 += OffsetY;
                    lineTypes |= (int)line.LineType;
                }

                UpdateDescriptionByTypes(lineTypes);
            }
        }

        /// <summary>
        /// Determines whether this instance is able to coalesce with the specified action that occurred after it began.
        /// </summary>
        /// <param name="action">The action that may occur after this instance.</param>
        /// <returns><c>true</c> if this instance is able to coalesce with the specified action that occurred after it began; otherwise, <c>false</c>.</returns>
        public override bool Coalesce(IAction action)
        {
            MoveGateAction move = action as MoveGateAction;
            // Drags on the same selection merge into one undo step until an action marked as
            // starting a new interaction arrives.
            return (move != null) && this.Selection.IsSameSelection(move.Selection) && !move.StartsNewInteraction;
        }

        /// <summary>
        /// Moves the boolean gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        /// <exception cref="System.InvalidOperationException">Boolean gates cannot be moved by dragging them.</exception>
        public void Visit(BooleanGate gate)
        {
            // Boolean gates have no geometry of their own, so moving one is refused, and this
            // aborts the whole Execute.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Moves the elliptical gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        public void Visit(EllipticalGate gate)
        {
            GateAxis xAxis = gate.Axes[0];
            GateAxis yAxis = gate.Axes[1];
            // The offset is in logical (axis) units, so each coordinate goes world to logical,
            // gets shifted, then goes back to world; on a nonlinear axis this keeps the on-screen
            // shape rigid while world values change by different amounts.
            gate.X = xAxis.LogicalToWorld(xAxis.WorldToLogical(gate.X) + OffsetX);
            gate.Y = yAxis.LogicalToWorld(yAxis.WorldToLogical(gate.Y) + OffsetY);
            // Records the axis scales the shape was last expressed in, alongside the new
            // coordinates.
            gate.XScaleShapeBasedOn = xAxis.Scale;
            gate.YScaleShapeBasedOn = yAxis.Scale;
        }

        /// <summary>
        /// Moves the linear gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        public void Visit(LinearGate gate)
        {
            GateAxis xAxis = gate.Axes[0];
            gate.X0 = xAxis.LogicalToWorld(xAxis.WorldToLogical(gate.X0) + OffsetX);
            gate.X1 = xAxis.LogicalToWorld(xAxis.WorldToLogical(gate.X1) + OffsetX);
            // Y is shifted directly with no axis conversion, unlike X.
            gate.Y += OffsetY;
        }

        /// <summary>
        /// Moves the polygonal gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        public void Visit(PolygonalGate gate)
        {
            // Constrained quadrant gates are pinned to the plot corners; throwing here stops the
            // move instead of leaving a partial edit.
            if (gate.HingedGateConstraint != null)
            {
                throw new InvalidOperationException("Hinged quads should not be moved, they must remain in the corners of the plots.");
            }
            if (gate.StaggeredGateConstraint != null)
            {
                throw new InvalidOperationException("Staggered quads should not be moved, they must remain in the corners of the plots.");
            }

            GateAxis xAxis = gate.Axes[0];
            GateAxis yAxis = gate.Axes[1];
            for (int i = 0; i < gate.Points.Count; i++)
            {
                PointM p = gate.Points[i];
                gate.Points[i] = new PointM(xAxis.LogicalToWorld(xAxis.WorldToLogical(p.X) + OffsetX), yAxis.LogicalToWorld(yAxis.WorldToLogical(p.Y) + OffsetY));
            }
            gate.XScaleShapeBasedOn = xAxis.Scale;
            gate.YScaleShapeBasedOn = yAxis.Scale;
            // The center is moved only when both coordinates are present; a half-set center stays
            // untouched.
            if (gate.CenterX != null && gate.CenterY != null)
            {
                gate.CenterX = xAxis.LogicalToWorld(xAxis.WorldToLogical((double)gate.CenterX)+OffsetX);
                gate.CenterY = yAxis.LogicalToWorld(yAxis.WorldToLogical((double)gate.CenterY)+OffsetY);
            }
        }

        /// <summary>
        /// Moves the radar elliptical gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        public void Visit(RadarEllipticalGate gate)
        {
            // Radar gates are shifted in raw units with no axis conversion.
            gate.X += OffsetX;
            gate.Y += OffsetY;
        }

        /// <summary>
        /// Moves the radar polygonal gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        public void Visit(RadarPolygonalGate gate)
        {
            for (int i = 0; i < gate.Points.Count; i++)
            {
                PointM p = gate.Points[i];
                gate.Points[i] = new PointM(p.X + OffsetX, p.Y + OffsetY);
            }
            if (gate.CenterX != null && gate.CenterY != null)
            {
                gate.CenterX = gate.CenterX + OffsetX;
                gate.CenterY = gate.CenterY + OffsetY;
            }
        }

        /// <summary>
        /// Moves the radar rectangular gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        public void Visit(RadarRectangularGate gate)
        {
            gate.X0 += OffsetX;
            gate.X1 += OffsetX;
            gate.Y0 += OffsetY;
            gate.Y1 += OffsetY;
        }

        /// <summary>
        /// Moves the rectangular gate.
        /// </summary>
        /// <param name="gate">The gate to move.</param>
        /// <exception cref="System.InvalidOperationException">Quads cannot be moved by dragging them.</exception>
        public void Visit(RectangularGate gate)
        {
            // Quadrant-constrained rectangles are pinned to the plot corners, so dragging one is
            // refused.
            if (gate.QuadrantGateConstraint != null)
            {
                throw new InvalidOperationException("Quads should not be moved, they must remain in the corners of the plots.");
            }

            GateAxis xAxis = gate.Axes[0];
            gate.X0 = xAxis.LogicalToWorld(xAxis.WorldToLogical(gate.X0) + OffsetX);
            gate.X1 = xAxis.LogicalToWorld(xAxis.WorldToLogical(gate.X1) + OffsetX);

            GateAxis yAxis = gate.Axes[1];
            gate.Y0 = yAxis.LogicalToWorld(yAxis.WorldToLogical(gate.Y0) + OffsetY);
            gate.Y1 = yAxis.LogicalToWorld(yAxis.WorldToLogical(gate.Y1) + OffsetY);
        }
    }
}
