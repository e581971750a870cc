/*
 * Models an ellipse gate with center (X, Y), semi-axes A and B and a rotation Angle in degrees,
 * all in logical plot units, and lets the user draw, hit-test and reshape it through handles. Each
 * property setter raises OnChanged only when the value actually changes. DisplayTransform maps
 * logical to display coordinates in three steps: it rotates by -Angle about the center, scales
 * logical size to measured size with Y flipped, then shifts down by the measured height so logical
 * Y grows upward. Drags arrive through MoveHandle, which converts them into the ellipse's own axes
 * and updates A, B, the center or Angle. EllipsePlotGateHandle asks this class for the limits on
 * each drag.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
	public class EllipsePlotGate : ComputeEnginePlotGate
	{
		private double _X;
		private double _Y;
		/// <summary>
		/// Semi-axes along the unrotated X and Y directions; dragging a handle past the center can
		/// make them negative, which is why hit testing and the pivot handle use their absolute
		/// values.
		/// </summary>
		private double _A;
		private double _B;
		/// <summary>
		/// Rotation in degrees; MovePivotHandle stores it in [0, 360).
		/// </summary>
		private double _Angle;
		internal EllipsePlotGate(GateLayer layer) : base(layer)
		{
		}
		public double X {
			get {
				return _X;
			}
			set {
				if (_X == value) return;
				_X = value; OnChanged();
			}
		}
		public double Y {
			get {
				return _Y;
			}
			set {
				if (_Y == value) return;
				_Y = value; OnChanged();
			}
		}
		public Point Center {
			get {
				return new Point(X, Y);
			}
		}
		public double A {
			get {
				return _A;
			}
			set {
				if (_A == value) return;
				_A = value; OnChanged();
			}
		}
		public double B {
			get {
				return _B;
			}
			set {
				if (_B == value) return;
				_B = value; OnChanged();
			}
		}
		public double Angle {
			get {
				return _Angle;
			}
			set {
				if (_Angle == value) return;
				_Angle = value; OnChanged();
			}
		}
		private Rect CenterHandleRectangle {
			get {
				// Axis-aligned logical bounds of the ellipse's bounding box after rotation.
				return GetRotatedBounds(X - A, Y - B, X + A, Y + B);
			}
		}
		internal Rect CenterMoveLimits {
			get {
				// The origin is the offset of the bounds' corner from the center, and the size
				// adds the bounds' size to the logical area: center (100, 100), A = 50, B = 20,
				// Angle 0 gives bounds (50, 80, 100, 40) and limits (-50, -20, LogicalWidth + 100,
				// LogicalHeight + 40).
				Rect r = CenterHandleRectangle;
				return new Rect(r.X - X, r.Y - Y, Layer.LogicalWidth + r.Width, Layer.LogicalHeight + r.Height);
			}
		}
		internal Transform DisplayTransform {
			get {
				// Order matters: rotation is about the logical center, so it must come before
				// scaling and the flip move that center.
				return GateVisual.FreezeTransform(new TransformGroup { Children = { DisplayRotationTransform, DisplayScalingTransform, DisplayTranslationTransform } });
			}
		}
		private Transform DisplayRotationTransform {
			get {
				return GateVisual.FreezeTransform(new RotateTransform(-Angle, X, Y));
			}
		}
		private Transform DisplayScalingTransform {
			get {
				// Maps LogicalWidth - 1 logical units onto MeasuredSize.Width - 1 pixels, e.g.
				// 1024 logical and 513 measured gives 512 / 1023, about 0.5; a logical size of one
				// or less yields 0. The negative Y scale flips the axis, and
				// DisplayTranslationTransform brings it back into view.
				double scaleX = Kaluza.Core.DoubleUtilities.LessThanOrClose(Layer.LogicalWidth - 1, 0) ? 0 : (Layer.MeasuredSize.Width - 1) / (Layer.LogicalWidth - 1);
				double scaleY = Kaluza.Core.DoubleUtilities.LessThanOrClose(Layer.LogicalHeight - 1, 0) ? 0 : (Layer.MeasuredSize.Height - 1) / (Layer.LogicalHeight - 1);
				return GateVisual.FreezeTransform(new ScaleTransform(scaleX, -scaleY));
			}
		}
		private Transform DisplayTranslationTransform {
			get {
				return new TranslateTransform(0, Layer.MeasuredSize.Height);
			}
		}
		private double DisplayTransformedStrokeThickness {
			get {
				// Inverse of the display scale, averaged over both axes, so a pen drawn under
				// DisplayTransform comes out near Layer.StrokeThickness pixels wide: with 1024
				// logical and 513 measured, each ratio is 1023 / 512, about 2, before
				// GateLayer.Normalize.
				double strokeThicknessX = Kaluza.Core.DoubleUtilities.LessThanOrClose(Layer.MeasuredSize.Width - 1, 0) ? 0 : GateLayer.Normalize((Layer.LogicalWidth - 1) / (Layer.MeasuredSize.Width - 1));
				double strokeThicknessY = Kaluza.Core.DoubleUtilities.LessThanOrClose(Layer.MeasuredSize.Height - 1, 0) ? 0 : GateLayer.Normalize((Layer.LogicalHeight - 1) / (Layer.MeasuredSize.Height - 1));
				return 0.5 * (strokeThicknessX + strokeThicknessY) * Layer.StrokeThickness;
			}
		}
		private Point PivotHandle {
			get {
				// PlotConstants.PivotHandleOffset is converted from display pixels to logical
				// units with the vertical ratio, placing the handle that far beyond the top of the
				// unrotated ellipse; the returned point is not yet rotated.
				double pivotHandleOffset = Kaluza.Core.DoubleUtilities.LessThanOrClose(Layer.MeasuredSize.Height - 1, 0) ? 0 :
					PlotConstants.PivotHandleOffset * (Layer.LogicalHeight - 1) / (Layer.MeasuredSize.Height - 1);
				return new Point(X, Y + Math.Abs(B) + pivotHandleOffset);
			}
		}
		private Rect PivotHandleRectangle {
			get {
				// Zero-size rectangle at the rotated handle position.
				Point p = DisplayRotationTransform.Transform(PivotHandle);
				return new Rect(p, p);
			}
		}
		internal Rect GetVertexMoveLimits(int vertex)
		{
			double width = Layer.LogicalWidth;
			double height = Layer.LogicalHeight;
			// Center clamped into the logical area, so limits are measured from a point inside it
			// even when the gate hangs outside.
			Point c = new Point(Math.Min(Math.Max(X, 0), width), Math.Min(Math.Max(Y, 0), height));
			Point p;
			// Vertex indices relative to the center: 0 = (-A, -B), 1 = (-A, +B), 2 = (+A, +B), 3 =
			// (+A, -B), the same as in MoveVertexHandle and GetVertexHandleRectangle.
			switch (vertex)
			{
				case 0: p = new Point(c.X - A, c.Y - B); break;
				case 1: p = new Point(c.X - A, c.Y + B); break;
				case 2: p = new Point(c.X + A, c.Y + B); break;
				case 3: p = new Point(c.X + A, c.Y - B); break;
				default: throw new NotSupportedException();
			}
			Transform rot = DisplayRotationTransform;
			p = rot.Transform(p);
			// The limits reach 2c below and 2(size - c) above the vertex because MoveVertexHandle
			// moves the center by half the drag: width = height = 1024, c = (100, 100), A = B =
			// 10, Angle 0, vertex 2 gives p = (110, 110) and a rectangle from (-90, -90) to (1958,
			// 1958).
			Point l = p + new Vector(-2 * c.X, -2 * c.Y), u = p + new Vector(2 * (width - c.X), 2 * (height - c.Y));
			return new Rect(l, u);
		}
		internal Rect GetEdgeMoveLimits(int edge)
		{
			double width = Layer.LogicalWidth;
			double height = Layer.LogicalHeight;
			Point c = new Point(Math.Min(Math.Max(X, 0), width), Math.Min(Math.Max(Y, 0), height));
			Point p;
			switch (edge)
			{
				// Edge indices: 0 = -A, 1 = +B, 2 = +A, 3 = -B, matching MoveEdgeHandle and
				// GetEdgeHandleRectangle.
				case 0: p = new Point(c.X - A, c.Y); break;
				case 1: p = new Point(c.X, c.Y + B); break;
				case 2: p = new Point(c.X + A, c.Y); break;
				case 3: p = new Point(c.X, c.Y - B); break;
				default: throw new NotSupportedException();
			}
			Transform rot = DisplayRotationTransform;
			p = rot.Transform(p);
			// An edge handle moves only along the axis through the center and the edge midpoint,
			// so the limits come from where that line crosses the logical area's border.
			Vector dir = p - c;
			Point[] end = new Point[2];
			// An axis parallel to Y or X runs straight across the area, and these branches avoid
			// dividing by zero below.
			if (Math.Abs(dir.X) < 1e-6)
			{
				end[0] = new Point(p.X, 0);
				end[1] = new Point(p.X, height);
			}
			else if (Math.Abs(dir.Y) < 1e-6)
			{
				end[0] = new Point(0, p.Y);
				end[1] = new Point(width, p.Y);
			}
			else
			{
				// For the line through c along dir, x0 is its Y at the left border, x1 its X at Y
				// = 0, x2 its Y at the right border and x3 its X at Y = height; the first two that
				// fall on the border become the endpoints.
				double cross = p.X * c.Y - c.X * p.Y;
				double x0 = cross / dir.X;
				double x1 = -cross / dir.Y;
				double x2 = (dir.Y * width + cross) / dir.X;
				double x3 = (dir.X * height - cross) / dir.Y;
				int count = 0;
				if (x0 >= 0 && x0 <= height) end[count++] = new Point(0, x0);
				if (x1 >= 0 && x1 <= width) end[count++] = new Point(x1, 0);
				if (count < 2 && x2 >= 0 && x2 <= height) end[count++] = new Point(width, x2);
				if (count < 2 && x3 >= 0 && x3 <= width) end[count++] = new Point(x3, height);
			}
			// The edge point p = c + dir is pushed twice the center-to-border distance each way,
			// since MoveEdgeHandle moves the center by half the drag: Angle 0, edge 1, c = (100,
			// 100), B = 20, height 1024 gives p = (100, 120) and limits from (100, -80) to (100,
			// 1968).
			Point e0 = c + 2 * (end[0] - c) + dir, e1 = c + 2 * (end[1] - c) + dir;
			return new Rect(e0, e1);
		}
		protected override Point LabelOrigin {
			get {
				return Center;
			}
		}
		protected override bool IsGateGraphInLogicalRigion()
		{
			// A fixed 1024 by 1024 area, not the layer's logical size.
			Rect logicalRegion = new Rect(new Point(0, 0), new Size(1024, 1024));
			// A zero axis makes a degenerate geometry, so the center alone decides; if it lies
			// outside, the geometry test below still runs.
			if ((A == 0) || (B == 0))
			{ //Handle special case of zero radius
				if (logicalRegion.Contains(Center)) return true;
			}
			RectangleGeometry regionRect = new RectangleGeometry(logicalRegion);
			EllipseGeometry ellipse = new EllipseGeometry(Center, A, B);
			// Any relation other than Empty or NotCalculated means some of the ellipse overlaps
			// the area.
			IntersectionDetail detail = ellipse.FillContainsWithDetail(regionRect);
			if ((detail != IntersectionDetail.NotCalculated) && (detail != IntersectionDetail.Empty))
			{ //At Least a part of the ellipse on the regionRect
				return true;
			}
			return false;
		}
		public override PlotElementHandle HitTest(Point displayPoint)
		{
			// Tests in priority order: corner and edge handles, pivot handle, label, then the
			// ellipse body, so handles win where they overlap the outline.
			Transform displayTransform = DisplayTransform;
			PlotElementHandle result = RectangleGateVisual.HitTestHandles(this, GetDisplayTransformedHandles(displayTransform), displayPoint);
			if (!result.IsEmpty) return result;
			if (GateVisual.HitTestHandle(this, GetDisplayTransformedPivotHandle(displayTransform), displayPoint))
				return CreateHandle(PlotElementHandleType.Pivot);
			if (HitTestLabel(displayPoint))
				return CreateHandle(PlotElementHandleType.Label);
			EllipseGeometry e = new EllipseGeometry(Center, Math.Abs(A), Math.Abs(B)) { Transform = displayTransform };
			if (e.FillContains(displayPoint))
			{
				Pen drawingPen = new Pen(Layer.Stroke, DisplayTransformedStrokeThickness * Layer.ClickSlop);
				result = CreateHandle(PlotElementHandleType.Center);
				// A click inside selects the whole gate, but it is marked transparent unless it
				// lies on the outline within a pen widened by Layer.ClickSlop.
				result.IsTransparent = !e.StrokeContains(drawingPen, displayPoint);
				return result;
			}
			return PlotGateHandle.Empty;
		}
		public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
		{
			return new EllipsePlotGateHandle(this, handleType);
		}
		public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
		{
			return new EllipsePlotGateHandle(this, handleType, index);
		}
		public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
		{
			base.MoveHandle(handle, moveAmount);
			// Near-zero drags change nothing; Label and other handle types are left to the base
			// call.
			if (!(Kaluza.Core.DoubleUtilities.IsZero(moveAmount.X) && Kaluza.Core.DoubleUtilities.IsZero(moveAmount.Y)))
				switch (handle.HandleType)
				{
					case PlotElementHandleType.Vertex: MoveVertexHandle(handle.Index, moveAmount); break;
					case PlotElementHandleType.Edge: MoveEdgeHandle(handle.Index, moveAmount); break;
					case PlotElementHandleType.Pivot: MovePivotHandle(moveAmount); break;
					case PlotElementHandleType.Center: MoveCenterHandle(moveAmount); break;
				}
		}
		public override string GetHandleCursor(PlotElementHandle handle)
		{
			// The cursor is chosen from the unrotated bounding box and Angle, as for a rectangle
			// gate.
			return RectangleGateVisual.GetHandleCursor(handle, X - A, Y - B, X + A, Y + B, Angle);
		}
		public override Rect GetHandleRectangle(PlotElementHandle handle)
		{
			// Rectangles are in logical units with rotation applied but no display scaling; point
			// handles have zero size and the center uses the rotated bounds.
			if (handle == null) throw new ArgumentNullException("handle");
			switch (handle.HandleType)
			{
				case PlotElementHandleType.Vertex: return GetVertexHandleRectangle(handle.Index);
				case PlotElementHandleType.Edge: return GetEdgeHandleRectangle(handle.Index);
				case PlotElementHandleType.Pivot: return PivotHandleRectangle;
				case PlotElementHandleType.Center: return CenterHandleRectangle;
				default: return base.GetHandleRectangle(handle);
			}
		}
		internal override void Draw(DrawingContext dc)
		{
			DrawLabel(dc);
			Transform displayTransform = DisplayTransform;
			// The ellipse is drawn in logical units under DisplayTransform, hence the compensated
			// pen; Pop in finally keeps the context balanced if drawing throws.
			dc.PushTransform(displayTransform);
			try
			{
				Pen drawingPen = new Pen(Layer.Stroke, DisplayTransformedStrokeThickness);
				if (drawingPen.CanFreeze) drawingPen.Freeze();
				dc.DrawEllipse(null, drawingPen, Center, A, B);
			}
			finally { dc.Pop(); }
			// Handles are drawn after the pop, at display-transformed points, and only while
			// highlighted or rolled over.
			if (this.Highlight || this.Rollover)
			{
				foreach (Point p in GetDisplayTransformedHandles(displayTransform))
					GateVisual.DrawHandle(this, dc, Angle, p);
				Point pivot = displayTransform.Transform(Center);
				Point pivotHandle = GetDisplayTransformedPivotHandle(displayTransform);
				GateVisual.DrawPivotHandle(this, dc, pivot, pivotHandle);
			}
		}
		private void MoveVertexHandle(int vertex, Vector amount)
		{
			// The drag is rotated into the ellipse's axes and halved so the dragged corner follows
			// it while the opposite corner stays put: Angle 0, vertex 2 dragged by (10, 4) adds 5
			// to A and 2 to B and moves the center by (5, 2).
			Vector offset = GetAxisAlignedMoveAmount(amount);
			offset.X *= 0.5;
			offset.Y *= 0.5;
			switch (vertex)
			{
				case 0: A -= offset.X; B -= offset.Y; break;
				case 1: A -= offset.X; B += offset.Y; break;
				case 2: A += offset.X; B += offset.Y; break;
				case 3: A += offset.X; B -= offset.Y; break;
				default: throw new NotSupportedException();
			}
			MoveEllipseCenter(offset);
		}
		private void MoveEdgeHandle(int edge, Vector amount)
		{
			// Only the component along the edge's axis is kept and halved, so the opposite edge
			// stays fixed and the other semi-axis is unchanged.
			Vector offset = GetAxisAlignedMoveAmount(amount);
			switch (edge)
			{
				case 0: offset.Y = 0; offset.X *= 0.5; A -= offset.X; break;
				case 1: offset.X = 0; offset.Y *= 0.5; B += offset.Y; break;
				case 2: offset.Y = 0; offset.X *= 0.5; A += offset.X; break;
				case 3: offset.X = 0; offset.Y *= 0.5; B -= offset.Y; break;
				default: throw new NotSupportedException();
			}
			MoveEllipseCenter(offset);
		}
		private void MovePivotHandle(Vector amount)
		{
			Point px = DisplayRotationTransform.Transform(PivotHandle) + amount;
			// Measured from straight up and clockwise: a handle directly above the center gives 0,
			// one to the right gives 90. Atan2 yields (-180, 180], so the value lies in [-90, 270)
			// before wrapping, and a negative result raises OnChanged a second time.
			Angle = 90 - Math.Atan2(px.Y - Y, px.X - X) * 180 / Math.PI;
			if (Angle < 0)
				Angle += 360;
			else if (Angle >= 360)
				Angle -= 360;
		}
		private void MoveCenterHandle(Vector amount)
		{
			X += amount.X;
			Y += amount.Y;
		}
		private Vector GetAxisAlignedMoveAmount(Vector amount)
		{
			Point origin = new Point();
			// Rotating by +Angle undoes the -Angle display rotation, expressing a logical drag in
			// the ellipse's unrotated axes.
			return new RotateTransform(Angle).Transform(origin + amount) - origin;
		}
		private void MoveEllipseCenter(Vector axisAlignedOffset)
		{
			// Rotating Center + offset by -Angle about the center turns the axis-aligned offset
			// back into logical coordinates; X is set before Y, so OnChanged fires between them
			// with only X updated.
			Point offsetCenter = DisplayRotationTransform.Transform(Center + axisAlignedOffset);
			X = offsetCenter.X;
			Y = offsetCenter.Y;
		}
		private Point GetDisplayTransformedPivotHandle(Transform displayTransform)
		{
			return displayTransform.Transform(PivotHandle);
		}
		internal Point[] GetDisplayTransformedHandles(Transform displayTransform)
		{
			// Eight points around the box, alternating corners and edge midpoints: vertex k sits
			// at 2k and edge k at 2k + 1.
			Point[] result = new Point[]
			{
				new Point(X - A, Y - B), new Point(X - A, Y), new Point(X - A, Y + B), new Point(X, Y + B),
				new Point(X + A, Y + B), new Point(X + A, Y), new Point(X + A, Y - B), new Point(X, Y - B)
			};
			for (int i = 0; i < result.Length; i++)
				result[i] = displayTransform.Transform(result[i]);
			return result;
		}
		private Rect GetVertexHandleRectangle(int vertex)
		{
			switch (vertex)
			{
				case 0: return GetSelectionHandleRect(X - A, Y - B);
				case 1: return GetSelectionHandleRect(X - A, Y + B);
				case 2: return GetSelectionHandleRect(X + A, Y + B);
				case 3: return GetSelectionHandleRect(X + A, Y - B);
				default: throw new NotSupportedException();
			}
		}
		private Rect GetEdgeHandleRectangle(int edge)
		{
			switch (edge)
			{
				case 0: return GetSelectionHandleRect(X - A, Y);
				case 1: return GetSelectionHandleRect(X, Y + B);
				case 2: return GetSelectionHandleRect(X + A, Y);
				case 3: return GetSelectionHandleRect(X, Y - B);
				default: throw new NotSupportedException();
			}
		}
		private Rect GetSelectionHandleRect(double x, double y)
		{
			Point p = DisplayRotationTransform.Transform(new Point(x, y));
			return new Rect(p, p);
		}
		private Rect GetRotatedBounds(double x0, double y0, double x1, double y1)
		{
			// Bounds are taken over all four corners after rotation.
			Transform t = DisplayRotationTransform;
			Point p00 = t.Transform(new Point(x0, y0));
			Point p01 = t.Transform(new Point(x0, y1));
			Point p11 = t.Transform(new Point(x1, y1));
			Point p10 = t.Transform(new Point(x1, y0));
			x0 = Math.Min(Math.Min(p00.X, p01.X), Math.Min(p11.X, p10.X));
			x1 = Math.Max(Math.Max(p00.X, p01.X), Math.Max(p11.X, p10.X));
			y0 = Math.Min(Math.Min(p00.Y, p01.Y), Math.Min(p11.Y, p10.Y));
			y1 = Math.Max(Math.Max(p00.Y, p01.Y), Math.Max(p11.Y, p10.Y));
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}
	}
}
