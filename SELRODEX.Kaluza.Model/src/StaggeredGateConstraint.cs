using System;
using System.Collections.Generic;
using System.Text;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Define staggered gate constraint
	/// </summary>
	public sealed class StaggeredGateConstraint : GateConstraint, IEquatable<StaggeredGateConstraint>
	{
		#region Flexの長さ

		#region left flex length
		/// <summary>
		/// Get/set the length of left flex
		/// </summary>
		double _leftLength;
		public double LeftLength { get { return _leftLength; } internal set { _leftLength = value; } }
		#endregion

		#region lower flex length
		/// <summary>
		/// Get/set the length of lower flex
		/// </summary>
		double _lowerLength;
		public double LowerLength { get { return _lowerLength; } internal set { _lowerLength = value; } }
		#endregion

		#region right flex length
		/// <summary>
		/// Get/set the length of right flex
		/// </summary>
		double _rightLength;
		public double RightLength { get { return _rightLength; } internal set { _rightLength = value; } }
		#endregion

		#region upper flex length
		/// <summary>
		/// Get/set the length of upper flex
		/// </summary>
		double _upperLength;
		public double UpperLength { get { return _upperLength; } internal set { _upperLength = value; } }
		#endregion

		#endregion

		#region flex へのアクセス

		#region left flex access
		/// <summary>
		/// 初期定数 left flex の添字
		/// </summary>
		public static int LeftIndex { get { return 0; } }
		/// <summary>
		/// Get the left flex
		/// </summary>
		internal Flex Left
		{
			get
			{
				// A Flex is rebuilt from the polygon vertex on each get, so changing the returned
				// object does not affect the gate until it is assigned back.
				return new Flex(FlexDirection.Left, UpperLeft.Points[LeftIndex], _leftLength);
			}
			set
			{
				_leftLength = value.Length;
				// Only the Y of the border point is applied; the X of a left flex stays fixed at
				// the area's minimum.
				LeftFlexPosition = value.BorderLasso.Y;
			}
		}

		/// <summary>
		/// Get/set the drawing position of left flex 
		/// </summary>
		public double LeftFlexPosition
		{
			get { return UpperLeft.Points[LeftIndex + 1].Y; }
			set
			{
				var p = UpperLeft.Points[LeftIndex + 1];
				// Assigning a new PointM to the list raises the Changed event, so equal values are
				// skipped to avoid a redundant notification.
				if (p.Y != value) // Ensure Changed event is fired once
				{
					UpperLeft.Points[LeftIndex + 1] = new PointM(UpperLeft.Points[LeftIndex + 1].X, value);
				}
			}
		}

		/// <summary>
		/// Get the minimum value of the constraint area on X axis
		/// </summary>
		public double MinX { get { return UpperLeft.Points[LeftIndex].X; } }
		#endregion

		#region lower flex access
		/// <summary>
		/// 初期化定数 lower flex の添字
		/// </summary>
		public static int LowerIndex { get { return 1; } }
		/// <summary>
		/// Get the lower flex
		/// </summary>
		internal Flex Lower
		{
			get
			{
				return new Flex(FlexDirection.Lower, LowerLeft.Points[LowerIndex], _lowerLength);
			}
			set
			{
				_lowerLength = value.Length;
				LowerFlexPosition = value.BorderLasso.X;
			}
		}

		/// <summary>
		/// Get/set the drawing position of lower flex
		/// </summary>
		public double LowerFlexPosition
		{
			get { return LowerLeft.Points[LowerIndex + 1].X; }
			set
			{
				var p = LowerLeft.Points[LowerIndex + 1];
				if (p.X != value) // Ensure Changed event is fired once
				{
					LowerLeft.Points[LowerIndex + 1] = new PointM(value, LowerLeft.Points[LowerIndex + 1].Y);
				}
			}
		}

		/// <summary>
		/// Get the minimum value of the constraint area on Y axis
		/// </summary>
		public double MinY { get { return LowerLeft.Points[LowerIndex].Y; } }
		#endregion

		#region right flex access
		/// <summary>
		/// 初期化定数 right flex の添字
		/// </summary>
		public static int RightIndex { get { return 2; } }
		/// <summary>
		/// Get the right flex
		/// </summary>
		internal Flex Right
		{
			get
			{
				return new Flex(FlexDirection.Right, LowerRight.Points[RightIndex], _rightLength);
			}
			set
			{
				_rightLength = value.Length;
				RightFlexPosition = value.BorderLasso.Y;
			}
		}

		/// <summary>
		/// Get/set the drawing position of the right flex
		/// </summary>
		public double RightFlexPosition
		{
			get { return LowerRight.Points[RightIndex + 1].Y; }
			set
			{
				var p = LowerRight.Points[RightIndex + 1];
				if (p.Y != value) // Ensure Changed event is fired once
				{
					LowerRight.Points[RightIndex + 1] = new PointM(LowerRight.Points[RightIndex + 1].X, value);
				}
			}
		}

		/// <summary>
		/// Get the maximum value of the constraint area on X axis
		/// </summary>
		public double MaxX { get { return LowerRight.Points[RightIndex].X; } }
		#endregion

		#region upper flex access
		/// <summary>
		/// Get the index of upper flex
		/// </summary>
		public int UpperIndex { get { return UpperRight.Points.Count - 1; } }
		/// <summary>
		/// Get the upper flex
		/// </summary>
		internal Flex Upper
		{
			get
			{
				return new Flex(FlexDirection.Upper, UpperRight.Points[UpperIndex], _upperLength);
			}
			set
			{
				_upperLength = value.Length;
				UpperFlexPosition = value.BorderLasso.X;
			}
		}

		/// <summary>
		/// Get/set the drawing position of upper flex
		/// </summary>
		public double UpperFlexPosition
		{
			// The upper flex border is the first vertex of the upper-right part, as
			// ConstructUpperRightPart adds it last and the list wraps around.
			get { return UpperRight.Points[0].X; }
			set
			{
				var p = UpperRight.Points[0];
				if (p.X != value) // Ensure Changed event is fired once
				{
					UpperRight.Points[0] = new PointM(value, UpperRight.Points[0].Y);
				}
			}
		}

		/// <summary>
		/// Get the maximum value of the constraint area on Y axis
		/// </summary>
		public double MaxY { get { return UpperRight.Points[UpperIndex].Y; } }
		#endregion

		#endregion

		#region IEnumerable
		/// <summary>
		/// Get the count of gates
		/// </summary>
		public override int Count { get { return 4; } }
		/// <summary>
		/// Get an enumerator of all gates
		/// </summary>
		public override IEnumerable<Gate> Gates
		{
			get
			{
				yield return this._LowerLeft;
				yield return this._LowerRight;
				yield return this._UpperLeft;
				yield return this._UpperRight;
			}
		}
		#endregion

		#region part access
		/// <summary>
		/// Get the lower left part
		/// </summary>
		public PolygonalGate LowerLeft { get { return this._LowerLeft; } }
		/// <summary>
		/// Get the lower right part
		/// </summary>
		public PolygonalGate LowerRight { get { return this._LowerRight; } }
		/// <summary>
		/// Get the upper left part
		/// </summary>
		public PolygonalGate UpperLeft { get { return this._UpperLeft; } }
		/// <summary>
		/// Get the upper right part
		/// </summary>
		public PolygonalGate UpperRight { get { return this._UpperRight; } }
		#endregion

		#region IsStandardQuadrant
		/// <summary>
		/// Returns true if this is a standard quadrant
		/// </summary>
		public bool IsStandardQuadrant
		{
			// Exact equality is used here, while IsCenterDoublication allows a tolerance of
			// 0.00001 and also demands four points per part.
			get { return LeftFlexPosition == RightFlexPosition && UpperFlexPosition == LowerFlexPosition; }
		}
		#endregion

		#region part members
		/// <summary>
		/// The flexible part of the gate
		/// </summary>
		PolygonalGate _LowerLeft;
		PolygonalGate _LowerRight;
		PolygonalGate _UpperLeft;
		PolygonalGate _UpperRight;
		#endregion

		#region IEquatable
		public override bool Equals(Object obj)
		{
			return this.Equals(obj as StaggeredGateConstraint);
		}

		public override bool Equals(GateConstraint other)
		{
			return this.Equals(other as StaggeredGateConstraint);
		}

		public bool Equals(StaggeredGateConstraint other)
		{
			if (other == null)
			{
				return false;
			}
			return
			((object.Equals(this._LowerLeft, other._LowerLeft) &&
			object.Equals(this._LowerRight, other._LowerRight)) &&
			object.Equals(this._UpperLeft, other._UpperLeft)) &&
			object.Equals(this._UpperRight, other._UpperRight);
		}

		#endregion

		#region Object members
		/// <summary>
		/// Returns a hash 
		/// </summary>
		/// <returns></returns>
		public override Int32 GetHashCode()
		{
			// XOR combines the four part hashes, so the hash matches Equals, which compares the
			// same four parts.
			return this._LowerLeft.GetHashCode() ^ this._LowerRight.GetHashCode() ^ this._UpperLeft.GetHashCode() ^ this._UpperRight.GetHashCode();
		}

		#region ToString
		/// <summary>
		/// Returns a an mnemonic about the gate
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder ret = new StringBuilder();
			ret.Append(this._LowerLeft.Name);
			ret.Append(" / ");
			ret.Append(this._LowerRight.Name);
			ret.Append(" / ");
			ret.Append(this._UpperLeft.Name);
			ret.Append(" / ");
			ret.Append(this._UpperRight.Name);

			ret.AppendFormat(" left ({0},{1})", LeftFlexPosition, _leftLength);
			ret.AppendFormat(" right ({0},{1})", RightFlexPosition, _rightLength);
			ret.AppendFormat(" upper ({0},{1})", UpperFlexPosition, _upperLength);
			ret.AppendFormat(" lower ({0},{1})", LowerFlexPosition, _lowerLength);
			return ret.ToString();
		}
		#endregion
		#endregion

		#region public properties
		/// <summary>
		/// Gets a human-readable 'name' of this gate. This should be unique within a gateset
		/// </summary>
		public override string DisplayName
		{
			get
			{
				StringBuilder ret = new StringBuilder();
				ret.Append(this._LowerLeft.Name);
				ret.Append(" / ");
				ret.Append(this._LowerRight.Name);
				ret.Append(" / ");
				ret.Append(this._UpperLeft.Name);
				ret.Append(" / ");
				ret.Append(this._UpperRight.Name);
				return ret.ToString();
			}
		}
		#endregion

		#region ctor

		/// <summary>
		/// Construct the staggered gate constraint
		/// </summary>
		/// <param name="owner">The gate constraint collection</param>
		/// <param name="ll"> The lower left gate </param>
		/// <param name="lr"> The lower right gate </param>
		/// <param name="ul"> The upper left gate </param>
		/// <param name="ur"> The upper right gate </param>
		internal StaggeredGateConstraint(GateConstraintCollection owner, PolygonalGate ll, PolygonalGate lr, PolygonalGate ul, PolygonalGate ur)
			: base(owner)
		{
			Constructor(ll, lr, ul, ur);
		}
		internal void Constructor(PolygonalGate ll, PolygonalGate lr, PolygonalGate ul, PolygonalGate ur)
		{
			this._LowerLeft = ll;
			this._LowerRight = lr;
			this._UpperLeft = ul;
			this._UpperRight = ur;

			// The flex lengths are measured from the current polygons, so the parts must already
			// have the vertex layout ConstructPart produces, with the left border at index 0 of
			// the upper-left part and so on; other layouts give wrong lengths.
			this._leftLength = ul.Points[LeftIndex + 1].X - ul.Points[LeftIndex].X;
			this._rightLength = lr.Points[RightIndex].X - lr.Points[RightIndex + 1].X;
			this._upperLength = ur.Points[UpperIndex].Y - ur.Points[0].Y;
			this._lowerLength = ll.Points[LowerIndex + 1].Y - ll.Points[LowerIndex].Y;
			// Registration happens after the lengths are set, so any callback from AddConstraint
			// sees a fully initialised constraint.
			this._LowerLeft.AddConstraint(this);
			this._LowerRight.AddConstraint(this);
			this._UpperLeft.AddConstraint(this);
			this._UpperRight.AddConstraint(this);
		}
		#endregion

		#region GateConstraint

		/// <summary>
		/// Swap x and y 
		/// </summary>
		/// <param name="points">Even if only one point, swap the both axis when true</param>
		internal override void SwapAxes(Gate source, bool points)
		{
			this._LowerLeft.SwapAxes(false);
			this._LowerRight.SwapAxes(false);
			this._UpperLeft.SwapAxes(false);
			this._UpperRight.SwapAxes(false);

			if (points)
			{
				// All four flexes are read before any part is rebuilt, because their getters read
				// vertices that ConstructPart clears.
				Flex left = Left;
				Flex right = Right;
				Flex lower = Lower;
				Flex upper = Upper;
				// Swapping the axes turns the old lower flex into the new left one, upper into
				// right, and back, each with its points transposed, so the geometry keeps its
				// meaning after X and Y change places.
				Flex left2 = new Flex(FlexDirection.Left, Util.SwapXY(lower.BorderLasso), Util.SwapXY(lower.SpringLasso));
				Flex right2 = new Flex(FlexDirection.Right, Util.SwapXY(upper.BorderLasso), Util.SwapXY(upper.SpringLasso));
				Flex lower2 = new Flex(FlexDirection.Lower, Util.SwapXY(left.BorderLasso), Util.SwapXY(left.SpringLasso));
				Flex upper2 = new Flex(FlexDirection.Upper, Util.SwapXY(right.BorderLasso), Util.SwapXY(right.SpringLasso));
				// The lower-right and upper-left parts trade places under a transpose, while
				// lower-left and upper-right map onto themselves.
				Util.Swap(ref this._LowerRight, ref this._UpperLeft);
				ConstructPart(left2, right2, lower2, upper2);

			}
			// Linked constraints are refreshed once after the rebuild, even when only the per-gate
			// swap ran.
			this._LowerLeft.Points.UpdateLinkConstraint();
		}

		/// <summary>
		/// Construct the gate part
		/// </summary>
		/// <param name="left">The left flex</param>
		/// <param name="right">The right flex</param>
		/// <param name="lower">The lower flex</param>
		/// <param name="upper">The upper flex</param>
		internal void ConstructPart(Flex left, Flex right, Flex lower, Flex upper)
		{
			// Each part clears and rebuilds its own point list from the flexes alone, so the order
			// of the four calls does not change the result.
			this.ConstructUpperLeftPart(left, right, lower, upper);
			this.ConstructUpperRightPart(left, right, lower, upper);
			this.ConstructLowerLeftPart(left, right, lower, upper);
			this.ConstructLowerRightPart(left, right, lower, upper);

			// Lengths are stored last; the flexes passed in, not the rebuilt polygons, are the
			// source for them.
			this._leftLength = left.Length;
			this._rightLength = right.Length;
			this._lowerLength = lower.Length;
			this._upperLength = upper.Length;
		}

		/// <summary>
		/// 左上を再分割する
		/// </summary>
		/// <param name="left">left flex</param>
		/// <param name="right">right flex</param>
		/// <param name="lower">lower flex</param>
		/// <param name="upper">upper flex</param>
		private void ConstructUpperLeftPart(Flex left, Flex right, Flex lower, Flex upper)
		{
			GatePointList points = this._UpperLeft.Points;
			points.Clear();
			points.Add(left.BorderLasso);
			// The upper-left polygon takes a short path from the left border to the upper border
			// only when the flexes touch or one side relies on the other; otherwise it steps
			// around the offset centre, lower.X then right.Y then upper.X, so the staggered corner
			// stays inside this quadrant.
			if (left.RelationBetween(upper) != FlexRelation.Separate ||
				left.RelationBetween(right) == FlexRelation.Relying ||
				upper.RelationBetween(lower) == FlexRelation.Relying)
			{
				points.Add(new PointM(upper.BorderLasso.X, left.BorderLasso.Y));
			}
			else
			{
				points.Add(new PointM(lower.BorderLasso.X, left.BorderLasso.Y));
				points.Add(new PointM(lower.BorderLasso.X, right.BorderLasso.Y));
				points.Add(new PointM(upper.BorderLasso.X, right.BorderLasso.Y));
			}
			points.Add(upper.BorderLasso);
			points.Add(new PointM(left.BorderLasso.X, upper.BorderLasso.Y));
		}

		/// <summary>
		/// 右上を再分割する
		/// </summary>
		/// <param name="left">left flex</param>
		/// <param name="right">right flex</param>
		/// <param name="lower">lower flex</param>
		/// <param name="upper">upper flex</param>
		private void ConstructUpperRightPart(Flex left, Flex right, Flex lower, Flex upper)
		{
			GatePointList points = this._UpperRight.Points;
			points.Clear();
			// Mirrors the upper-left rule: when the right and upper flexes are separate and
			// neither pair relies, the outline detours through left.Y and lower.X before reaching
			// the right border, giving 6 points instead of 4.
			if (right.RelationBetween(upper) != FlexRelation.Separate ||
				right.RelationBetween(left) == FlexRelation.Relying ||
				upper.RelationBetween(lower) == FlexRelation.Relying)
			{
				points.Add(new PointM(upper.BorderLasso.X, right.BorderLasso.Y));
			}
			else
			{
				points.Add(new PointM(upper.BorderLasso.X, left.BorderLasso.Y));
				points.Add(new PointM(lower.BorderLasso.X, left.BorderLasso.Y));
				points.Add(new PointM(lower.BorderLasso.X, right.BorderLasso.Y));
			}
			points.Add(right.BorderLasso);
			points.Add(new PointM(right.BorderLasso.X, upper.BorderLasso.Y));
			points.Add(upper.BorderLasso);
		}

		/// <summary>
		/// 左下を再分割する
		/// </summary>
		/// <param name="left">left flex</param>
		/// <param name="right">right flex</param>
		/// <param name="lower">lower flex</param>
		/// <param name="upper">upper flex</param>
		private void ConstructLowerLeftPart(Flex left, Flex right, Flex lower, Flex upper)
		{
			GatePointList points = this._LowerLeft.Points;
			points.Clear();
			points.Add(new PointM(left.BorderLasso.X, lower.BorderLasso.Y));
			points.Add(lower.BorderLasso);
			// Same choice for the lower-left part; the detour points are ordered right.Y then
			// upper.X then left.Y so the polygon winds in one direction without crossing itself.
			if (lower.RelationBetween(left) != FlexRelation.Separate ||
				lower.RelationBetween(upper) == FlexRelation.Relying ||
				left.RelationBetween(right) == FlexRelation.Relying)
			{
				points.Add(new PointM(lower.BorderLasso.X, left.BorderLasso.Y));
			}
			else
			{
				points.Add(new PointM(lower.BorderLasso.X, right.BorderLasso.Y));
				points.Add(new PointM(upper.BorderLasso.X, right.BorderLasso.Y));
				points.Add(new PointM(upper.BorderLasso.X, left.BorderLasso.Y));
			}
			points.Add(left.BorderLasso);
		}

		/// <summary>
		/// 右下を再分割する
		/// </summary>
		/// <param name="left">left flex</param>
		/// <param name="right">right flex</param>
		/// <param name="lower">lower flex</param>
		/// <param name="upper">upper flex</param>
		private void ConstructLowerRightPart(Flex left, Flex right, Flex lower, Flex upper)
		{
			GatePointList points = this._LowerRight.Points;
			points.Clear();
			points.Add(lower.BorderLasso);
			points.Add(new PointM(right.BorderLasso.X, lower.BorderLasso.Y));
			points.Add(right.BorderLasso);
			// Lower-right closes back to lower.BorderLasso implicitly, so the detour must end at
			// lower.X on left.Y to meet the first point without a self-intersection.
			if (lower.RelationBetween(right) != FlexRelation.Separate ||
				lower.RelationBetween(upper) == FlexRelation.Relying ||
				right.RelationBetween(left) == FlexRelation.Relying)
			{
				points.Add(new PointM(lower.BorderLasso.X, right.BorderLasso.Y));
			}
			else
			{
				points.Add(new PointM(upper.BorderLasso.X, right.BorderLasso.Y));
				points.Add(new PointM(upper.BorderLasso.X, left.BorderLasso.Y));
				points.Add(new PointM(lower.BorderLasso.X, left.BorderLasso.Y));
			}
		}

		public override void Accept(IGateConstraintVisitor visitor)
		{
			visitor.Visit(this);
		}

		public void CopyTo(StaggeredGateConstraint other)
		{
			this._LowerLeft.CopyTo(other._LowerLeft, false);
			this._LowerRight.CopyTo(other._LowerRight, false);
			this._UpperLeft.CopyTo(other._UpperLeft, false);
			this._UpperRight.CopyTo(other._UpperRight, false);

			other.LeftLength = this.LeftLength;
			other.RightLength = this.RightLength;
			other.LowerLength = this.LowerLength;
			other.UpperLength = this.UpperLength;

			// The copied gates get a null EngineID after the copy so they are not tied to the
			// engine identity of the source.
			foreach (PolygonalGate gate in other.Gates)
			{
				gate.EngineID = null;
			}
		}
		#endregion
		#region flex access

		public FlexRelation LeftRightRelation
		{
			get
			{
				return this.Left.RelationBetween(this.Right);
			}
		}
		public FlexRelation LowerUpperRelation
		{
			get
			{
				return this.Upper.RelationBetween(this.Lower);
			}
		}

		#endregion
		#region axes settings
		/// <summary>
		/// Set up a axes (for X) of the gate
		/// </summary>
		/// <param name="measureX">the axis X measurement of data</param>
		/// <param name="scaleX"> the axis X scale of data</param>
		public void SettingAxesX(Measurement measureX, Core.Scale scaleX)
		{
			var springLeft = this.Left.SpringLasso;
			var springRight = this.Right.SpringLasso;
			var springLower = this.Lower.SpringLasso;
			var springUpper = this.Upper.SpringLasso;

			var refX = LowerLeft.Axes[0].Measurement;
			var refS = LowerLeft.Axes[0].Scale;
			// Each spring X is converted from the current X axis to the target one through logical
			// space; border points are not converted but rebuilt from the new axis limits.
			var pleftX = Util.World2Logical2World(springLeft.X, refX, refS, measureX, scaleX);
			var prightX = Util.World2Logical2World(springRight.X, refX, refS, measureX, scaleX);
			var plowerX = Util.World2Logical2World(springLower.X, refX, refS, measureX, scaleX);
			var pupperX = Util.World2Logical2World(springUpper.X, refX, refS, measureX, scaleX);
			springLeft = new PointM(pleftX, this.Left.SpringLasso.Y);
			springRight = new PointM(prightX, this.Right.SpringLasso.Y);
			springLower = new PointM(plowerX, this.Lower.SpringLasso.Y);
			springUpper = new PointM(pupperX, this.Upper.SpringLasso.Y);
			var xmin = Measurement.AxisWorldMin(measureX, scaleX);
			var xmax = Measurement.AxisWorldMax(measureX, scaleX);
			// Y limits come from the current lower and upper borders, so only the X extent
			// changes.
			this.ConstructParts(springLeft, springRight, springLower, springUpper, xmin, xmax, Lower.BorderLasso.Y, Upper.BorderLasso.Y);
		}
		/// <summary>
		/// Set up a axes (for Y) of the gate
		/// </summary>
		/// <param name="measureY">the axis Y measurement of data</param>
		/// <param name="scaleY"> the axis Y scale of data</param>
		public void SettingAxesY(Measurement measureY, Core.Scale scaleY)
		{
			var springLeft = this.Left.SpringLasso;
			var springRight = this.Right.SpringLasso;
			var springLower = this.Lower.SpringLasso;
			var springUpper = this.Upper.SpringLasso;

			var refX = LowerLeft.Axes[1].Measurement;
			var refS = LowerLeft.Axes[1].Scale;
			var pleftY = Util.World2Logical2World(springLeft.Y, refX, refS, measureY, scaleY);
			var prightY = Util.World2Logical2World(springRight.Y, refX, refS, measureY, scaleY);
			var plowerY = Util.World2Logical2World(springLower.Y, refX, refS, measureY, scaleY);
			var pupperY = Util.World2Logical2World(springUpper.Y, refX, refS, measureY, scaleY);
			springLeft = new PointM(this.Left.SpringLasso.X, pleftY);
			springRight = new PointM(this.Right.SpringLasso.X, prightY);
			springLower = new PointM(this.Lower.SpringLasso.X, plowerY);
			springUpper = new PointM(this.Upper.SpringLasso.X, pupperY);
			var ymin = Measurement.AxisWorldMin(measureY, scaleY);
			var ymax = Measurement.AxisWorldMax(measureY, scaleY);
			// X limits come from the current left and right borders, so only the Y extent changes.
			this.ConstructParts(springLeft, springRight, springLower, springUpper, Left.BorderLasso.X, Right.BorderLasso.X, ymin, ymax);
		}
		/// <summary>
		/// Set up a axes of the gate
		/// </summary>
		/// <param name="fromXAxis">the source axis X </param>
		/// <param name="fromYAxis">the source axis Y </param>
		/// <param name="toXAxis">the target axis X </param>
		/// <param name="toYAxis">the target axis Y </param>
		public void SettingAxesFromTo(GateAxis fromXAxis, GateAxis fromYAxis, GateAxis toXAxis, GateAxis toYAxis)
		{
			this.SettingAxesFromTo(
				fromXAxis.Measurement, fromXAxis.Scale,
				fromYAxis.Measurement, fromYAxis.Scale,
				toXAxis.Measurement, toXAxis.Scale,
				toYAxis.Measurement, toYAxis.Scale
				);
		}

		/// <summary>
		/// Set up a axes of the gate
		/// </summary>
		private void SettingAxesFromTo(
			Measurement fromXM, Core.Scale fromXS,
			Measurement fromYM, Core.Scale fromYS,
			Measurement toXM, Core.Scale toXS,
			Measurement toYM, Core.Scale toYS)
		{
			var springLeft = this.Left.SpringLasso;
			var springRight = this.Right.SpringLasso;
			var springLower = this.Lower.SpringLasso;
			var springUpper = this.Upper.SpringLasso;

			//X
			var plwXL = Util.World2Logical2World(springLeft.X, fromXM, fromXS, toXM, toXS);
			var plwXR = Util.World2Logical2World(springRight.X, fromXM, fromXS, toXM, toXS);
			var plwXLR = Util.World2Logical2World(springLower.X, fromXM, fromXS, toXM, toXS);
			var plwXU = Util.World2Logical2World(springUpper.X, fromXM, fromXS, toXM, toXS);

			var plwYL = Util.World2Logical2World(springLeft.Y, fromYM, fromYS, toYM, toYS);
			var plwYR = Util.World2Logical2World(springRight.Y, fromYM, fromYS, toYM, toYS);
			var plwYLR = Util.World2Logical2World(springLower.Y, fromYM, fromYS, toYM, toYS);
			var plwYU = Util.World2Logical2World(springUpper.Y, fromYM, fromYS, toYM, toYS);

			springLeft = new PointM(plwXL, plwYL);
			springRight = new PointM(plwXR, plwYR);
			springLower = new PointM(plwXLR, plwYLR);
			springUpper = new PointM(plwXU, plwYU);

			var xmin = Measurement.AxisWorldMin(toXM, toXS);
			var xmax = Measurement.AxisWorldMax(toXM, toXS);
			var ymin = Measurement.AxisWorldMin(toYM, toYS);
			var ymax = Measurement.AxisWorldMax(toYM, toYS);

			this.ConstructParts(springLeft, springRight, springLower, springUpper, xmin, xmax, ymin, ymax);
		}

		/// <summary>
		/// Set up axes of the gate
		/// </summary>
		/// <param name="measureX">the X axis measurement</param>
		/// <param name="scaleX">the X axis scale</param>
		/// <param name="measureY">the Y axis measurement</param>
		/// <param name="scaleY"> the Y axis scale</param>
		public void SettingAxes(Measurement measureX, Core.Scale scaleX, Measurement measureY, Core.Scale scaleY)
		{
			// The source axes are taken from the lower-left part, which is assumed to share its
			// axes with the other three.
			this.SettingAxesFromTo(
				LowerLeft.XMeasurement, LowerLeft.XScale, LowerLeft.YMeasurement, LowerLeft.YScale,
				measureX, scaleX, measureY, scaleY);
		}

		#endregion
		#region update constraint

		#region for x axes
		/// <summary>
		/// Set up the flexes of the gate
		/// </summary>
		/// <param name="xmin">the value of the left constraint</param>
		/// <param name="xmax"> the value of the right constraint</param>
		/// <param name="ymin">the value of the lower constraint</param>
		/// <param name="ymax">the value of the upper constraint</param>
		public void SettingRange(double xmin, double xmax, double ymin, double ymax)
		{
			// If all four limits are already close to the requested ones, nothing is rebuilt and
			// no events are raised.
			if (DoubleUtilities.AreClose(this.MinX, xmin) && DoubleUtilities.AreClose(MaxX, xmax) && DoubleUtilities.AreClose(MinY, ymin) && DoubleUtilities.AreClose(MaxY, ymax))
			{
				return;
			}

			var left = LimitFlex(Left, xmin, xmax, ymin, ymax);
			var right = LimitFlex(Right, xmin, xmax, ymin, ymax);
			var lower = LimitFlex(Lower, xmin, xmax, ymin, ymax);
			var upper = LimitFlex(Upper, xmin, xmax, ymin, ymax);

			// After clamping, each border is put back on its own edge of the area, so a left
			// border always has X equal to xmin.
			left.BorderLasso = new PointM(xmin, left.BorderLasso.Y);
			right.BorderLasso = new PointM(xmax, right.BorderLasso.Y);
			lower.BorderLasso = new PointM(lower.BorderLasso.X, ymin);
			upper.BorderLasso = new PointM(upper.BorderLasso.X, ymax);

			this.ConstructPart(left, right, lower, upper);
		}
		/// <summary>
		/// Limit the flex inside of the constraint area of the gate
		/// </summary>
		/// <param name="flex">the current flex</param>
		/// <param name="xmin">the minimum value of the constraint area</param>
		/// <param name="xmax">the maximum value of the constraint area</param>
		/// <param name="ymin">the minimum value of the constraint area</param>
		/// <param name="ymax">the maximum value of the constraint area</param>
		/// <returns>the cut off flex</returns>
		private Flex LimitFlex(Flex flex, double xmin, double xmax, double ymin, double ymax)
		{
			var border = LimitPoint(flex.BorderLasso, xmin, xmax, ymin, ymax);
			var spring = LimitPoint(flex.SpringLasso, xmin, xmax, ymin, ymax);
			return new Flex(flex.Direction, border, spring);
		}
		/// <summary>
		/// Limit the point inside of the constraint area of the gate
		/// </summary>
		/// <param name="point">the current point</param>
		/// <param name="xmin">the minimum value of the constraint area</param>
		/// <param name="xmax">the maximum value of the constraint area</param>
		/// <param name="ymin">the minimum value of the constraint area</param>
		/// <param name="ymax">the maximum value of the constraint area</param>
		/// <returns>the cut off point</returns>
		private static PointM LimitPoint(PointM point, double xmin, double xmax, double ymin, double ymax)
		{
			// With xmin larger than xmax the result is xmax, since Math.Min is applied last.
			var x = Math.Min(xmax, Math.Max(xmin, point.X));
			var y = Math.Min(ymax, Math.Max(ymin, point.Y));
			return new PointM(x, y);
		}
		/// <summary>
		/// Reconstruct the gate
		/// </summary>
		/// <param name="springLeft">The center point of the left flex</param>
		/// <param name="springRight">The center point of the right flex</param>
		/// <param name="springLower">The center point of the lower flex</param>
		/// <param name="springUpper">The center point of the upper flex</param>
		/// <param name="xmin">The lower left x coordinates of ther gate</param>
		/// <param name="xmax">The upper right x coordinates of ther gate</param>
		/// <param name="ymin">The lower left y coordinates of ther gate</param>
		/// <param name="ymax">The upper right y coordinates of ther gate</param>
		private void ConstructParts(
			PointM springLeft, PointM springRight, PointM springLower, PointM springUpper,
			double xmin, double xmax, double ymin, double ymax)
		{
			// Each border starts on its edge of the area at the spring's height or width, and
			// clamping then keeps both points inside.
			var left = new Flex(FlexDirection.Left, new PointM(xmin, springLeft.Y), springLeft);
			var right = new Flex(FlexDirection.Right, new PointM(xmax, springRight.Y), springRight);
			var lower = new Flex(FlexDirection.Lower, new PointM(springLower.X, ymin), springLower);
			var upper = new Flex(FlexDirection.Upper, new PointM(springUpper.X, ymax), springUpper);

			left = LimitFlex(left, xmin, xmax, ymin, ymax);
			right = LimitFlex(right, xmin, xmax, ymin, ymax);
			lower = LimitFlex(lower, xmin, xmax, ymin, ymax);
			upper = LimitFlex(upper, xmin, xmax, ymin, ymax);

			// A spring outside its border, such as a left spring with X below xmin, means the
			// centre lies outside the new area, so construction fails with an exception instead of
			// producing crossed polygons.
			if (left.SpringLasso.X < left.BorderLasso.X)
			{
				throw new KaluzaException(ModelMessages.StaggeredConstructErrorCode());
			}
			if (right.SpringLasso.X > right.BorderLasso.X)
			{
				throw new KaluzaException(ModelMessages.StaggeredConstructErrorCode());
			}
			if (lower.SpringLasso.Y < lower.BorderLasso.Y)
			{
				throw new KaluzaException(ModelMessages.StaggeredConstructErrorCode());
			}
			if (upper.SpringLasso.Y > upper.BorderLasso.Y)
			{
				throw new KaluzaException(ModelMessages.StaggeredConstructErrorCode());
			}

			this.ConstructPart(left, right, lower, upper);
		}
		#endregion

		#region utilities

		/// <summary>
		/// True if each part has four points and the opposite flex positions coincide.
		/// </summary>
		public bool IsCenterDoublication
		{
			get
			{
				if (this.UpperLeft.Points.Count != 4 || this.UpperRight.Points.Count != 4 || this.LowerLeft.Points.Count != 4 || this.LowerRight.Points.Count != 4)
				{
					return false;
				}
				return DoubleUtilities.AreClose(this.UpperFlexPosition, this.LowerFlexPosition, 0.00001) && DoubleUtilities.AreClose(this.LeftFlexPosition, this.RightFlexPosition, 0.00001);
			}
		}
		/// <summary>
		/// Move the center point horizontally to the specified X value
		/// </summary>
		public void SetHorizontalPosition(double x)
		{
			// The new X is clamped to the current area; for MinX 0, MaxX 100 and x 150 the centre
			// moves to 100.
			x = Math.Min(MaxX, Math.Max(MinX, x));

			var springLower = new PointM(x, this.Lower.SpringLasso.Y);
			var left = new Flex(this.Left.Direction, Left.BorderLasso, new PointM(x, Left.SpringLasso.Y));
			var right = new Flex(this.Right.Direction, Right.BorderLasso, new PointM(x, Right.SpringLasso.Y));
			var lower = new Flex(this.Lower.Direction, new PointM(x, Lower.BorderLasso.Y), springLower);
			// The upper flex reuses the lower spring point, so both vertical flexes end at the
			// same point and the vertical divider becomes straight.
			var upper = new Flex(this.Upper.Direction, new PointM(x, Upper.BorderLasso.Y), springLower);
			this.ConstructPart(left, right, lower, upper);
			this._LowerLeft.Points.UpdateLinkConstraint();
		}
		/// <summary>
		/// Move the center point vertically to the specified Y value
		/// </summary>
		public void SetVerticalPosition(double y)
		{
			y = Math.Min(MaxY, Math.Max(MinY, y));

			var springLeft = new PointM(this.Left.SpringLasso.X, y);
			var left = new Flex(this.Left.Direction, new PointM(Left.BorderLasso.X, y), springLeft);
			// The right flex reuses the left spring point, so the horizontal divider becomes
			// straight at y.
			var right = new Flex(this.Right.Direction, new PointM(Right.BorderLasso.X, y), springLeft);
			var lower = new Flex(this.Lower.Direction, Lower.BorderLasso, new PointM(Lower.SpringLasso.X, y));
			var upper = new Flex(this.Upper.Direction, Upper.BorderLasso, new PointM(Upper.SpringLasso.X, y));
			this.ConstructPart(left, right, lower, upper);
			this._UpperLeft.Points.UpdateLinkConstraint();
		}
		/// <summary>
		/// Move the center point to the specified value 
		/// </summary>
		public void SetCenterPosition(double x, double y)
		{
			x = Math.Min(MaxX, Math.Max(MinX, x));
			y = Math.Min(MaxY, Math.Max(MinY, y));

			var center = new PointM(x, y);
			// All four flexes share one centre point, so the result is a standard quadrant with no
			// stagger.
			var left = new Flex(this.Left.Direction, new PointM(Left.BorderLasso.X, y), center);
			var right = new Flex(this.Right.Direction, new PointM(Right.BorderLasso.X, y), center);
			var lower = new Flex(this.Lower.Direction, new PointM(x, Lower.BorderLasso.Y), center);
			var upper = new Flex(this.Upper.Direction, new PointM(x, Upper.BorderLasso.Y), center);
			this.ConstructPart(left, right, lower, upper);
			this._LowerLeft.Points.UpdateLinkConstraint();
			this._UpperLeft.Points.UpdateLinkConstraint();
		}

		#endregion
		#region quadrant gate specific utils

		#region quadrant gate specific properties

		/// <summary>
		/// Get the x axis setting of this gate
		/// </summary>
		public GateAxis AxisX { get { return this.LowerLeft.Axes[0]; } }
		/// <summary>
		/// Get the y axis setting of this gate
		/// </summary>
		public GateAxis AxisY { get { return this.LowerLeft.Axes[1]; } }
		#endregion
		#region methods

		/// <summary>
		/// Adjust the gate according to the axis range setting.
		/// </summary>
		public void FitForRange()
		{
			this.SettingRange(this.AxisX.Minimum, this.AxisX.Maximum, this.AxisY.Minimum, this.AxisY.Maximum);
		}

		/// <summary>
		/// Adjust the gate that current data instance sampling rate.
		/// </summary>
		public void SyncTimeGateCenterPosition()
		{
			var measureX = this.AxisX.Measurement;
			var measureY = this.AxisY.Measurement;
			var left = Left;
			var right = Right;
			var lower = Lower;
			var upper = Upper;
			var scale = 0.0;
			var isModified = false;
			// Scaling happens only when the X axis measures time and the gate has a stored time
			// step; a NaN step means none was recorded.
			if (measureX != null && measureX.MeasurementType == SignalMeasurement.Time && !double.IsNaN(this.LowerLeft.axisXTimeStep))
			{
				var opTimeStepX = measureX.GetOrCalculateTimeStepForDataSet(false);
				if (opTimeStepX.HasValue)
				{
					// Coordinates are rescaled by stored step over current step; a border at 200
					// with stored step 0.5 and current step 1 moves to 100.
					scale = left.BorderLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					left.BorderLasso = new PointM(scale, left.BorderLasso.Y);
					scale = left.SpringLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					left.SpringLasso = new PointM(scale, left.SpringLasso.Y);
					scale = right.BorderLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					right.BorderLasso = new PointM(scale, right.BorderLasso.Y);
					scale = right.SpringLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					right.SpringLasso = new PointM(scale, right.SpringLasso.Y);
					scale = lower.BorderLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					lower.BorderLasso = new PointM(scale, lower.BorderLasso.Y);
					scale = lower.SpringLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					lower.SpringLasso = new PointM(scale, lower.SpringLasso.Y);
					scale = upper.BorderLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					upper.BorderLasso = new PointM(scale, upper.BorderLasso.Y);
					scale = upper.SpringLasso.X * this.LowerLeft.axisXTimeStep / opTimeStepX.Value;
					upper.SpringLasso = new PointM(scale, upper.SpringLasso.Y);
					isModified = true;
				}
			}
			if (measureY != null && measureY.MeasurementType == SignalMeasurement.Time && !double.IsNaN(this.LowerLeft.axisYTimeStep))
			{
				var opTimeStepY = measureY.GetOrCalculateTimeStepForDataSet(false);
				if (opTimeStepY.HasValue)
				{
					scale = left.BorderLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					left.BorderLasso = new PointM(left.BorderLasso.X, scale);
					scale = left.SpringLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					left.SpringLasso = new PointM(left.SpringLasso.X, scale);
					scale = right.BorderLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					right.BorderLasso = new PointM(right.BorderLasso.X, scale);
					scale = right.SpringLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					right.SpringLasso = new PointM(right.SpringLasso.X, scale);
					scale = lower.BorderLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					lower.BorderLasso = new PointM(lower.BorderLasso.X, scale);
					scale = lower.SpringLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					lower.SpringLasso = new PointM(lower.SpringLasso.X, scale);
					scale = upper.BorderLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					upper.BorderLasso = new PointM(upper.BorderLasso.X, scale);
					scale = upper.SpringLasso.Y * this.LowerLeft.axisYTimeStep / opTimeStepY.Value;
					upper.SpringLasso = new PointM(upper.SpringLasso.X, scale);
					isModified = true;
				}
			}
			// The parts are rebuilt only if at least one axis was rescaled, so a gate on non-time
			// axes stays untouched.
			if (isModified)
			{
				this.ConstructPart(left, right, lower, upper);
			}
		}
		#endregion
		#endregion
		#endregion
	}
}
