/*
 * Draws and hit-tests one spoke of a radar plot: a line from Origin to a circular Handle, plus a
 * boxed label. When an AxisParameter is attached, highlight and rollover are read from it and
 * written through to it. Each state change raises OnChanged so the element is redrawn. Dragging
 * the Center handle is passed to RadarPlot.MoveAxis, which does the repositioning. The label is
 * anchored at the axis end clipped to the measured plot area and is then shifted back inside the
 * plot's offset margins.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

#endregion
#pragma warning disable 1591
namespace SELRODEX.Kaluza.Plot
{
    public class RadarAxis : PlotElement
    {
        #region Constructors

        /// <summary>
        /// Fields are assigned directly, so construction raises no OnChanged and does not pull
        /// state from the parameter.
        /// </summary>
        internal RadarAxis(RadarPlot layer, AxisParameter parameter, int index, Point origin, Point handle)
            : base(layer)
        {
            _Parameter = parameter;
            _Index = index;
            _Origin = origin;
            _Handle = handle;
        }

        #endregion Constructors

        #region Public Properties

        public new RadarPlot Layer
        {
            get
            {
                return (RadarPlot)base.Layer;
            }
        }

        /// <summary>
        /// A different parameter triggers UpdateStateFromParameter and then OnChanged; assigning
        /// the same instance does nothing.
        /// </summary>
        public AxisParameter Parameter
        {
            get
            {
                return _Parameter;
            }
            set
            {
                if (_Parameter == value)
                {
                    return;
                }

                _Parameter = value;
                UpdateStateFromParameter();
                OnChanged();
            }
        }

        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                if (_Index == value)
                {
                    return;
                }

                _Index = value;
                OnChanged();
            }
        }

        public Point Origin
        {
            get
            {
                return _Origin;
            }
            set
            {
                if (_Origin == value)
                {
                    return;
                }

                _Origin = value;
                OnChanged();
            }
        }

        public Point Handle
        {
            get
            {
                return _Handle;
            }
            set
            {
                if (_Handle == value)
                {
                    return;
                }

                _Handle = value;
                OnChanged();
            }
        }

        public string Label
        {
            get
            {
                if (Parameter == null)
                {
                    return null;
                }

                return Parameter.Label;
            }
        }

        /// <summary>
        /// When a parameter is attached, its value is the one that counts. The setter therefore
        /// compares against the parameter's value, writes both the base state and the parameter,
        /// and raises OnChanged so the label is redrawn.
        /// </summary>
        public override bool Highlight
        {
            get
            {
                if (Parameter == null)
                {
                    return base.Highlight;
                }

                return Parameter.Highlight;
            }
            set
            {
                if (Highlight == value)
                {
                    return;
                }

                base.Highlight = value;
                if (Parameter != null)
                {
                    Parameter.Highlight = value;
                }
                //Redrawing the label when the axis's highlight state changed.
                OnChanged();
            }
        }

        /// <summary>
        /// Follows the same rules as Highlight: the parameter's value wins on read, and writes go
        /// to both the base state and the parameter.
        /// </summary>
        internal override bool Rollover
        {
            get
            {
                if (Parameter == null)
                {
                    return base.Rollover;
                }
                return Parameter.Rollover;
            }
            set
            {
                if (Rollover == value)
                {
                    return;
                }

                base.Rollover = value;
                if (Parameter != null)
                {
                    Parameter.Rollover = value;
                }
                OnChanged();
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only the circle at the axis tip can be hit, using the scaled handle radius plus the
        /// layer's click slop. A hit yields a non-transparent Center handle and a miss yields
        /// PlotElementHandle.Empty.
        /// </summary>
        public override PlotElementHandle HitTest(Point displayPoint)
        {
            double handleRadius = Layer.HandleRadius * Layer.Scale;
            if (!PlotUtilities.IsPointInCircle(displayPoint, Handle, handleRadius, Layer.ClickSlop))
            {
                return PlotElementHandle.Empty;
            }

            PlotElementHandle handle = CreateHandle(PlotElementHandleType.Center);
            handle.IsTransparent = false;

            return handle;
        }

        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType)
        {
            return new RadarAxisHandle(this, handleType);
        }

        /// <summary>
        /// An axis has only the single unindexed Center handle.
        /// </summary>
        public override PlotElementHandle CreateHandle(PlotElementHandleType handleType, int index)
        {
            throw new NotSupportedException();
        }

        public override void MoveHandle(PlotElementHandle handle, Vector moveAmount)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            // A zero drag returns early, so MoveAxis is not called for a move that changes
            // nothing.
            if (moveAmount.X.IsZero() && moveAmount.Y.IsZero())
            {
                return;
            }

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Center:

                    Layer.MoveAxis(this, moveAmount);
                    break;
                default:
                    return;
            }
        }

        public override Rect GetHandleRectangle(PlotElementHandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Center:

                    // A zero-size rectangle at the axis tip; Center is the only handle type that
                    // has one.
                    return new Rect(Handle.X, Handle.Y, 0.0, 0.0);
                default:
                    throw new NotSupportedException();
            }
        }

        internal override void Draw(DrawingContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            DrawAxisVisual(dc);
            DrawAxisLabel(dc);
        }

        #endregion Public Methods

        #region Private Methods

        private void UpdateStateFromParameter()
        {
            if (Parameter != null)
            {
                Highlight = Parameter.Highlight;
                Rollover = Parameter.Rollover;
            }
        }

        private void DrawAxisVisual(DrawingContext dc)
        {
            // Highlight and rollover both switch to the highlight pen, which the line and the
            // handle share.
            Pen pen = !Highlight && !Rollover ? Layer.AxisPen : Layer.HighlightPen;
            DrawAxisLine(dc, pen);
            DrawAxisHandle(dc, pen);
        }

        private void DrawAxisLine(DrawingContext dc, Pen pen)
        {
            dc.DrawLine(pen, Origin, Handle);
        }

        /// <summary>
        /// When highlighted or rolled over, the handle circle grows to the highlight radius and
        /// uses the rollover brush.
        /// </summary>
        private void DrawAxisHandle(DrawingContext dc, Pen pen)
        {
            double radius;
            Brush brush;

            if (!Highlight && !Rollover)
            {
                radius = Layer.HandleRadius * Layer.Scale;
                brush = Layer.Fill;
            }
            else
            {
                radius = Layer.HighlightRadius * Layer.Scale;
                brush = Layer.RolloverHighlight;
            }

            dc.DrawEllipse(brush, pen, Handle, radius, radius);
        }

        private void DrawAxisLabel(DrawingContext dc)
        {
            if (String.IsNullOrEmpty(Label))
            {
                return;
            }

            Typeface typeface = Layer.Typeface;
            double fontSize = Layer.FontSize * Layer.Scale;
            // Parameter is not null here, because Label is empty without one. The text turns to
            // the error color when the parameter's index is not valid for the layer.
            Brush foreground = Layer.IsValidParameterIndex(Parameter.Index) ? Layer.Foreground : Layer.ErrorHighlight;
            // The margin is twice LabelMargin; the box adds it to the text size and indents the
            // text by half of it, so each side gets one LabelMargin.
            double margin = 2.0 * Layer.LabelMargin * Layer.Scale;
            var labelText = new FormattedText(Label, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground);

            // Text height is limited to four lines of this text or the plot height, whichever is
            // smaller. A non-positive result leaves the height unlimited, and the width limit is
            // clamped at zero.
            double maxTextHeight = Math.Min(4.0 * labelText.Height, Layer.MeasuredSize.Height); //Set max height to 4 lines.
            if (maxTextHeight > 0.0)
            {
                labelText.MaxTextHeight = maxTextHeight;
            }
            labelText.MaxTextWidth = Math.Max(0.0, Layer.MeasuredSize.Width - 2.0 * margin);
            labelText.Trimming = TextTrimming.CharacterEllipsis;

            double offset = Layer.LabelOffset * Layer.Scale;
            Point labelAnchor = ClipAxisHandle();

            // An anchor equal to Origin means either the segment missed the plot or its clipped
            // end is the origin itself. The test for an origin inside the plot tells these two
            // cases apart.
            if (labelAnchor == Origin && !(Origin.X >= 0.0 && Origin.X <= Layer.MeasuredSize.Width && Origin.Y >= 0.0 && Origin.Y <= Layer.MeasuredSize.Height))
            {
                // The axis lies wholly outside the plot; no label is drawn.
                return;
            }

            // Places the label box above and to the right of the anchor, with a gap of margin plus
            // LabelOffset.
            labelAnchor.Offset(margin + offset, -(labelText.Height + margin + offset));

            Size measuredSize = Layer.MeasuredSize;
            double width = measuredSize.Width;
            // The next four shifts keep the box at least LabelOffset from each plot edge. The left
            // and top checks run last, so they win when the box is larger than the plot. Example:
            // with width 200, offset 5, margin 4, text width 50 and anchor X 170, 170+50+4 = 224
            // exceeds 195, so the box shifts by -29 to X 141.
            if (labelAnchor.X + labelText.Width + margin > width - offset)
            {
                labelAnchor.Offset(width - offset - labelAnchor.X - labelText.Width - margin, 0.0);
            }

            double height = Layer.MeasuredSize.Height;
            if (labelAnchor.Y + labelText.Height + margin > height - offset)
            {
                labelAnchor.Offset(0.0, height - offset - labelAnchor.Y - labelText.Height - margin);
            }

            if (labelAnchor.X < offset)
            {
                labelAnchor.Offset(offset - labelAnchor.X, 0.0);
            }

            if (labelAnchor.Y < offset)
            {
                labelAnchor.Offset(0.0, offset - labelAnchor.Y);
            }

            Rect backgroundBounds = new Rect(labelAnchor.X, labelAnchor.Y, labelText.Width + margin, labelText.Height + margin);
            Pen borderPen = Layer.BorderPen;
            double borderRadius = Layer.BorderRadius;
            dc.DrawRoundedRectangle(Layer.LabelBackground, borderPen, backgroundBounds, borderRadius, borderRadius);

            // Indents the text by half the margin and centers it vertically inside the box.
            labelAnchor.Offset(0.5 * margin, 0.5 * (backgroundBounds.Height - labelText.Height));
            dc.DrawText(labelText, labelAnchor);
        }

        /// <summary>
        /// Axis line consists of a segment from _Origin to _Handle.  Origin and Handle
        /// may lie outside the bounds of the plot.  ClipAxisHandle returns a clipped
        /// version of the handle if the handle extends past the bounds of the plot;
        /// otherwise, ClipAxisHandle returns _Handle.  If the axis lies wholly outside
        /// the plot, ClipAxisHandle returns _Origin.
        /// </summary>
        private Point ClipAxisHandle()
        {
            Point clippedHandle = Origin;
            Point axisHandle = Handle;
            double deltaX = axisHandle.X - clippedHandle.X;
            double deltaY = axisHandle.Y - clippedHandle.Y;
            // Treats the segment as Origin + t·delta with t in [0,1] and narrows t against the
            // left, right, top and bottom edges in turn. As soon as the range is empty, the
            // remaining steps are skipped.
            var range = ClipProjection(-deltaX, clippedHandle.X, 0, 1);
            if (!range.Empty)
            {
                range = ClipProjection(deltaX, Layer.MeasuredSize.Width - clippedHandle.X, range.Min, range.Max);
                if (!range.Empty)
                {
                    range = ClipProjection(-deltaY, clippedHandle.Y, range.Min, range.Max);
                    if (!range.Empty)
                    {
                        range = ClipProjection(deltaY, Layer.MeasuredSize.Height - clippedHandle.Y, range.Min, range.Max);
                        if (!range.Empty)
                        {
                            // Only an interval cut short (Max below 1) moves the handle; otherwise
                            // Handle is returned unchanged. Example: for Origin (50,50), Handle
                            // (250,50) and width 200, the right edge gives t ≤ 150/200 = 0.75, so
                            // the anchor becomes (200,50).
                            if (range.Max < 1.0)
                            {
                                axisHandle.X = clippedHandle.X + range.Max * deltaX;
                                axisHandle.Y = clippedHandle.Y + range.Max * deltaY;
                            }

                            return axisHandle;
                        }
                    }
                }
            }

            return Origin;
        }

        /// <summary>
        /// One edge step of Liang–Barsky clipping: directedDistance / directedProjection is the t
        /// at which the segment crosses the edge. A negative projection raises min and a positive
        /// one lowers max, and the result is empty once they would cross. A zero projection means
        /// the segment is parallel to the edge; it is empty only when the start lies outside, which
        /// is a negative distance.
        /// </summary>
        private static ClipRange ClipProjection(double directedProjection, double directedDistance, double min, double max)
        {
            bool empty = false;
            if (directedProjection.IsZero())
            {
                if (directedDistance < 0)
                {
                    empty = true;
                }
            }
            else
            {
                double bound = directedDistance / directedProjection;
                if (directedProjection < 0)
                {
                    if (bound > max)
                    {
                        empty = true;
                    }
                    else if (bound > min)
                    {
                        min = bound;
                    }
                }
                else if (bound < min)
                {
                    empty = true;
                }
                else if (bound < max)
                {
                    max = bound;
                }
            }

            return new ClipRange(empty, min, max);
        }

        #endregion Private Methods

        #region Member Data

        /// <summary>
        /// May be null; Label is then null, and Highlight and Rollover use the base state only.
        /// </summary>
        private AxisParameter _Parameter;
        private int _Index;

        private Point _Origin;
        private Point _Handle;

        #endregion Member Data

        #region ClipRange Class

        /// <summary>
        /// Result of one clipping step: the remaining parameter interval [Min, Max] along the axis
        /// segment, or Empty when nothing remains.
        /// </summary>
        private class ClipRange
        {
            #region Constructors

            public ClipRange(bool empty, double min, double max)
            {
                Empty = empty;
                Min = min;
                Max = max;
            }

            #endregion Constructors

            #region Public Properties

            public bool Empty { get; private set; }

            public double Min { get; private set; }

            public double Max { get; private set; }

            #endregion Public Properties
        }

        #endregion ClipRange Class

    }
}
#pragma warning restore 1591
