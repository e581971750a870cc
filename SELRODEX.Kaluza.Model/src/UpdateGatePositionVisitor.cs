/*
 * Rewrites the stored coordinates of gates and gate constraints so they keep their position when a
 * measurement's range differs between the gate's saved measurement and the one now in use. With
 * IsLoading true, each handler maps points through the measurement found by name in the gate's
 * Owner.Owner and through the gate's own axis, then sets IsPositionUpdated. With IsLoading false,
 * it maps them back through the original range and scale coefficients that CurrentProtocol
 * supplies, then clears the flag. That flag is the shared state that stops a gate from being
 * converted twice in the same direction, so a save pass has an effect only after a load pass.
 * Gates tied by a vertical, hinged or staggered constraint are moved only through their
 * constraint, and only when one designated member gate is visited.
 */
using System;
using System.Diagnostics;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// visit operator to update gate when measurement range changed.
    /// </summary>
    public class UpdateGatePositionVisitor : IGateVisitor, IGateConstraintVisitor
    {
        #region fields
        /// <summary>
        /// Supplies the original ranges and coefficients, and is read only in the saving direction.
        /// It is null after the default constructor, so a saving visit made before CurrentProtocol
        /// is set throws inside its try block and only produces a trace line.
        /// </summary>
        private Protocol _currentProtocol;
        #endregion fields

        #region properties
        // marker to differitiate that method is called when gate loading or saving. 
        // true for gate loading
        public bool IsLoading { get; set; }

        /// <summary>
        /// Plain pass-through to the backing field, so the protocol can be changed between passes
        /// without building a new visitor.
        /// </summary>
        public Protocol CurrentProtocol
        {
            get { return _currentProtocol; }
            set { _currentProtocol = value; }
        }

        #endregion properties

        #region constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public UpdateGatePositionVisitor()
        {
            // Defaults to the saving direction with no protocol, so a caller using this
            // constructor has to set CurrentProtocol before any saving visit can convert anything.
            IsLoading = false;
            _currentProtocol = null;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="isLoading">differitiate saving or loading</param>
        /// <param name="currentProtocol">current protocol</param>
        public UpdateGatePositionVisitor(bool isLoading, Protocol currentProtocol)
        {
            IsLoading = isLoading;
            _currentProtocol = currentProtocol;
        }
        #endregion constructor

        #region implement IGateVisitor
        /// <summary>
        /// nothing to do for boolean gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(BooleanGate gate)
        {
        }

        /// <summary>
        /// Update the elliptical gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(EllipticalGate gate)
        {
            // The whole conversion sits inside the try, so any exception from a measurement
            // lookup, a protocol call or a transform is only traced. Points is cleared before it
            // is refilled, so a failure part-way through leaves the list holding only the points
            // added so far.
            try
            {
                if (IsLoading)
                {
                    // The gate was already converted on load, and converting again would apply the
                    // range change a second time.
                    if (gate.IsPositionUpdated)
                    {
                        return;
                    }

                    // Skips when both axes agree within AreClose tolerance, for example 1024
                    // against 1024 on X and on Y. If either axis differs, both axes go through the
                    // mapping below, including the one whose range matched.
                    if (DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.XMeasurement.Name].Range, gate.XMeasurement.Range) &&
                        DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.YMeasurement.Name].Range, gate.YMeasurement.Range))
                    {
                        return;
                    }
                    // xm and ym are the measurements held by the gate's owner's owner. Their
                    // WorldToLogical, called with the gate axis scale, produces the logical value
                    // that the gate axis turns back into world units.
                    var xm = gate.Owner.Owner.Measurements[gate.XMeasurement.Name];
                    var ym = gate.Owner.Owner.Measurements[gate.YMeasurement.Name];

                    // The points are snapshotted before Clear so that the loop reads the old
                    // values while Points is rebuilt in the same order.
                    var orgPoints = new PointM[gate.Points.Count];
                    gate.Points.CopyTo(orgPoints, 0);
                    gate.Points.Clear();

                    foreach (var o in orgPoints)
                    {
                        // Each coordinate goes world to logical through the measurement, then
                        // logical to world through the gate axis. The value therefore keeps its
                        // logical position while its world value changes with the range.
                        var newX = gate.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Axes[0].Scale, o.X));
                        var newY = gate.Axes[1].LogicalToWorld(ym.WorldToLogical(gate.Axes[1].Scale, o.Y));
                        gate.Points.Add(new PointM(newX, newY));
                    }
                    // A repeat load visit now returns early, and a later save visit will convert
                    // the gate back.
                    gate.IsPositionUpdated = true;
                }
                else
                {
                    // Saving only undoes a conversion made on load, so a gate that was never
                    // converted keeps its points unchanged.
                    if (!gate.IsPositionUpdated)
                    {
                        return;
                    }
                    // The original ranges are looked up by measurement name. If both match the
                    // gate's measurement ranges, nothing was rescaled, and the method returns with
                    // IsPositionUpdated still true.
                    var xRange = _currentProtocol.GetOriginalRange(gate.XMeasurement.Name);
                    var yRange = _currentProtocol.GetOriginalRange(gate.YMeasurement.Name);
                    if (DoubleUtilities.AreClose(xRange, gate.XMeasurement.Range) && DoubleUtilities.AreClose(yRange, gate.YMeasurement.Range))
                    {
                        return;
                    }
                    // Coefficients are fetched for each axis's current scale, so ScaleTransfor2D
                    // can pick the matching linear, log or logicle transform. It also needs the
                    // matching coefficient subtype.
                    var xCoeff = _currentProtocol.FindOriginalCoefficients(gate.XMeasurement.Name, gate.Axes[0].Scale);
                    var yCoeff = _currentProtocol.FindOriginalCoefficients(gate.YMeasurement.Name, gate.Axes[1].Scale);
                    var orgPoints = new PointM[gate.Points.Count];
                    gate.Points.CopyTo(orgPoints, 0);
                    gate.Points.Clear();
                    // Each call appends one rebuilt point, so Points ends with the same count and
                    // order as the snapshot unless an exception stops the loop.
                    foreach (var p in orgPoints)
                    {
                        ScaleTransfor2D(gate, xRange, xCoeff, yRange, yCoeff, p);
                    }
                    // Clearing the flag lets the next load visit convert the gate again.
                    gate.IsPositionUpdated = false;
                }
            }
            catch (Exception ex)
            {
                // Only the message is traced. The exception does not reach the caller, and the
                // flag keeps whatever value it had before the failure.
                Trace.WriteLine(string.Format("Visit(EllipticalGate gate) function throw exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Update the linear gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(LinearGate gate)
        {
            try
            {
                if (IsLoading)
                {
                    if (gate.IsPositionUpdated)
                    {
                        return;
                    }

                    // Only the X axis is compared, because a linear gate's Y values pass through
                    // both directions untouched.
                    if (DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.XMeasurement.Name].Range, gate.XMeasurement.Range))
                    {
                        return;
                    }

                    // A linear gate with no vertical constraint is converted on its own. A gate
                    // inside a constraint is moved by the constraint instead, so both gates of the
                    // pair shift together.
                    if (gate.VerticalConstraint == null)
                    {
                        var xm = gate.Owner.Owner.Measurements[gate.XMeasurement.Name];
                        var orgPoints = new PointM[gate.Points.Count];
                        gate.Points.CopyTo(orgPoints, 0);
                        gate.Points.Clear();
                        foreach (var o in orgPoints)
                        {
                            var newX = gate.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Axes[0].Scale, o.X));
                            // Y is copied unchanged, since only the X position of a linear gate
                            // depends on the measurement range.
                            var newY = o.Y;
                            gate.Points.Add(new PointM(newX, newY));
                        }
                        gate.IsPositionUpdated = true;
                    }
                    else
                    {
                        // Only the constraint's Left gate triggers it, so the pair is converted
                        // once even though both gates get visited. Visiting the Right gate does
                        // nothing here.
                        if (ReferenceEquals(gate.VerticalConstraint.Left, gate))
                        {
                            Visit(gate.VerticalConstraint);
                        }
                    }
                }
                else
                {
                    if (!gate.IsPositionUpdated)
                    {
                        return;
                    }
                    // This repeats the split used on load. The original-range check is made only
                    // for a standalone gate, while the constraint makes its own check.
                    if (gate.VerticalConstraint == null)
                    {
                        var xRange = _currentProtocol.GetOriginalRange(gate.XMeasurement.Name);
                        if (DoubleUtilities.AreClose(xRange, gate.XMeasurement.Range))
                        {
                            return;
                        }
                        // Only X coefficients are needed because ScaleTransfor leaves Y as it is.
                        var xCoeff = _currentProtocol.FindOriginalCoefficients(gate.XMeasurement.Name, gate.Axes[0].Scale);
                        var orgPoints = new PointM[gate.Points.Count];
                        gate.Points.CopyTo(orgPoints, 0);
                        gate.Points.Clear();
                        foreach (var p in orgPoints)
                        {
                            // ScaleTransfor appends the point only when the axis scale has a
                            // matching coefficient subtype. With an Unknown scale or a mismatched
                            // subtype the point is left out, and Points ends up shorter than the
                            // snapshot.
                            ScaleTransfor(gate, xRange, xCoeff, p);
                        }
                        gate.IsPositionUpdated = false;
                    }
                    else
                    {
                        // the vertical constraint will visit both linear gates.
                        if (ReferenceEquals(gate.VerticalConstraint.Left, gate))
                        {
                            Visit(gate.VerticalConstraint);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A NotImplementedException from an unlisted scale in ScaleTransfor also ends up
                // here.
                Trace.WriteLine(string.Format("Visit(LinearGate gate) function throw exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Update the polygonal gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(PolygonalGate gate)
        {
            try
            {
                if (IsLoading)
                {
                    if (gate.IsPositionUpdated)
                    {
                        return;
                    }
                    // The hinged check comes before the staggered one, so a polygon belonging to
                    // both is handled only as hinged. In either case the constraint acts only when
                    // this polygon is its UpperLeft.
                    if (gate.HingedGateConstraint != null)
                    {
                        if (ReferenceEquals(gate, gate.HingedGateConstraint.UpperLeft))
                        {
                            // The hinged handler checks the ranges and sets the flags of all four
                            // quadrant gates, so the three other quadrants find their flag set if
                            // they are visited later.
                            Visit(gate.HingedGateConstraint);
                        }
                    }
                    else if (gate.StaggeredGateConstraint != null)
                    {
                        if (ReferenceEquals(gate, gate.StaggeredGateConstraint.UpperLeft))
                        {
                            Visit(gate.StaggeredGateConstraint);
                        }
                    }
                    else
                    {
                        // This is the negated form of the elliptical check: conversion runs only
                        // when at least one axis range differs. Otherwise the method falls through
                        // and leaves IsPositionUpdated false.
                        if (!(DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.XMeasurement.Name].Range, gate.XMeasurement.Range) &&
                              DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.YMeasurement.Name].Range, gate.YMeasurement.Range)))
                        {
                            var xm = gate.Owner.Owner.Measurements[gate.XMeasurement.Name];
                            var ym = gate.Owner.Owner.Measurements[gate.YMeasurement.Name];

                            var orgPoints = new PointM[gate.Points.Count];
                            gate.Points.CopyTo(orgPoints, 0);
                            gate.Points.Clear();

                            foreach (var o in orgPoints)
                            {
                                var newX = gate.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Axes[0].Scale, o.X));
                                var newY = gate.Axes[1].LogicalToWorld(ym.WorldToLogical(gate.Axes[1].Scale, o.Y));
                                gate.Points.Add(new PointM(newX, newY));
                            }
                            gate.IsPositionUpdated = true;
                        }
                    }
                }
                else
                {
                    // If UpperLeft was converted through its constraint, the other quadrants also
                    // carry the flag. They pass this check and then reach the constraint branch,
                    // which ignores them.
                    if (!gate.IsPositionUpdated)
                    {
                        return;
                    }
                    if (gate.HingedGateConstraint != null)
                    {
                        if (ReferenceEquals(gate, gate.HingedGateConstraint.UpperLeft))
                        {
                            Visit(gate.HingedGateConstraint);
                        }
                    }
                    else if (gate.StaggeredGateConstraint != null)
                    {
                        if (ReferenceEquals(gate, gate.StaggeredGateConstraint.UpperLeft))
                        {
                            Visit(gate.StaggeredGateConstraint);
                        }
                    }
                    else
                    {
                        // A standalone polygon in the saving direction follows the same
                        // original-range check and two-axis transform as the elliptical and
                        // rectangular handlers.
                        var xRange = _currentProtocol.GetOriginalRange(gate.XMeasurement.Name);
                        var yRange = _currentProtocol.GetOriginalRange(gate.YMeasurement.Name);
                        if (DoubleUtilities.AreClose(xRange, gate.XMeasurement.Range) && DoubleUtilities.AreClose(yRange, gate.YMeasurement.Range))
                        {
                            return;
                        }
                        var xCoeff = _currentProtocol.FindOriginalCoefficients(gate.XMeasurement.Name, gate.Axes[0].Scale);
                        var yCoeff = _currentProtocol.FindOriginalCoefficients(gate.YMeasurement.Name, gate.Axes[1].Scale);

                        var orgPoints = new PointM[gate.Points.Count];
                        gate.Points.CopyTo(orgPoints, 0);
                        gate.Points.Clear();
                        foreach (var p in orgPoints)
                        {
                            ScaleTransfor2D(gate, xRange, xCoeff, yRange, yCoeff, p);
                        }
                        // The flag is cleared only after every point has been rebuilt, so an
                        // exception in the loop leaves it true.
                        gate.IsPositionUpdated = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Visit(PolygonalGate gate) function throw exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Update the radar elliptial gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RadarEllipticalGate gate)
        {
        }

        /// <summary>
        /// Update the radar polygonal gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RadarPolygonalGate gate)
        {
        }

        /// <summary>
        /// Update the radar rectangular gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RadarRectangularGate gate)
        {
        }

        /// <summary>
        /// Update the rectangular gate
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(RectangularGate gate)
        {
            try
            {
                if (IsLoading)
                {
                    if (gate.IsPositionUpdated)
                    {
                        return;
                    }

                    // Rectangular gates are handled exactly like elliptical ones: both ranges must
                    // be close to skip, and both axes are remapped otherwise.
                    if (DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.XMeasurement.Name].Range, gate.XMeasurement.Range) &&
                        DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.YMeasurement.Name].Range, gate.YMeasurement.Range))
                    {
                        return;
                    }
                    var xm = gate.Owner.Owner.Measurements[gate.XMeasurement.Name];
                    var ym = gate.Owner.Owner.Measurements[gate.YMeasurement.Name];

                    // Corner points are rebuilt in their original order, which keeps the list in
                    // the same sequence as before.
                    var orgPoints = new PointM[gate.Points.Count];
                    gate.Points.CopyTo(orgPoints, 0);
                    gate.Points.Clear();

                    foreach (var o in orgPoints)
                    {
                        var newX = gate.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Axes[0].Scale, o.X));
                        var newY = gate.Axes[1].LogicalToWorld(ym.WorldToLogical(gate.Axes[1].Scale, o.Y));
                        gate.Points.Add(new PointM(newX, newY));
                    }
                    gate.IsPositionUpdated = true;
                }
                else
                {
                    if (!gate.IsPositionUpdated)
                    {
                        return;
                    }

                    // In the saving direction, the protocol's original ranges decide whether there
                    // is anything to undo.
                    var xRange = _currentProtocol.GetOriginalRange(gate.XMeasurement.Name);
                    var yRange = _currentProtocol.GetOriginalRange(gate.YMeasurement.Name);
                    if (DoubleUtilities.AreClose(xRange, gate.XMeasurement.Range) && DoubleUtilities.AreClose(yRange, gate.YMeasurement.Range))
                    {
                        return;
                    }
                    var xCoeff = _currentProtocol.FindOriginalCoefficients(gate.XMeasurement.Name, gate.Axes[0].Scale);
                    var yCoeff = _currentProtocol.FindOriginalCoefficients(gate.YMeasurement.Name, gate.Axes[1].Scale);

                    var orgPoints = new PointM[gate.Points.Count];
                    gate.Points.CopyTo(orgPoints, 0);
                    gate.Points.Clear();
                    foreach (var p in orgPoints)
                    {
                        // An axis whose scale is Unknown or whose coefficient subtype does not
                        // match contributes 0 to the rebuilt corner.
                        ScaleTransfor2D(gate, xRange, xCoeff, yRange, yCoeff, p);
                    }
                    // Clearing the flag makes the gate eligible for conversion on the next load
                    // pass.
                    gate.IsPositionUpdated = false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Visit(RectangularGate gate) function throw exception : {0}", ex.Message));
            }
        }
        #endregion implement IGateVisitor

        #region implement IGateConstraintVisitor

        /// <summary>
        /// Update the hinged constraint
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(HingedGateConstraint constraint)
        {
            try
            {
                // Both ranges are declared here but assigned only in the saving branch.
                double xRange;
                double yRange;
                // gate is the constraint itself, not a member gate. Its Owner chain and its AxisX
                // and AxisY provide the measurements and scales.
                var gate = constraint;
                if (IsLoading)
                {
                    // UpperLeft's flag stands for all four member gates, because both directions
                    // set or clear the four flags together.
                    if (gate.UpperLeft.IsPositionUpdated)
                    {
                        return;
                    }

                    // Ranges are compared through the constraint's own axis measurements rather
                    // than through a member gate's.
                    if (DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.AxisX.Measurement.Name].Range, gate.AxisX.Measurement.Range) &&
                        DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.AxisY.Measurement.Name].Range, gate.AxisY.Measurement.Range))
                    {
                        return;
                    }
                    var xm = gate.Owner.Owner.Measurements[gate.AxisX.Measurement.Name];
                    var ym = gate.Owner.Owner.Measurements[gate.AxisY.Measurement.Name];

                    // convert center point
                    var xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Center.X));
                    // Each of the five defining points is converted with the same pair of
                    // measurement mappings and written back through its setter.
                    var yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Center.Y));
                    gate.SetCenterPoint(new PointM(xValue, yValue));

                    // convert left intersection
                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.LeftIntersection.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.LeftIntersection.Y));
                    gate.SetLeftIntersection(new PointM(xValue, yValue));

                    // convert right intersection
                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.RightIntersection.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.RightIntersection.Y));
                    gate.SetRightIntersection(new PointM(xValue, yValue));

                    // convert upper intersection
                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.UpperIntersection.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.UpperIntersection.Y));
                    gate.SetUpperIntersection(new PointM(xValue, yValue));

                    // convert lower intersection
                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.LowerIntersection.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.LowerIntersection.Y));
                    gate.SetLowerIntersection(new PointM(xValue, yValue));

                    // All four quadrant flags are set together, so a later visit to any of them
                    // returns early or is ignored as a non-UpperLeft member.
                    gate.UpperLeft.IsPositionUpdated = true;
                    gate.UpperRight.IsPositionUpdated = true;
                    gate.LowerLeft.IsPositionUpdated = true;
                    gate.LowerRight.IsPositionUpdated = true;
                }
                else
                {
                    if (!gate.UpperLeft.IsPositionUpdated)
                    {
                        return;
                    }
                    // Here the original ranges are looked up by UpperLeft's measurement names,
                    // while the coefficients use the constraint axes' scales.
                    xRange = _currentProtocol.GetOriginalRange(gate.UpperLeft.XMeasurement.Name);
                    yRange = _currentProtocol.GetOriginalRange(gate.UpperLeft.YMeasurement.Name);
                    if (DoubleUtilities.AreClose(xRange, gate.UpperLeft.XMeasurement.Range) && DoubleUtilities.AreClose(yRange, gate.UpperLeft.YMeasurement.Range))
                    {
                        return;
                    }
                    var xCoeff = _currentProtocol.FindOriginalCoefficients(gate.UpperLeft.XMeasurement.Name, gate.AxisX.Scale);
                    var yCoeff = _currentProtocol.FindOriginalCoefficients(gate.UpperLeft.YMeasurement.Name, gate.AxisY.Scale);

                    // All five points are read before any setter runs, so each conversion starts
                    // from the value present on entry.
                    var centerPoint = gate.Center;
                    var leftPoint = gate.LeftIntersection;
                    var rightPoint = gate.RightIntersection;
                    var upperPoint = gate.UpperIntersection;
                    var lowerPoint = gate.LowerIntersection;

                    // ScaleTransforForValue returns 0 for an Unknown scale or a wrong coefficient
                    // subtype, so a point on such an axis moves to 0 in that coordinate.
                    var newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, centerPoint.X);
                    var newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, centerPoint.Y);
                    gate.SetCenterPoint(new PointM(newX, newY));

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, leftPoint.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, leftPoint.Y);
                    gate.SetLeftIntersection(new PointM(newX, newY));

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, rightPoint.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, rightPoint.Y);
                    gate.SetRightIntersection(new PointM(newX, newY));

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, upperPoint.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, upperPoint.Y);
                    gate.SetUpperIntersection(new PointM(newX, newY));

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, lowerPoint.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, lowerPoint.Y);
                    gate.SetLowerIntersection(new PointM(newX, newY));

                    // The flags are cleared only after all five points are written, so an
                    // exception part-way through leaves all four flags set.
                    gate.UpperLeft.IsPositionUpdated = false;
                    gate.UpperRight.IsPositionUpdated = false;
                    gate.LowerLeft.IsPositionUpdated = false;
                    gate.LowerRight.IsPositionUpdated = false;
                }
            }
            catch (Exception ex)
            {
                // The constraint may be left with some points converted and others not, because
                // the setters have already run when an exception is caught.
                Trace.WriteLine(string.Format("Visit(HingedGateConstraint gate) function throw exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Update the link constraint. since no coordinate information available. ignore
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(LinkedGateConstraint constraint)
        {
        }

        /// <summary>
        /// Update the quadrant constraint. since no coordinate information available. ignore
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(QuadrantGateConstraint constraint)
        {
        }

        /// <summary>
        /// Update the staggered constraint
        /// </summary>
        /// <param name="gate"></param>
        public void Visit(StaggeredGateConstraint gate)
        {
            try
            {
                // These are assigned only in the saving branch, as in the hinged handler.
                double xRange;
                double yRange;
                if (IsLoading)
                {
                    // As with the hinged constraint, UpperLeft's flag is the guard for all four
                    // quadrant gates.
                    if (gate.UpperLeft.IsPositionUpdated)
                    {
                        return;
                    }

                    if (DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.AxisX.Measurement.Name].Range, gate.AxisX.Measurement.Range) &&
                        DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.AxisY.Measurement.Name].Range, gate.AxisY.Measurement.Range))
                    {
                        return;
                    }

                    // The four parts are collected first so that their lasso points can be
                    // replaced and then handed together to ConstructPart.
                    var left = gate.Left;
                    var right = gate.Right;
                    var upper = gate.Upper;
                    var lower = gate.Lower;

                    var xm = gate.Owner.Owner.Measurements[gate.AxisX.Measurement.Name];
                    var ym = gate.Owner.Owner.Measurements[gate.AxisY.Measurement.Name];

                    // Each part has a SpringLasso and a BorderLasso, both converted on both axes,
                    // which makes eight points per pass.
                    var xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Left.SpringLasso.X));
                    var yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Left.SpringLasso.Y));
                    left.SpringLasso = new PointM(xValue, yValue);

                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Left.BorderLasso.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Left.BorderLasso.Y));
                    left.BorderLasso = new PointM(xValue, yValue);

                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Right.SpringLasso.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Right.SpringLasso.Y));
                    right.SpringLasso = new PointM(xValue, yValue);

                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Right.BorderLasso.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Right.BorderLasso.Y));
                    right.BorderLasso = new PointM(xValue, yValue);

                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Upper.SpringLasso.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Upper.SpringLasso.Y));
                    upper.SpringLasso = new PointM(xValue, yValue);

                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Upper.BorderLasso.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Upper.BorderLasso.Y));
                    upper.BorderLasso = new PointM(xValue, yValue);

                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Lower.SpringLasso.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Lower.SpringLasso.Y));
                    lower.SpringLasso = new PointM(xValue, yValue);

                    xValue = gate.AxisX.LogicalToWorld(xm.WorldToLogical(gate.AxisX.Scale, gate.Lower.BorderLasso.X));
                    yValue = gate.AxisY.LogicalToWorld(ym.WorldToLogical(gate.AxisY.Scale, gate.Lower.BorderLasso.Y));
                    lower.BorderLasso = new PointM(xValue, yValue);

                    // The rebuild runs only after all eight lasso points are converted, so
                    // ConstructPart receives one consistent set.
                    gate.ConstructPart(left, right, lower, upper);

                    // All four quadrant flags are set together, matching the single UpperLeft
                    // guard above.
                    gate.UpperLeft.IsPositionUpdated = true;
                    gate.UpperRight.IsPositionUpdated = true;
                    gate.LowerLeft.IsPositionUpdated = true;
                    gate.LowerRight.IsPositionUpdated = true;
                }
                else
                {
                    if (!gate.UpperLeft.IsPositionUpdated)
                    {
                        return;
                    }
                    // The original ranges come from UpperLeft's measurement names, and the
                    // comparison is made against UpperLeft's current ranges.
                    xRange = _currentProtocol.GetOriginalRange(gate.UpperLeft.XMeasurement.Name);
                    yRange = _currentProtocol.GetOriginalRange(gate.UpperLeft.YMeasurement.Name);
                    if (DoubleUtilities.AreClose(xRange, gate.UpperLeft.XMeasurement.Range) && DoubleUtilities.AreClose(yRange, gate.UpperLeft.YMeasurement.Range))
                    {
                        return;
                    }

                    // Coefficients follow the constraint's axis scales, and the same X and Y
                    // coefficients are applied to every part.
                    var xCoeff = _currentProtocol.FindOriginalCoefficients(gate.UpperLeft.XMeasurement.Name, gate.AxisX.Scale);
                    var yCoeff = _currentProtocol.FindOriginalCoefficients(gate.UpperLeft.YMeasurement.Name, gate.AxisY.Scale);

                    var left = gate.Left;
                    var right = gate.Right;
                    var upper = gate.Upper;
                    var lower = gate.Lower;

                    // Unlike the loading branch, values are read through the local part variables,
                    // which the assignments have already updated for the previous lasso.
                    var newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, left.SpringLasso.X);
                    var newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, left.SpringLasso.Y);
                    left.SpringLasso = new PointM(newX, newY);

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, left.BorderLasso.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, left.BorderLasso.Y);
                    left.BorderLasso = new PointM(newX, newY);

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, right.SpringLasso.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, right.SpringLasso.Y);
                    right.SpringLasso = new PointM(newX, newY);

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, right.BorderLasso.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, right.BorderLasso.Y);
                    right.BorderLasso = new PointM(newX, newY);

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, upper.SpringLasso.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, upper.SpringLasso.Y);
                    upper.SpringLasso = new PointM(newX, newY);

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, upper.BorderLasso.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, upper.BorderLasso.Y);
                    upper.BorderLasso = new PointM(newX, newY);

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, lower.SpringLasso.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, lower.SpringLasso.Y);
                    lower.SpringLasso = new PointM(newX, newY);

                    newX = ScaleTransforForValue(gate.AxisX, xRange, xCoeff, lower.BorderLasso.X);
                    newY = ScaleTransforForValue(gate.AxisY, yRange, yCoeff, lower.BorderLasso.Y);
                    lower.BorderLasso = new PointM(newX, newY);

                    // This rebuilds the constraint from the four parts after all eight points have
                    // been mapped back.
                    gate.ConstructPart(left, right, lower, upper);

                    gate.UpperLeft.IsPositionUpdated = false;
                    gate.UpperRight.IsPositionUpdated = false;
                    gate.LowerLeft.IsPositionUpdated = false;
                    gate.LowerRight.IsPositionUpdated = false;
                }
            }
            catch (Exception ex)
            {
                // If ConstructPart or any transform throws, the flags stay set, so a later save
                // pass would try the conversion again.
                Trace.WriteLine(string.Format("Visit(StaggeredGateConstraint gate) function throw exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Update the vertical constraint
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(VerticalGateConstraint constraint)
        {
            try
            {
                // gate refers to the constraint, whose Left and Right are the two linear gates it
                // links.
                var gate = constraint;
                if (IsLoading)
                {
                    // Left's flag stands for both gates, because both flags are set and cleared
                    // together below.
                    if (gate.Left.IsPositionUpdated)
                    {
                        return;
                    }

                    // Only Left's X measurement is checked, and its xm is also used for Right's
                    // values. X0 and X1 are the only coordinates converted.
                    if (DoubleUtilities.AreClose(gate.Owner.Owner.Measurements[gate.Left.XMeasurement.Name].Range, gate.Left.XMeasurement.Range))
                    {
                        return;
                    }
                    var xm = gate.Owner.Owner.Measurements[gate.Left.XMeasurement.Name];
                    // Each gate's own X axis performs the final LogicalToWorld, while the
                    // measurement mapping is shared.
                    gate.Left.X0 = gate.Left.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Left.Axes[0].Scale, gate.Left.X0));
                    gate.Left.X1 = gate.Left.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Left.Axes[0].Scale, gate.Left.X1));
                    gate.Right.X0 = gate.Right.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Right.Axes[0].Scale, gate.Right.X0));
                    gate.Right.X1 = gate.Right.Axes[0].LogicalToWorld(xm.WorldToLogical(gate.Right.Axes[0].Scale, gate.Right.X1));
                    // With both flags set, the linear gate handler's Left-only trigger and this
                    // guard both stop a second conversion.
                    gate.Left.IsPositionUpdated = true;
                    gate.Right.IsPositionUpdated = true;
                }
                else
                {
                    if (!gate.Left.IsPositionUpdated)
                    {
                        return;
                    }
                    // The original range of Left's measurement decides for the pair. If it
                    // matches, neither gate is touched and both flags stay set.
                    var xRange = _currentProtocol.GetOriginalRange(gate.Left.XMeasurement.Name);
                    if (DoubleUtilities.AreClose(xRange, gate.Left.XMeasurement.Range))
                    {
                        return;
                    }

                    // xCoeff is taken from Left's measurement and axis scale and is also applied
                    // to Right's X0 and X1.
                    var xCoeff = _currentProtocol.FindOriginalCoefficients(gate.Left.XMeasurement.Name, gate.Left.Axes[0].Scale);

                    var left = gate.Left;
                    var right = gate.Right;

                    // An Unknown scale or a wrong coefficient subtype makes these values 0.
                    left.X0 = ScaleTransforForValue(left.Axes[0], xRange, xCoeff, left.X0);
                    left.X1 = ScaleTransforForValue(left.Axes[0], xRange, xCoeff, left.X1);

                    right.X0 = ScaleTransforForValue(right.Axes[0], xRange, xCoeff, right.X0);
                    right.X1 = ScaleTransforForValue(right.Axes[0], xRange, xCoeff, right.X1);

                    // Both flags are cleared together so that the next load pass converts the pair
                    // again.
                    gate.Left.IsPositionUpdated = false;
                    gate.Right.IsPositionUpdated = false;
                }
            }
            catch (Exception ex)
            {
                // Earlier assignments to X0 and X1 are kept when a later one throws, and the flags
                // are not changed.
                Trace.WriteLine(string.Format("Visit(VerticalGateConstraint gate) function throw exception : {0}", ex.Message));
            }
        }

        #endregion implement IGateConstraintVisitor

        #region implement ILinkMultiQuadrantGatesConstraint

        /// <summary>
        /// visit link multi quadrant gate constraint 
        /// </summary>
        /// <param name="constraint"></param>
        public void Visit(LinkMultiQuadrantGatesConstraint constraint)
        {
            // waring that the coordinate change will transfer to other gates which in the constraint.
        }

        /// <summary>
        /// visit link vertical staggered gate constraint 
        /// </summary>
        /// <param name="linkConstraint"></param>
        public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
        {
            // waring that the coordinate change will transfer to other gates which in the constraint.
        }

        #endregion implement ILinkMultiQuadrantGatesConstraint

        #region private methods

        /// <summary>
        /// Moves one point's X in the saving direction. The original coefficients convert X to a
        /// logical value through the CoordinateTransform function for the axis scale, the gate's X
        /// axis turns that back into world units, and the point is appended to gate.Points with Y
        /// unchanged. The log and logicle functions also take dOldRange.
        /// </summary>
        private static void ScaleTransfor(Gate gate, double dOldRange, ScaleCoefficients dCoeff, PointM p)
        {
            switch (gate.Axes[0].Scale)
            {
                case Scale.Linear:
                    {
                        // The linear transform uses only the coefficient Min and Max and does not
                        // need the old range.
                        var x = gate.Axes[0].LogicalToWorld(CoordinateTransform.WorldToLogicalLine(p.X, dCoeff.Min, dCoeff.Max));
                        var y = p.Y;
                        gate.Points.Add(new PointM(x, y));
                    }
                    break;
                case Scale.Log:
                    {
                        // The as cast gives null for a coefficient object of another subtype. The
                        // break then leaves the switch, and this point is never appended.
                        var logCoef = dCoeff as LogarithmicScaleCoefficients;
                        if (logCoef == null)
                        {
                            break;
                        }

                        var x = gate.Axes[0].LogicalToWorld(CoordinateTransform.WorldToLogicalLog(p.X, logCoef.Min, logCoef.Max, logCoef.Decades, dOldRange));
                        var y = p.Y;
                        gate.Points.Add(new PointM(x, y));
                    }
                    break;
                // An Unknown scale also appends nothing, so the point disappears from the gate.
                case Scale.Unknown:
                    break;
                case Scale.Logicle:
                    {
                        // The logicle transform additionally takes the coefficient Width, along
                        // with Decades and the old range.
                        var logicleCoef = dCoeff as LogicleScaleCoefficients;
                        if (logicleCoef == null)
                        {
                            break;
                        }

                        var x = gate.Axes[0].LogicalToWorld(CoordinateTransform.WorldToLogicalLogicle(p.X, logicleCoef.Min, logicleCoef.Max, logicleCoef.Decades, logicleCoef.Width, dOldRange));
                        var y = p.Y;
                        gate.Points.Add(new PointM(x, y));
                    }
                    break;
                default:
                    // An unlisted scale throws, and the calling Visit catches it after Points has
                    // already been cleared.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Single-value form of the same transform, used by the constraint handlers whose points
        /// are set through setters rather than a Points list. The value is converted with gAxis's
        /// scale and returned.
        /// </summary>
        private static double ScaleTransforForValue(GateAxis gAxis, double dOldRange, ScaleCoefficients dCoeff, double value)
        {
            // x starts at 0, so an Unknown scale or a mismatched coefficient subtype returns 0
            // rather than the input value. For example, 350 on an Unknown axis comes back as 0.
            var x = 0d;
            switch (gAxis.Scale)
            {
                case Scale.Linear:
                    {
                        x = gAxis.LogicalToWorld(CoordinateTransform.WorldToLogicalLine(value, dCoeff.Min, dCoeff.Max));
                    }
                    break;
                case Scale.Log:
                    {
                        var logCoef = dCoeff as LogarithmicScaleCoefficients;
                        if (logCoef == null)
                        {
                            break;
                        }

                        // Like the linear case, the log result is passed through the axis's
                        // LogicalToWorld before it is returned.
                        x = gAxis.LogicalToWorld(CoordinateTransform.WorldToLogicalLog(value, logCoef.Min, logCoef.Max, logCoef.Decades, dOldRange));
                    }
                    break;
                case Scale.Unknown:
                    break;
                case Scale.Logicle:
                    {
                        var logicleCoef = dCoeff as LogicleScaleCoefficients;
                        if (logicleCoef == null)
                        {
                            break;
                        }

                        x = gAxis.LogicalToWorld(CoordinateTransform.WorldToLogicalLogicle(
                            value, logicleCoef.Min, logicleCoef.Max, logicleCoef.Decades, logicleCoef.Width, dOldRange));
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Every case that does not throw reaches this return, either with the mapped value or
            // with the initial 0.
            return x;
            
        }

        /// <summary>
        /// Two-axis form used by elliptical, polygonal and rectangular gates. X uses Axes[0] with
        /// dCoeff and dOldRange, Y uses Axes[1] with dCoeffY and dOldRangeY, and each axis picks
        /// its transform from its own scale. Unlike ScaleTransfor, it appends the point whenever
        /// neither switch throws.
        /// </summary>
        private static void ScaleTransfor2D(Gate gate, double dOldRange, ScaleCoefficients dCoeff, double dOldRangeY, ScaleCoefficients dCoeffY, PointM p)
        {
            // Both coordinates start at 0. For example, if the Y axis is Unknown, the point (120,
            // 45) is appended as (mapped X, 0).
            var x = 0d;
            var y = 0d;
            switch (gate.Axes[0].Scale)
            {
                case Scale.Linear:
                    {
                        x = gate.Axes[0].LogicalToWorld(CoordinateTransform.WorldToLogicalLine(p.X, dCoeff.Min, dCoeff.Max));
                    }
                    break;
                case Scale.Log:
                    {
                        // A coefficient object of the wrong subtype leaves x at 0 instead of
                        // dropping the point.
                        var logCoef = dCoeff as LogarithmicScaleCoefficients;
                        if (logCoef == null)
                        {
                            break;
                        }

                        x = gate.Axes[0].LogicalToWorld(CoordinateTransform.WorldToLogicalLog(p.X, logCoef.Min, logCoef.Max, logCoef.Decades, dOldRange));
                    }
                    break;
                case Scale.Unknown:
                    break;
                case Scale.Logicle:
                    {
                        var logicleCoef = dCoeff as LogicleScaleCoefficients;
                        if (logicleCoef == null)
                        {
                            break;
                        }

                        x = gate.Axes[0].LogicalToWorld(CoordinateTransform.WorldToLogicalLogicle(
                            p.X, logicleCoef.Min, logicleCoef.Max, logicleCoef.Decades, logicleCoef.Width, dOldRange));
                    }
                    break;
                default:
                    // Throwing here means neither coordinate is appended, so the caller's Points
                    // stays shorter than its snapshot.
                    throw new NotImplementedException();
            }
            // The Y switch is independent of the X switch, so the two axes may use different
            // scales, such as Linear on X and Logicle on Y.
            switch (gate.Axes[1].Scale)
            {
                case Scale.Linear:
                    {
                        // Y uses its own coefficients and old range, never the X values.
                        y = gate.Axes[1].LogicalToWorld(CoordinateTransform.WorldToLogicalLine(p.Y, dCoeffY.Min, dCoeffY.Max));
                    }
                    break;
                case Scale.Log:
                    {
                        var logCoef = dCoeffY as LogarithmicScaleCoefficients;
                        if (logCoef == null)
                        {
                            break;
                        }

                        y = gate.Axes[1].LogicalToWorld(CoordinateTransform.WorldToLogicalLog(p.Y, logCoef.Min, logCoef.Max, logCoef.Decades, dOldRangeY));
                    }
                    break;
                case Scale.Unknown:
                    break;
                case Scale.Logicle:
                    {
                        var logicleCoef = dCoeffY as LogicleScaleCoefficients;
                        if (logicleCoef == null)
                        {
                            break;
                        }

                        y = gate.Axes[1].LogicalToWorld(CoordinateTransform.WorldToLogicalLogicle(
                            p.Y, logicleCoef.Min, logicleCoef.Max, logicleCoef.Decades, logicleCoef.Width, dOldRangeY));
                    }
                    break;
                default:
                    // Throwing here after X has been computed also discards the point entirely.
                    throw new NotImplementedException();
            }
            // There is exactly one append per call, which keeps the rebuilt list in the snapshot's
            // order.
            gate.Points.Add(new PointM(x, y));
        }
        #endregion private methods
    }
}
