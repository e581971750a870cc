/*
 * Draws and edits a text box on a gate layer, spanning the logical corners (X0, Y0) and (X1, Y1):
 * a rounded rectangle with a background and border, plus clipped, trimmed text inset by a margin.
 * Style defaults are copied from the layer once at construction. Each setter ignores an unchanged
 * value and otherwise calls OnChanged; the border and font setters also drop the cached Pen or
 * Typeface so it is rebuilt on next read. Hit testing and drawing both start from GetCorners,
 * which maps both corners to display space. Handle layout comes from RectangleGateVisual, and
 * handle moves shift the four coordinates directly.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;

    using SELRODEX.Kaluza.Core;

    public class PlotAnnotation : PlotElement
    {
        #region Members

        /// <summary>
        /// Stays null until set; drawing treats null as empty text.
        /// </summary>
        private string _Text;

        /// <summary>
        /// The corners are in logical units and nothing keeps X0 below X1 or Y0 below Y1. Shape
        /// builds a Rect from the two points, which covers both points in either order.
        /// </summary>
        private double _X0;

        private double _X1;

        private double _Y0;

        private double _Y1;

        private Brush _Border;

        private double _BorderThickness;

        /// <summary>
        /// Cached pen that is null until BorderPen is first read, and reset to null whenever Border
        /// or BorderThickness changes.
        /// </summary>
        private Pen _BorderPen;

        private double _BorderRadius;

        private double _Margin;

        private FontFamily _FontFamily;

        private FontStyle _FontStyle;

        private FontWeight _FontWeight;

        private FontStretch _FontStretch;

        /// <summary>
        /// Cached typeface that is null until Typeface is first read, and reset to null whenever
        /// one of the four font fields changes.
        /// </summary>
        private Typeface _Typeface;

        private double _FontSize;

        private Brush _Background;

        private Brush _Foreground;

        private bool _IsUnderlined;

        #endregion

        /// <summary>
        /// Reads the layer's values once, so later reassignment of the layer's properties does not
        /// reach an existing annotation. Text, the corners and IsUnderlined keep their defaults of
        /// null, 0 and false.
        /// </summary>
        internal PlotAnnotation(GateLayer layer)
            : base(layer)
        {
            _Border = layer.Border;
            _BorderThickness = layer.BorderThickness;
            _BorderRadius = layer.BorderRadius;
            _Margin = layer.LabelMargin;
            _FontFamily = layer.FontFamily;
            _FontStyle = layer.FontStyle;
            _FontWeight = layer.FontWeight;
            _FontStretch = layer.FontStretch;
            _FontSize = layer.FontSize;
            _Background = layer.LabelBackground;
            _Foreground = layer.Foreground;
        }

        #region Public Properties

        public GateLayer Layer
        {
            // Casts the base layer back to the GateLayer that the constructor received.
            get { return (GateLayer)base.Layer; }
        }

        public string Text
        {
            get
            {
                return _Text;
            }

            set
            {
                if (_Text == value)
                {
                    return;
                }

                _Text = value;
                OnChanged();
            }
        }

        public double X0
        {
            get
            {
                return _X0;
            }

            set
            {
                // Values that AreClose judges equal count as unchanged and raise no change. The
                // other coordinate setters follow the same pattern.
                if (_X0.AreClose(value))
                {
                    return;
                }

                _X0 = value;
                OnChanged();
            }
        }

        public double X1
        {
            get
            {
                return _X1;
            }

            set
            {
                if (_X1.AreClose(value))
                {
                    return;
                }

                _X1 = value;
                OnChanged();
            }
        }

        public double Y0
        {
            get
            {
                return _Y0;
            }

            set
            {
                if (_Y0.AreClose(value))
                {
                    return;
                }

                _Y0 = value;
                OnChanged();
            }
        }

        public double Y1
        {
            get
            {
                return _Y1;
            }

            set
            {
                if (_Y1.AreClose(value))
                {
                    return;
                }

                _Y1 = value;
                OnChanged();
            }
        }

        public Brush Border
        {
            get
            {
                return _Border;
            }

            set
            {
                if (object.Equals(_Border, value))
                {
                    return;
                }

                _Border = value;
                // Clearing the pen makes BorderPen rebuild with the new brush on its next read;
                // without this the old brush would keep being drawn.
                _BorderPen = null;
                OnChanged();
            }
        }

        public double BorderThickness
        {
            get
            {
                return _BorderThickness;
            }

            set
            {
                if (_BorderThickness.AreClose(value))
                {
                    return;
                }

                _BorderThickness = value;
                _BorderPen = null;
                OnChanged();
            }
        }

        public Pen BorderPen
        {
            get
            {
                // The pen is built from the current Border and BorderThickness. It is frozen when
                // possible, which makes it unmodifiable and lets the cached instance be reused for
                // every draw.
                if (_BorderPen == null)
                {
                    Pen pen = new Pen(Border, BorderThickness);

                    if (pen.CanFreeze)
                    {
                        pen.Freeze();
                    }

                    _BorderPen = pen;
                }

                return _BorderPen;
            }
        }

        public double BorderRadius
        {
            get
            {
                return _BorderRadius;
            }

            set
            {
                if (_BorderRadius.AreClose(value))
                {
                    return;
                }

                _BorderRadius = value;
                OnChanged();
            }
        }

        public double Margin
        {
            get
            {
                return _Margin;
            }

            set
            {
                if (_Margin.AreClose(value))
                {
                    return;
                }

                _Margin = value;
                OnChanged();
            }
        }


        public FontFamily FontFamily
        {
            get
            {
                return _FontFamily;
            }

            set
            {
                if (object.Equals(_FontFamily, value))
                {
                    return;
                }

                _FontFamily = value;
                // Each font setter clears the typeface so that the next read of Typeface combines
                // all four current values.
                _Typeface = null;
                OnChanged();
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return _FontStyle;
            }

            set
            {
                if (_FontStyle == value)
                {
                    return;
                }

                _FontStyle = value;
                _Typeface = null;
                OnChanged();
            }
        }

        public FontWeight FontWeight
        {
            get
            {
                return _FontWeight;
            }

            set
            {
                if (_FontWeight == value)
                {
                    return;
                }

                _FontWeight = value;
                _Typeface = null;
                OnChanged();
            }
        }

        public FontStretch FontStretch
        {
            get
            {
                return _FontStretch;
            }

            set
            {
                if (_FontStretch == value)
                {
                    return;
                }

                _FontStretch = value;
                _Typeface = null;
                OnChanged();
            }
        }

        public Typeface Typeface
        {
            get
            {
                // The typeface is built on first read and kept until a font setter clears it.
                return _Typeface ?? (_Typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch));
            }
        }

        public double FontSize
        {
            get
            {
                return _FontSize;
            }

            set
            {
                if (_FontSize.AreClose(value))
                {
                    return;
                }

                // Size is not part of the Typeface, so the cache is left alone. The size is
                // applied as the em size when the text is formatted.
                _FontSize = value;
                OnChanged();
            }
        }

        public Brush Background
        {
            get
            {
                return _Background;
            }

            set
            {
                if (object.Equals(_Background, value))
                {
                    return;
                }

                _Background = value;
                OnChanged();
            }
        }

        public Brush Foreground
        {
            get
            {
                return _Foreground;
            }

            set
            {
                if (object.Equals(_Foreground, value))
                {
                    return;
                }

                _Foreground = value;
                OnChanged();
            }
        }

        public bool IsUnderlined
        {
            get
            {
                return _IsUnderlined;
            }

            set
            {
                if (_IsUnderlined == value)
                {
                    return;
                }

                _IsUnderlined = value;
                OnChanged();
            }
        }

        #endregion

        /// <summary>
        /// Because a Rect built from two points covers both in any order, display corners (50, 80)
        /// and (10, 20) give a rectangle at (10, 20) that is 40 wide and 60 high.
        /// </summary>
        private Rect Shape
        {
            get
            {
                Point[] corners = GetCorners();
                return new Rect(corners[0], corners[1]);
            }
        }

        public override PlotElementHandle HitTest(Point displayPoint)
        {
            // The loops treat even positions in the handle array as vertices and odd positions as
            // edges. RectangleGateVisual converts each position to a vertex or edge number.
            // Vertices are tested first, so where a corner handle and an edge handle overlap, the
            // corner wins.
            Point[] handles = GetHandles();

            // Hit test vertices first.
            for (int index = 0; index < handles.Length; index = index + 2)
            {
                if (HitTestHandle(displayPoint, handles[index]))
                {
                    return CreateHandle(PlotElementHandleType.Vertex, RectangleGateVisual.HandleIndexToVertexIndex(index));
                }
            }

            // Hit test edges.
            for (int index = 1; index < handles.Length; index = index + 2)
            {
                if (HitTestHandle(displayPoint, handles[index]))
                {
                    return CreateHandle(PlotElementHandleType.Edge, RectangleGateVisual.HandleIndexToEdgeIndex(index));
                }
            }

            // Hit test shape.
            var rect = Shape;

            // ClickSlop widens the test, so a click just outside the border still selects the
            // whole annotation through its center handle.
            if (PlotUtilities.IsPointInRectangle(displayPoint, rect, Layer.ClickSlop))
            {
                var handle = CreateHandle(PlotElementHandleType.Center);

                // Check for a transparent hit.
                rect.Inflate(-Layer.ClickSlop, -Layer.ClickSlop);
                // Shrinking the rectangle by the slop and retesting with zero slop sets
                // IsTransparent only for points in the inner area. For example, with a box from
                // x=10 to x=50 and a slop of 3, the inner area runs from 13 to 47: a click at 30
                // is transparent, while a click at 12 is a hit but not transparent.
                handle.IsTransparent = PlotUtilities.IsPointInRectangle(displayPoint, rect, 0);

                return handle;
            }

            // Returned when the point misses every handle and the box.
            return PlotElementHandle.Empty;
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
        {
            return new PlotAnnotationHandle(this, handleType);
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
        {
            // Index values above 3 are rejected by the PlotAnnotationHandle constructor.
            return new PlotAnnotationHandle(this, handleType, index);
        }

        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }
            // A zero move returns before any setter runs, so no change is raised.
            if (moveAmount.X.IsZero() && moveAmount.Y.IsZero())
            {
                return;
            }

            // Handle types other than Vertex, Edge and Center are ignored here, whereas
            // GetHandleRectangle throws for them.
            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    MoveVertexHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Edge:
                    MoveEdgeHandle(handle.Index, moveAmount);
                    break;
                case PlotElementHandleType.Center:
                    MoveCenterHandle(moveAmount);
                    break;
            }
        }

        public override string GetHandleCursor(PlotElementHandle handle)
        {
            // The cursor is computed from the logical corners, not from display coordinates.
            return RectangleGateVisual.GetHandleCursor(handle, X0, Y0, X1, Y1);
        }

        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Vertex:
                    return RectangleGateVisual.GetVertexHandleRectangle(handle.Index, X0, Y0, X1, Y1);
                case PlotElementHandleType.Edge:
                    return RectangleGateVisual.GetEdgeHandleRectangle(handle.Index, X0, Y0, X1, Y1);
                case PlotElementHandleType.Center:
                    return RectangleGateVisual.GetCenterHandleRectangle(X0, Y0, X1, Y1);
            }

            // Reached for any handle type without a case above.
            throw new NotSupportedException();
        }

        internal override void Draw(DrawingContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            var shape = Shape;

            // Margin is multiplied by the layer scale, but the corner radius is passed to
            // DrawRoundedRectangle unscaled.
            var margin = Margin * Layer.Scale;
            var borderRadius = BorderRadius;
            dc.DrawRoundedRectangle(Background, BorderPen, shape, borderRadius, borderRadius);

            // Text is drawn only when the box is wider and taller than two margins. For example, a
            // margin of 4 at scale 1 needs more than 8 units each way; below that, only the frame
            // is drawn. This also keeps MaxTextWidth and MaxTextHeight positive.
            if (shape.Width > 2 * margin && shape.Height > 2 * margin)
            {
                shape.Inflate(-margin, -margin);

                // Clip the label rectangle.
                var geom = new RectangleGeometry(shape);
                // The clip keeps glyphs inside the inset rectangle. The finally block pops it even
                // if formatting throws, so later drawing on the same context is not clipped.
                dc.PushClip(geom);

                try
                {
                    var ft = GetFormattedText(shape);
                    dc.DrawText(ft, shape.TopLeft);
                }
                finally
                {
                    dc.Pop();
                }
            }

            // Handles appear only while the annotation is highlighted or under the pointer.
            if (!Highlight && !Rollover)
            {
                return;
            }

            var handleWidth = Layer.HandleWidth * Layer.Scale;
            var handleHeight = Layer.HandleHeight * Layer.Scale;
            var handles = GetHandles();

            foreach (var handle in handles)
            {
                // Each handle is drawn with the border brush at the scaled handle size.
                GateVisual.DrawHandle(dc, Border, handle, handleWidth, handleHeight);
            }
        }

        private void MoveVertexHandle(int vertex, Vector amount)
        {
            switch (vertex)
            {
                // Vertices in order 0 to 3 pair (X0,Y0), (X0,Y1), (X1,Y1) and (X1,Y0). A vertex
                // move sets two coordinates, so it raises OnChanged twice.
                case 0:
                    X0 = X0 + amount.X;
                    Y0 = Y0 + amount.Y;
                    break;
                case 1:
                    X0 = X0 + amount.X;
                    Y1 = Y1 + amount.Y;
                    break;
                case 2:
                    X1 = X1 + amount.X;
                    Y1 = Y1 + amount.Y;
                    break;
                case 3:
                    X1 = X1 + amount.X;
                    Y0 = Y0 + amount.Y;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        private void MoveEdgeHandle(int edge, Vector amount)
        {
            switch (edge)
            {
                // Edges 0 to 3 move X0, Y1, X1 and Y0 respectively, each along its own axis only,
                // so the other component of the move is dropped.
                case 0:
                    X0 = X0 + amount.X;
                    break;
                case 1:
                    Y1 = Y1 + amount.Y;
                    break;
                case 2:
                    X1 = X1 + amount.X;
                    break;
                case 3:
                    Y0 = Y0 + amount.Y;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Shifting both corners by the same amount keeps the box size and raises up to four
        /// changes.
        /// </summary>
        private void MoveCenterHandle(Vector amount)
        {
            X0 = X0 + amount.X;
            X1 = X1 + amount.X;
            Y0 = Y0 + amount.Y;
            Y1 = Y1 + amount.Y;
        }

        /// <summary>
        /// The handle size is multiplied by the layer scale, while the click slop is passed
        /// unscaled.
        /// </summary>
        private bool HitTestHandle(Point point, Point center)
        {
            var scale = Layer.Scale;

            return GateVisual.HitTestHandle(
                center,
                Layer.HandleWidth * scale,
                Layer.HandleHeight * scale,
                point,
                Layer.ClickSlop);
        }

        private Point[] GetHandles()
        {
            var corners = GetCorners();
            return RectangleGateVisual.GetHandles(corners);
        }

        private Point[] GetCorners()
        {
            // Returns exactly two display points, for (X0, Y0) and (X1, Y1), which Shape and
            // GetHandles index as 0 and 1.
            var p0 = Layer.LogicalToDisplay(new Point(X0, Y0), true);
            var p1 = Layer.LogicalToDisplay(new Point(X1, Y1), true);
            return new[] { p0, p1 };
        }

        private FormattedText GetFormattedText(Rect shape)
        {
            // FormattedText rejects null text, so a missing Text becomes an empty string.
            var text = string.IsNullOrEmpty(Text) ? string.Empty : Text;
            var culture = CultureInfo.CurrentCulture;
            var direction = FlowDirection.LeftToRight;
            var typeface = Typeface;
            // The font size is scaled by the layer scale, like the margin.
            var emSize = FontSize * Layer.Scale;
            var foreground = Foreground;

            // MaxTextWidth wraps lines at the box width, while MaxTextHeight together with
            // CharacterEllipsis cuts off lines that do not fit and ends the last visible one with
            // an ellipsis.
            var formattedText = new FormattedText(text, culture, direction, typeface, emSize, foreground)
            {
                MaxTextWidth = shape.Width,
                MaxTextHeight = shape.Height,
                Trimming = TextTrimming.CharacterEllipsis
            };

            if (IsUnderlined)
            {
                var textDecorations = new TextDecorationCollection { TextDecorations.Underline };
                formattedText.SetTextDecorations(textDecorations);
            }

            return formattedText;
        }
    }
}
