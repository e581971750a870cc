/*
 * Represents one grab point on a polygon gate and decides, for each handle type and quadrant,
 * whether the handle is legal, which cursor and tooltip it shows, how far it may be dragged and
 * how a drag edits the gate's point list. The constructors check the handle type against whether
 * the gate is a free polygon (Quadrant.None) or a hinged quadrant gate, and scale handles take a
 * copy of the points. An edge handle on a free polygon starts unspecified, with an unbounded
 * handle rectangle, until SpecifyHandleAt inserts a point. Move limits come from the gate's
 * interaction strategy where one applies, and otherwise from the base class.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

#endregion
#pragma warning disable 1591
namespace SELRODEX.Kaluza.Plot
{
    public class PolygonPlotGateHandle : PlotGateHandle
    {
        #region Object Creation and Destruction

        /// <summary>
        /// Set to false by the constructors only for an edge handle on a free polygon;
        /// SpecifyHandleAt sets it back to true. HandleRectangle and SpecifyHandleAt both branch on
        /// it.
        /// </summary>
        public bool SpecificHandleIsSpecified { get; set; }

        /// <summary>
        /// Center handles are rejected on hinged gates, meaning any Quadrant other than None. An
        /// edge handle on a free gate starts unspecified. The base constructor runs before these
        /// checks.
        /// </summary>
        public PolygonPlotGateHandle(QuadrantGate gate, PlotElementHandleType handleType)
            : base(gate, handleType)
        {
            SpecificHandleIsSpecified = true;
            if (handleType == PlotElementHandleType.Center && gate.Quadrant != Quadrant.None)
            {
                throw new ArgumentException("PolygonPlotGateHandle doesn't support the Center handle type for hinged quadrant gates.", "handleType");
            }
            if ((handleType == PlotElementHandleType.Edge) && (gate.Quadrant == Quadrant.None))
            {
                SpecificHandleIsSpecified = false;
            }
        }

        public override string ToolTipContent
        {
            get
            {
                // Only edge handles whose staggered constraint allows a move to the opposite side
                // get the dedicated tooltip. CanOpposite also returns false when the gate's Tag
                // carries no constraint.
                if (CanOpposite() && HandleType == PlotElementHandleType.Edge)
                {
                    return Properties.Resources.ToolTipStaggeredGateCanStaggered;
                }
                else
                {
                    return base.ToolTipContent;
                }
            }
        }

        /// <summary>
        /// Validates the index for each handle type. Edge handles on quadrant gates must sit on a
        /// quadrant edge, and scale handles are allowed only on free polygons. Intersection is
        /// allowed only at QuadrantHandleIndex of a hinged gate, and every other type, Intersection
        /// included, must also pass IsSelectionHandle. Example: a hinged gate with
        /// QuadrantHandleIndex 2 accepts an Intersection handle for index 2 only.
        /// </summary>
        public PolygonPlotGateHandle(PolygonPlotGate gate, PlotElementHandleType handleType, int index)
            : base(gate, handleType, index)
        {

            SpecificHandleIsSpecified = true;
            if (handleType == PlotElementHandleType.Edge)
            {
                //check if the polygon gate is a quadrant gate
                if (gate.Quadrant == Quadrant.None)
                {
                    SpecificHandleIsSpecified = false;
                }
                //polygon is an open quadrant gate
                if (gate.Quadrant != Quadrant.None && !gate.IsQuadrantEdge(index))
                {
                    throw new ArgumentOutOfRangeException("index");
                }
            }
            else if (handleType == PlotElementHandleType.ScaleVertex || handleType == PlotElementHandleType.ScaleEdge)
            {
                if (gate.Quadrant != Quadrant.None)
                {
                    throw new ArgumentException("PolygonPlotGateHandle doesn't support the ScaleEdge or ScaleVertex handle type for hinged quadrant polygon gates!", "handleType");
                }
            }
            else
            {
                if (handleType == PlotElementHandleType.Intersection)
                {
                    //check if the gate is a hinged polygon gate
                    if (gate.Quadrant == Quadrant.None || gate.QuadrantHandleIndex != index)
                    {
                        throw new ArgumentException("The Intersection handle type is only valid for the intersection point of a hinged quadrant polygon gate.", "handleType");
                    }
                }
                if (!gate.IsSelectionHandle(index))
                {
                    throw new ArgumentOutOfRangeException("index");
                }
            }
            // The copy is separate from gate.Points, so later edits to the gate leave
            // OriginalPoints and OriginalBounds at the shape as it was when this handle was
            // created. Other handle types leave OriginalPoints null.
            if (handleType == PlotElementHandleType.ScaleVertex || handleType == PlotElementHandleType.ScaleEdge)
            {
                List<Point> list = new List<Point>(gate.Points.Count);
                list.AddRange(gate.Points);
                OriginalPoints = list.AsReadOnly();
                CumulativeAmount = new Vector();
            }
        }

        #endregion

        #region Public Properties (read-only)

        public new PolygonPlotGate Element
        {
            get
            {
                return (PolygonPlotGate)base.Element;
            }
        }

        public IList<Point> OriginalPoints { get; private set; }

        /// <summary>
        /// Recomputed from the copied points on every read, so it changes only if OriginalPoints is
        /// replaced; only scale handles set that list.
        /// </summary>
        public Rect OriginalBounds
        {
            get
            {
                return Element.GetBoudingRectWithoutRotated(OriginalPoints);
            }
        }

        public Vector CumulativeAmount
        {
            get;
            set;
        }

        /// <summary>
        /// On a hinged gate, the vertices at Index 0 and 2 get one-axis resize cursors, and the
        /// axis swaps with the quadrant. TopLeft and BottomRight use north-south for 0 and
        /// east-west for 2, and TopRight and BottomLeft the reverse. Other indexes fall back to the
        /// base cursor. A free polygon shows the cross cursor only while vertex handles are
        /// visible.
        /// </summary>
        private string VertexCursor
        {
            get
            {
                switch (Element.Quadrant)
                {
                    case Quadrant.None:
                        return Element.ShowVertexHandles ? PlotConstants.CrossCursor : base.Cursor;
                    case Quadrant.TopLeft:
                        // Top-left gate.
                        if (Index == 0)
                        {
                            return PlotConstants.SizeNsCursor;
                        }
                        if (Index == 2)
                        {
                            return PlotConstants.SizeEwCursor;
                        }

                        return base.Cursor;
                    case Quadrant.TopRight:
                        // Top-right gate.
                        if (Index == 2)
                        {
                            return PlotConstants.SizeNsCursor;
                        }
                        if (Index == 0)
                        {
                            return PlotConstants.SizeEwCursor;
                        }

                        return base.Cursor;
                    case Quadrant.BottomLeft:
                        //  Bottom-left gate.
                        if (Index == 2)
                        {
                            return PlotConstants.SizeNsCursor;
                        }
                        if (Index == 0)
                        {
                            return PlotConstants.SizeEwCursor;
                        }

                        return base.Cursor;
                    case Quadrant.BottomRight:
                        // Bottom-right gate.
                        if (Index == 0)
                        {
                            return PlotConstants.SizeNsCursor;
                        }
                        if (Index == 2)
                        {
                            return PlotConstants.SizeEwCursor;
                        }
                        return base.Cursor;
                }

                // Reached only for a Quadrant value outside the five cases handled above.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// On hinged gates every edge gets a one-axis resize cursor. North-south applies to Index 0
        /// on TopLeft and BottomRight and to Index 1 on TopRight and BottomLeft, and any other
        /// index gets east-west. Free polygon edges show the hand cursor.
        /// </summary>
        private string EdgeCursor
        {
            get
            {
                switch (Element.Quadrant)
                {
                    case Quadrant.None:
                        return PlotConstants.HandCursor;
                    case Quadrant.TopLeft:
                        // Top-left gate.
                        return (Index == 0) ? PlotConstants.SizeNsCursor : PlotConstants.SizeEwCursor;
                    case Quadrant.TopRight:
                        // Top-right gate.
                        return (Index == 1) ? PlotConstants.SizeNsCursor : PlotConstants.SizeEwCursor;
                    case Quadrant.BottomLeft:
                        // Bottom-left gate.
                        return (Index == 1) ? PlotConstants.SizeNsCursor : PlotConstants.SizeEwCursor;
                    case Quadrant.BottomRight:
                        // Bottom-right gate.
                        return (Index == 0) ? PlotConstants.SizeNsCursor : PlotConstants.SizeEwCursor;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Scale handle cursors come from the gate and pivot cursors from the gate visual. Vertex
        /// and edge cursors depend on the quadrant, and any other handle type uses the base cursor.
        /// </summary>
        public override string Cursor
        {
            get
            {
                switch (HandleType)
                {
                    case PlotElementHandleType.Vertex:
                        return VertexCursor;
                    case PlotElementHandleType.ScaleVertex:
                        return Element.GetScaleVertexCursor(this);
                    case PlotElementHandleType.Edge:
                        return EdgeCursor;
                    case PlotElementHandleType.ScaleEdge:
                        return Element.GetScaleEdgeCursor(this);
                    case PlotElementHandleType.Pivot:
                        return GateVisual.GetHandleCursor(this);
                }

                return base.Cursor;
            }
        }

        /// <summary>
        /// A vertex can be duplicated only on a free polygon with at least two points, and only
        /// when it lies at least the system drag distance from its predecessor in X or Y; the
        /// predecessor of index 0 wraps to the last point. Example: for points (0,0),(1,0),(10,0)
        /// at Index 0, the handle is compared with (10,0), a gap of 10 that passes whenever the
        /// minimum horizontal drag distance is at most 10.
        /// </summary>
        public override bool CanAppend
        {
            get
            {
                PolygonPlotGate gate = Element;
                if (HandleType != PlotElementHandleType.Vertex || gate.Quadrant != Quadrant.None || gate.Points.Count < 2)
                {
                    return false;
                }

                int index = Index;
                int previousIndex = (index == 0) ? gate.Points.Count - 1 : index - 1;
                Point indexPoint = gate.Points[index];

                return Math.Abs(indexPoint.X - gate.Points[previousIndex].X) >= SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(indexPoint.Y - gate.Points[previousIndex].Y) >= SystemParameters.MinimumVerticalDragDistance;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Label drags are bounded by the staggered strategy when it is active, which also receives
        /// the origin, position and previous rectangle; otherwise they use the gate's label bounds
        /// at the dragged offset. Edge drags on a hinged gate use the hinge vertex's limits only
        /// while that vertex still lies inside them, within 0.00001; otherwise the limits are
        /// unbounded. Vertex-like handles use per-index vertex limits, and a rotatable
        /// normal-strategy gate supplies limits for the remaining types.
        /// </summary>
        public Rect GetPolygonMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle, Rect previousRect)
        {
            switch (HandleType)
            {
                case PlotElementHandleType.Label:
                    {
                        var is1 = Element.InteractionStrategy as PolygonPlotGate.PolygonGateStrategyStaggered;
                        if (is1 != null)
                        {
                            return is1.GetLabelBounds(Rect.Offset(handleRectangle, trackingPosition - trackingOrigin), trackingOrigin, trackingPosition, previousRect);
                        }

                        return Element.GetLabelBounds(Rect.Offset(handleRectangle, trackingPosition - trackingOrigin));
                    }
                case PlotElementHandleType.Edge:
                    {
                        if (Element.InteractionStrategy is PolygonPlotGate.PolygonGateStrategyHinged is2)
                        {
                            var limit = Element.GetVertexMoveLimits(Element.QuadrantHandleIndex);
                            var vertexPt = PlotUtilities.ToPoint(is2.Shape[Element.QuadrantHandleIndex]);

                            if (Contains(limit, vertexPt))
                            {
                                return limit;
                            }
                            else
                            {
                                return new Rect(Double.NegativeInfinity, Double.NegativeInfinity, Double.PositiveInfinity, Double.PositiveInfinity);
                            }
                        }

                        break;
                    }
                case PlotElementHandleType.Vertex:
                case PlotElementHandleType.Intersection:
                case PlotElementHandleType.ScaleVertex:
                case PlotElementHandleType.ScaleEdge:
                    {
                        return Element.GetVertexMoveLimits(Index);
                    }
                default:
                    {
                        if (Element.InteractionStrategy is PolygonPlotGate.PolygonGateStrategyNormal is3 && is3.CanBeRotated())
                        {
                            return is3.GetMoveLimits();
                        }

                        break;
                    }
            }

            return base.GetMoveLimits(trackingOrigin, trackingPosition, handleRectangle);
        }

        /// <summary>
        /// The base-class entry point has no previous rectangle, so label handles use the plain
        /// label bounds instead of the staggered strategy. Other types go through
        /// GetPolygonMoveLimits with Rect.Empty.
        /// </summary>
        protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
        {
            if (HandleType == PlotElementHandleType.Label)
            {
                return Element.GetLabelBounds(Rect.Offset(handleRectangle, trackingPosition - trackingOrigin));
            }

            return GetPolygonMoveLimits(trackingOrigin, trackingPosition, handleRectangle, Rect.Empty);
        }

        /// <summary>
        /// Inclusive containment test that also accepts coordinates within 0.00001 of an edge. A
        /// vertex that sits on a limit computed with rounding error therefore still counts as
        /// inside.
        /// </summary>
        private static bool Contains(Rect rect, Point pt)
        {
            double deltaX = 0.00001;
            if ((rect.Left <= pt.X || pt.X.AreClose(rect.Left, deltaX))
                && (rect.Right >= pt.X || pt.X.AreClose(rect.Right, deltaX))
                && (rect.Top <= pt.Y || pt.Y.AreClose(rect.Top, deltaX))
                && (rect.Bottom >= pt.Y || pt.Y.AreClose(rect.Bottom, deltaX)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Inserts a copy of the vertex right after it and moves this handle onto the copy, so a
        /// further drag pulls the copy away from the original. Example: points A,B,C at Index 1
        /// become A,B,B,C, and Index becomes 2.
        /// </summary>
        public override void Append()
        {
            if (HandleType != PlotElementHandleType.Vertex) throw new InvalidOperationException();

            PolygonPlotGate gate = Element;
            gate.Points.Insert(Index + 1, gate.Points[Index]);
            Index += 1;
        }

        /// <summary>
        /// Valid only on an edge handle that is still unspecified. It inserts pt at the given
        /// position and marks the handle specified. If the gate already holds
        /// GatePointList.MaximumCount points, it throws and the handle stays unspecified.
        /// </summary>
        public void SpecifyHandleAt(int index, Point pt)
        {
            if (HandleType != PlotElementHandleType.Edge || SpecificHandleIsSpecified)
            {
                throw new InvalidOperationException();
            }

            if (Element.Points.Count < GatePointList.MaximumCount)
            {
                SpecificHandleIsSpecified = true;
                PolygonPlotGate gate = Element;
                gate.Points.Insert(index, pt);
            }
            else
            {
                throw new InvalidOperationException("The point count of current gate already equal to the limit.");
            }
        }

        /// <summary>
        /// An edge handle on a free polygon moves only the vertex at Index, through a new vertex
        /// handle. Edges of hinged gates and all other handle types use the base move.
        /// </summary>
        public override void Move(Vector moveAmount)
        {
            if (HandleType == PlotElementHandleType.Edge && Element.Quadrant == Quadrant.None)
            {
                Element.CreateHandle(PlotElementHandleType.Vertex, Index).Move(moveAmount);
            }
            else
            {
                base.Move(moveAmount);
            }
        }

        /// <summary>
        /// A specified edge handle on a free polygon reports a zero-size rectangle at its vertex.
        /// While it is unspecified, it reports a rectangle that starts at int.MinValue with
        /// int.MaxValue width and height, so it sets no practical bound.
        /// </summary>
        public override Rect HandleRectangle
        {
            get
            {
                if (HandleType == PlotElementHandleType.Edge && Element.Quadrant == Quadrant.None)
                {
                    if (SpecificHandleIsSpecified)
                    {
                        return new Rect(Element.Points[Index], Element.Points[Index]);
                    }
                    return new Rect(-2147483648D, -2147483648D, 2147483647D, 2147483647D);
                }
                return base.HandleRectangle;
            }
        }
        /// <summary>
        /// Reads the staggered constraint from the gate's PolygonalGate tag. TopLeft and
        /// BottomRight check the left/right relation on the Y axis, and TopRight and BottomLeft
        /// check the lower/upper relation on the X axis. A relation of None returns false. Equal
        /// returns false unless the two flex positions, converted to logical units, lie closer than
        /// one handle plus one pixel, scaled by the layer. Quadrant.None throws once a constraint
        /// exists.
        /// </summary>
        public bool CanOpposite()
        {
            StaggeredGateConstraint constraint = null;
            var my = Element;
            if (my != null)
            {
                if (my.Tag is PolygonalGate current)
                {
                    constraint = current.StaggeredGateConstraint;
                }
            }
            if (constraint == null)
            {
                return false;
            }
            var handleSize = new Size((my.Layer.HandleWidth + 1) * my.Layer.Scale, (my.Layer.HandleHeight + 1) * my.Layer.Scale);
            var handleLogicalSize = my.Layer.DisplayToLogical(handleSize);
            var xAxis = constraint.UpperLeft.Axes[0];
            var yAxis = constraint.UpperLeft.Axes[1];
            switch (my.Quadrant)
            {
                case Quadrant.TopLeft:
                case Quadrant.BottomRight:

                    var leftRightRelation = constraint.LeftRightRelation;
                    if (leftRightRelation == FlexRelation.None)
                    {
                        return false;
                    }
                    else if (leftRightRelation == FlexRelation.Equal && !AreClose(yAxis.WorldToLogical(constraint.LeftFlexPosition), yAxis.WorldToLogical(constraint.RightFlexPosition), handleLogicalSize.Height))
                    {
                        return false;
                    }
                    break;
                case Quadrant.TopRight:
                case Quadrant.BottomLeft:

                    var lowerUpperRelation = constraint.LowerUpperRelation;
                    if (lowerUpperRelation == FlexRelation.None)
                    {
                        return false;
                    }
                    else if (lowerUpperRelation == FlexRelation.Equal && !AreClose(xAxis.WorldToLogical(constraint.LowerFlexPosition), xAxis.WorldToLogical(constraint.UpperFlexPosition), handleLogicalSize.Width))
                    {
                        return false;
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return true;

        }

        /// <summary>
        /// The comparison is strict, so a difference exactly equal to e is not close. Example: 3
        /// and 5 with e = 2 give false.
        /// </summary>
        private static bool AreClose(double a, double b, double e)
        {
            var r = Math.Abs(a - b);
            return r < e;
        }
        #endregion

        #region CanDelete
        /// <summary>
        /// Only vertices of free polygons that are not radar polygons can be deleted, and only
        /// while more than three points remain. A deletion therefore never leaves fewer than three
        /// points.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                if (HandleType != PlotElementHandleType.Vertex || (Element.Quadrant != Quadrant.None) || (Element.Tag is RadarPolygonalGate))
                {
                    return false;
                }
                return Element.Points.Count > 3;
            }
        }
        #endregion

    }
}
#pragma warning restore 1591
