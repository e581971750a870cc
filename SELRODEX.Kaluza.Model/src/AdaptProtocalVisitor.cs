/*
 * Rewrites gate geometry from logical to world coordinates by visiting each gate and constraint
 * type. Single gates convert their own logical fields through their axes' LogicalToWorld and
 * replace their Points list. Gates bound to a hinged or quadrant constraint are left to the
 * constraint visit instead. Each quadrant constraint is turned into a new staggered constraint
 * added to the gate's protocol, and the pair is kept in DcStaggered for the caller. Boolean and
 * radar gates are left as they are, and several constraint types throw NotSupportedException,
 * which stops the traversal.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
  public class AdaptProtocalVisitor : IGateVisitor, IGateConstraintVisitor
  {
    /// <summary>
    /// Maps each visited quadrant constraint to the staggered constraint created for it.
    /// Dictionary.Add throws if the same quadrant constraint is visited twice through one visitor
    /// instance.
    /// </summary>
    public Dictionary<QuadrantGateConstraint, StaggeredGateConstraint> DcStaggered = new Dictionary<QuadrantGateConstraint, StaggeredGateConstraint>();

    public void Visit(BooleanGate gate)
    {
    }

    public void Visit(EllipticalGate gate)
    {
      GateAxis xAxis = gate.Axes[ChannelAxis.X_AXIS]; // X-value
      GateAxis yAxis = gate.Axes[ChannelAxis.Y_AXIS]; // Y-value
      // The ellipse is reduced to a single world-space point built from its X and Y values; any
      // earlier points are discarded.
      double x = xAxis.LogicalToWorld(gate.X);
      double y = yAxis.LogicalToWorld(gate.Y);

      gate.Points.Clear();
      gate.Points.Add(new PointM(x, y));
    }

    public void Visit(LinearGate gate)
    {
      GateAxis axis = gate.Axes[0];   // X-axis only
      double x0 = axis.LogicalToWorld(gate.X0); // Lower X-value
      double x1 = axis.LogicalToWorld(gate.X1); // Upper X-value
      // Only the X ends pass through the axis conversion; Y is copied unchanged into both points.
      double y = gate.Y; // Y-value

      gate.Points.Clear();
      gate.Points.Add(new PointM(x0, y));
      gate.Points.Add(new PointM(x1, y));

      return;
    }

    public void Visit(PolygonalGate gate)
    {
      HingedGateConstraint constraint = gate.HingedGateConstraint;

      if (constraint == null)
      {
        // Gates with no hinged constraint convert each vertex on its own.
        gate.ShowVertices = true;

        GateAxis axisX = gate.Axes[ChannelAxis.X_AXIS];
        GateAxis axisY = gate.Axes[ChannelAxis.Y_AXIS];

        // Takes a snapshot before clearing, because the loop reads the logical points while Points
        // is refilled with world points.
        PointM[] points = gate.Points.ToArray();

        gate.Points.Clear();
        foreach (PointM logicalPoint in points)
        {
          double worldX = axisX.LogicalToWorld(logicalPoint.X);
          double worldY = axisY.LogicalToWorld(logicalPoint.Y);
          gate.Points.Add(new PointM(worldX, worldY));
        }

        return;
      }
      else
      {
        // A hinged constraint is shared by several polygonal gates, so only the visit through its
        // UpperLeft gate triggers the constraint update. Any other member gate is left unchanged
        // here.
        if (object.ReferenceEquals(gate, constraint.UpperLeft))
        {
          Visit(constraint);
          return;
        }
      }
    }

    public void Visit(RadarEllipticalGate gate)
    {
    }

    public void Visit(RadarPolygonalGate gate)
    {
    }

    public void Visit(RadarRectangularGate gate)
    {
    }

    public void Visit(RectangularGate gate)
    {
      QuadrantGateConstraint constraint = gate.QuadrantGateConstraint;

      // A gate that belongs to a quadrant constraint is skipped here;
      // Visit(QuadrantGateConstraint) handles that geometry.
      if (constraint == null)
      {
        GateAxis xAxis = gate.Axes[ChannelAxis.X_AXIS];
        GateAxis yAxis = gate.Axes[ChannelAxis.Y_AXIS];

        double x0 = xAxis.LogicalToWorld(gate.X0);
        double x1 = xAxis.LogicalToWorld(gate.X1);
        double y0 = yAxis.LogicalToWorld(gate.Y0);
        double y1 = yAxis.LogicalToWorld(gate.Y1);

        gate.Points.Clear();
        gate.Points.Add(new PointM(x0, y0));
        // Two opposite corners are stored: (X0, Y0) first, then (X1, Y1).
        gate.Points.Add(new PointM(x1, y1));

      }

    }

    /// <summary>
    /// Fills the constraint's world bounds from the LowerLeft gate's axes, then its intersection
    /// and centre points from fixed vertices of the UpperLeft and LowerRight gates. It reads
    /// UpperLeft.Points[0] and [2] and LowerRight.Points[0], [2] and [3], so LowerRight needs at
    /// least four points and UpperLeft at least three.
    /// </summary>
    public void Visit(HingedGateConstraint constraint)
    {
      GateAxis axisX = constraint.LowerLeft.Axes[ChannelAxis.X_AXIS];
      GateAxis axisY = constraint.LowerLeft.Axes[ChannelAxis.Y_AXIS];
      Measurement x = axisX.Measurement;
      Measurement y = axisY.Measurement;
      Scale scaleX = axisX.Scale;
      Scale scaleY = axisY.Scale;

      constraint.MinX = Measurement.AxisWorldMin(x, scaleX);
      constraint.MaxX = Measurement.AxisWorldMax(x, scaleX);
      constraint.MinY = Measurement.AxisWorldMin(y, scaleY);
      constraint.MaxY = Measurement.AxisWorldMax(y, scaleY);
      constraint.LeftIntersection = Measurement.LogicalToWorld(x, scaleX, y, scaleY, constraint.UpperLeft.Points[0]);
      constraint.RightIntersection = Measurement.LogicalToWorld(x, scaleX, y, scaleY, constraint.LowerRight.Points[2]);
      constraint.LowerIntersection = Measurement.LogicalToWorld(x, scaleX, y, scaleY, constraint.LowerRight.Points[0]);
      constraint.UpperIntersection = Measurement.LogicalToWorld(x, scaleX, y, scaleY, constraint.UpperLeft.Points[2]);
      constraint.Center = Measurement.LogicalToWorld(x, scaleX, y, scaleY, constraint.LowerRight.Points[3]);
    }


    /// <summary>
    /// Legacy.
    /// </summary>
    /// <param name="constraint"></param>
    public void Visit(LinkedGateConstraint constraint)
    {
      throw new NotSupportedException();
    }

    public void Visit(QuadrantGateConstraint constraint)
    {
      RectangularGate upperLeftGate = constraint.UpperLeft;

      GateAxis axisX = upperLeftGate.Axes[ChannelAxis.X_AXIS];
      GateAxis axisY = upperLeftGate.Axes[ChannelAxis.Y_AXIS];

      // The shared crossing point is taken from the upper-left rectangle's right edge (X1) and
      // bottom edge (Y0). The axis Minimum and Maximum are used as read, without conversion.
      double intersectionX = axisX.LogicalToWorld(upperLeftGate.X1);
      double intersectionY = axisY.LogicalToWorld(upperLeftGate.Y0);
      double minX = axisX.Minimum;
      double maxX = axisX.Maximum;
      double minY = axisY.Minimum;
      double maxY = axisY.Maximum;

      // The new staggered constraint is added to the gate's protocol with the upper-left gate's
      // data set reference.
      StaggeredGateConstraint result = upperLeftGate.Protocol.GateConstraints.AddOriginalStaggeredGateConstraint(
        upperLeftGate.DataSetRef, intersectionX, intersectionY, minX, maxX, minY, maxY);

      DcStaggered.Add(constraint, result);
    }

    public void Visit(StaggeredGateConstraint constraint)
    {
      throw new NotSupportedException();
    }

    public void Visit(VerticalGateConstraint constraint)
    {
      throw new NotSupportedException();
    }

    public void Visit(LinkMultiQuadrantGatesConstraint constraint)
    {
      throw new NotSupportedException();
    }

    public void Visit(LinkVerticalAndStaggeredGatesConstraint constraint)
    {
      throw new NotSupportedException();
    }
  }
}
