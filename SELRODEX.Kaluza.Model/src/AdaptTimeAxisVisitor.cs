/*
 * Re-maps gate coordinates on axes whose measurement type is time, so each gate keeps its logical
 * position after the axis world mapping changes. A value is first turned into a logical position
 * using the original scale coefficients stored in the protocol for that measurement. It is then
 * turned back into a world value with the axis's current LogicalToWorld. Each translating Visit
 * overload first stores a gate in _callee, whose first axis supplies the protocol, and then
 * rewrites the gate's Points or constraint fields in place. Polygonal gates tied to a hinged or
 * staggered constraint hand off to the constraint visit only from its upper-left gate, so the
 * shared geometry is rewritten once.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Linq;
namespace SELRODEX.Kaluza.Model
{
	#region AdaptTimeAxisVisitor
	public class AdaptTimeAxisVisitor : IGateVisitor, IGateConstraintVisitor
	{
		/// <summary>
		/// The first axis's measurement of this gate supplies the Protocol that TranslateToLogical
		/// reads. Every Visit that calls Translate sets it first, so translation never reads a gate
		/// left over from an earlier visit.
		/// </summary>
		private Gate _callee;
		/// <summary>
		/// Reads _callee.Axes[0].Measurement, so it requires _callee to have at least one axis with
		/// a measurement set.
		/// </summary>
		private Protocol Protocol
		{
			get
			{
				return _callee.Axes[0].Measurement.Protocol;
			}
		}
		/// <summary>
		/// When the protocol has no coefficients for this measurement and scale, the world value is
		/// returned as is. It is also returned unchanged when the coefficient object is not of the
		/// type that matches the scale, or when the scale is not one of the three handled below.
		/// </summary>
		private double TranslateToLogical(double worldValue, string measurementName, Scale scale)
		{
			var additionalCoefficients = Protocol.FindOriginalCoefficients(measurementName, scale);
			var originalRange = Protocol.GetOriginalRange(measurementName);
			// A NaN original range falls back to Constants.MaximumParamenterValue. The range is
			// passed only to the logarithmic and logicle transforms.
			originalRange = double.IsNaN(originalRange) ? Constants.MaximumParamenterValue : originalRange;
			if (additionalCoefficients == null)
			{
				return worldValue;
			}
			var logicalValue = worldValue;
			switch (scale)
			{
				case Scale.Linear:
				{
					LinearScaleCoefficients linearCoefficients = additionalCoefficients as LinearScaleCoefficients;
					if (linearCoefficients != null)
					{
						logicalValue = CoordinateTransform.WorldToLogicalLine(worldValue, linearCoefficients.Min, linearCoefficients.Max);
					}
					break;
				}
				case Scale.Logarithmic:
				{
					LogarithmicScaleCoefficients logCoefficients = additionalCoefficients as LogarithmicScaleCoefficients;
					if (logCoefficients != null)
					{
						logicalValue = CoordinateTransform.WorldToLogicalLog(worldValue, logCoefficients.Min, logCoefficients.Max, logCoefficients.Decades, originalRange);
					}
					break;
				}
				case Scale.Logicle:
				{
					LogicleScaleCoefficients logicleCoefficients = additionalCoefficients as LogicleScaleCoefficients;
					if (logicleCoefficients != null)
					{
						logicalValue = CoordinateTransform.WorldToLogicalLogicle(worldValue, logicleCoefficients.Min, logicleCoefficients.Max, logicleCoefficients.Decades, logicleCoefficients.Width, originalRange);
					}
					break;
				}
			}
			return logicalValue;
		}
		/// <summary>
		/// The value makes a round trip: it goes from world to logical with the original
		/// coefficients, then back to world with the axis's current mapping, so the point keeps its
		/// relative place on the rescaled axis. When no original coefficients exist, the raw world
		/// value itself is handed to LogicalToWorld.
		/// </summary>
		private double Translate(double worldValue, GateAxis axis)
		{
			var logicalValue = TranslateToLogical(worldValue, axis.Measurement.Name, axis.Scale);
			return axis.LogicalToWorld(logicalValue);
		}
		#region Implementation of IGateVisitor
		public void Visit(BooleanGate gate)
		{
			_callee = gate;
		}
		public void Visit(EllipticalGate gate)
		{
			_callee = gate;
			var xAxis = gate.Axes[0];
			var yAxis = gate.Axes[1];
			// These nullables mark which coordinates were translated. Any that stay null fall back
			// to the gate's stored X or Y below.
			double? x = null;
			double? y = null;
			if (xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time)
			{
				x = Translate(gate.X, xAxis);
			}
			if (yAxis.Measurement != null && yAxis.Measurement.MeasurementType == SignalMeasurement.Time)
			{
				y = Translate(gate.Y, yAxis);
			}
			x = x ?? gate.X;
			y = y ?? gate.Y;
			// Points is rebuilt as a single centre point even when neither axis is a time axis.
			gate.Points.Clear();
			gate.Points.Add(new PointM(x.Value, y.Value));
		}
		public void Visit(LinearGate gate)
		{
			_callee = gate;
			var xAxis = gate.Axes[0];
			// Only the x axis is checked. When it is not a time axis, the gate's Points are left
			// untouched.
			if (xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time)
			{
				var left = Translate(gate.X0, xAxis);
				var right = Translate(gate.X1, xAxis);
				var y = gate.Y;
				gate.Points.Clear();
				gate.Points.Add(new PointM(left, y));
				gate.Points.Add(new PointM(right, y));
			}
		}
		public void Visit(PolygonalGate gate)
		{
			_callee = gate;
			// A gate in a hinged or staggered constraint acts only when it is that constraint's
			// upper-left gate, and then it passes the whole constraint on. Any other member exits
			// without changing anything, so the constraint's geometry is translated just once.
			if (gate.HingedGateConstraint != null)
			{
				if (object.ReferenceEquals(gate.HingedGateConstraint.UpperLeft, gate))
				{
					Visit(gate.HingedGateConstraint);
					return;
				}
			}
			else if (gate.StaggeredGateConstraint != null)
			{
				if (object.ReferenceEquals(gate.StaggeredGateConstraint.UpperLeft, gate))
				{
					Visit(gate.StaggeredGateConstraint);
					return;
				}
			}
			else
			{
				var xAxis = gate.Axes[0];
				var yAxis = gate.Axes[1];
				if (xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time)
				{
					// Points are copied before the list is cleared and refilled. The y pass below
					// runs on the result of this x pass, so a gate with two time axes gets both
					// coordinates translated.
					var originalPoints = gate.Points.ToArray();
					gate.Points.Clear();
					for (var i = 0; i < originalPoints.Length; ++i)
					{
						var x = Translate(originalPoints[i].X, xAxis);
						gate.Points.Add(new PointM(x, originalPoints[i].Y));
					}
				}
				if (yAxis.Measurement != null && yAxis.Measurement.MeasurementType == SignalMeasurement.Time)
				{
					var originalPoints = gate.Points.ToArray();
					gate.Points.Clear();
					for (var i = 0; i < originalPoints.Length; ++i)
					{
						var y = Translate(originalPoints[i].Y, yAxis);
						gate.Points.Add(new PointM(originalPoints[i].X, y));
					}
				}
			}
		}
		/// <summary>
		/// Radar gates are left unchanged and do not set _callee.
		/// </summary>
		public void Visit(RadarEllipticalGate gate)
		{
			// Do nothing.
		}
		public void Visit(RadarPolygonalGate gate)
		{
			// Do nothing.
		}
		public void Visit(RadarRectangularGate gate)
		{
			// Do nothing.
		}
		public void Visit(RectangularGate gate)
		{
			_callee = gate;
			var xAxis = gate.Axes[0];
			var yAxis = gate.Axes[1];
			double? x0 = null;
			double? y0 = null;
			double? x1 = null;
			double? y1 = null;
			if (xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time)
			{
				x0 = Translate(gate.X0, xAxis);
				x1 = Translate(gate.X1, xAxis);
			}
			if (yAxis.Measurement != null && yAxis.Measurement.MeasurementType == SignalMeasurement.Time)
			{
				y0 = Translate(gate.Y0, yAxis);
				y1 = Translate(gate.Y1, yAxis);
			}
			x0 = x0 ?? gate.X0;
			x1 = x1 ?? gate.X1;
			y0 = y0 ?? gate.Y0;
			y1 = y1 ?? gate.Y1;
			// Points is rebuilt as two opposite corners, (X0,Y0) and (X1,Y1), mixing translated
			// and stored values per axis.
			gate.Points.Clear();
			gate.Points.Add(new PointM(x0.Value, y0.Value));
			gate.Points.Add(new PointM(x1.Value, y1.Value));
		}
		#endregion	// IGateVisitor Interface Implementation
		#region Implementation of IGateConstraintVisitor
		public void Visit(HingedGateConstraint constraint)
		{
			// The protocol is read through LowerLeft's first axis, while the axes used for the
			// translation come from UpperLeft.
			_callee = constraint.LowerLeft;
			var xAxis = constraint.UpperLeft.Axes[0];
			var yAxis = constraint.UpperLeft.Axes[1];
			var xAxisIfEvent = xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time;
			var yAxisIfEvent = yAxis.Measurement != null && yAxis.Measurement.MeasurementType == SignalMeasurement.Time;
			// The bounds are reset to the full axis minimum and maximum before the centre and the
			// intersections are translated.
			constraint.MinX = xAxis.Minimum;
			constraint.MaxX = xAxis.Maximum;
			constraint.MinY = yAxis.Minimum;
			constraint.MaxY = yAxis.Maximum;
			// Each point is replaced by a new PointM in which only the coordinates on time axes
			// are converted.
			constraint.Center = new PointM(xAxisIfEvent ? Translate(constraint.Center.X, xAxis) : constraint.Center.X,
										   yAxisIfEvent ? Translate(constraint.Center.Y, yAxis) : constraint.Center.Y);
			constraint.LeftIntersection = new PointM(xAxisIfEvent ? Translate(constraint.LeftIntersection.X, xAxis) : constraint.LeftIntersection.X,
													 yAxisIfEvent ? Translate(constraint.LeftIntersection.Y, yAxis) : constraint.LeftIntersection.Y);
			constraint.RightIntersection = new PointM(xAxisIfEvent ? Translate(constraint.RightIntersection.X, xAxis) : constraint.RightIntersection.X,
													  yAxisIfEvent ? Translate(constraint.RightIntersection.Y, yAxis) : constraint.RightIntersection.Y);
			constraint.LowerIntersection = new PointM(xAxisIfEvent ? Translate(constraint.LowerIntersection.X, xAxis) : constraint.LowerIntersection.X,
													  yAxisIfEvent ? Translate(constraint.LowerIntersection.Y, yAxis) : constraint.LowerIntersection.Y);
			constraint.UpperIntersection = new PointM(xAxisIfEvent ? Translate(constraint.UpperIntersection.X, xAxis) : constraint.UpperIntersection.X,
													  yAxisIfEvent ? Translate(constraint.UpperIntersection.Y, yAxis) : constraint.UpperIntersection.Y);
		}
		/// <summary>
		/// Linked, quadrant, multi-quadrant and vertical-plus-staggered link constraints throw
		/// NotSupportedException, so callers must not send them to this visitor.
		/// </summary>
		public void Visit(LinkedGateConstraint constraint)
		{
			throw new NotSupportedException();
		}
		public void Visit(QuadrantGateConstraint constraint)
		{
			throw new NotSupportedException();
		}
		public void Visit(StaggeredGateConstraint constraint)
		{
			_callee = constraint.LowerLeft;
			var xAxis = constraint.UpperLeft.Axes[0];
			var yAxis = constraint.UpperLeft.Axes[1];
			var xAxisIfEvent = xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time;
			var yAxisIfEvent = yAxis.Measurement != null && yAxis.Measurement.MeasurementType == SignalMeasurement.Time;
			// The four parts are read and their lasso points are rewritten. The parts are then
			// handed to ConstructPart so the constraint is rebuilt from the translated parts.
			var left = constraint.Left;
			var right = constraint.Right;
			var lower = constraint.Lower;
			var upper = constraint.Upper;
			left.BorderLasso = new PointM(xAxisIfEvent ? Translate(left.BorderLasso.X, xAxis) : left.BorderLasso.X,
										  yAxisIfEvent ? Translate(left.BorderLasso.Y, yAxis) : left.BorderLasso.Y);
			left.SpringLasso = new PointM(xAxisIfEvent ? Translate(left.SpringLasso.X, xAxis) : left.SpringLasso.X,
			                              yAxisIfEvent ? Translate(left.SpringLasso.Y, yAxis) : left.SpringLasso.Y);
			right.BorderLasso = new PointM(xAxisIfEvent ? Translate(right.BorderLasso.X, xAxis) : right.BorderLasso.X,
										   yAxisIfEvent ? Translate(right.BorderLasso.Y, yAxis) : right.BorderLasso.Y);
			right.SpringLasso = new PointM(xAxisIfEvent ? Translate(right.SpringLasso.X, xAxis) : right.SpringLasso.X,
			                               yAxisIfEvent ? Translate(right.SpringLasso.Y, yAxis) : right.SpringLasso.Y);
			lower.BorderLasso = new PointM(xAxisIfEvent ? Translate(lower.BorderLasso.X, xAxis) : lower.BorderLasso.X,
			                               yAxisIfEvent ? Translate(lower.BorderLasso.Y, yAxis) : lower.BorderLasso.Y);
			lower.SpringLasso = new PointM(xAxisIfEvent ? Translate(lower.SpringLasso.X, xAxis) : lower.SpringLasso.X,
			                               yAxisIfEvent ? Translate(lower.SpringLasso.Y, yAxis) : lower.SpringLasso.Y);
			upper.BorderLasso = new PointM(xAxisIfEvent ? Translate(upper.BorderLasso.X, xAxis) : upper.BorderLasso.X,
			                               yAxisIfEvent ? Translate(upper.BorderLasso.Y, yAxis) : upper.BorderLasso.Y);
			upper.SpringLasso = new PointM(xAxisIfEvent ? Translate(upper.SpringLasso.X, xAxis) : upper.SpringLasso.X,
			                               yAxisIfEvent ? Translate(upper.SpringLasso.Y, yAxis) : upper.SpringLasso.Y);
			constraint.ConstructPart(left, right, lower, upper);
		}
		public void Visit(VerticalGateConstraint constraint)
		{
			_callee = constraint.Left;
			// Only the left gate's x axis is checked, and it is used to translate the x ends of
			// both gates. The y values stay as stored.
			var xAxis = constraint.Left.Axes[0];
			if (xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time)
			{
				var leftX0 = Translate(constraint.Left.X0, xAxis);
				var leftX1 = Translate(constraint.Left.X1, xAxis);
				var rightX0 = Translate(constraint.Right.X0, xAxis);
				var rightX1 = Translate(constraint.Right.X1, xAxis);
				var leftY = constraint.Left.Y;
				var rightY = constraint.Right.Y;
				constraint.Left.Points.Clear();
				constraint.Left.Points.Add(new PointM(leftX0, leftY));
				constraint.Left.Points.Add(new PointM(leftX1, leftY));
				constraint.Right.Points.Clear();
				constraint.Right.Points.Add(new PointM(rightX0, rightY));
				constraint.Right.Points.Add(new PointM(rightX1, rightY));
			}
		}
		public void Visit(LinkMultiQuadrantGatesConstraint constraint)
		{
			throw new NotSupportedException();
		}
		public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
		{
			throw new NotSupportedException();
		}
		#endregion	// IGateConstraintVisitor Interface Implementation
	}
	#endregion
}
