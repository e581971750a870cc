/*
 * A WPF element that draws one straight axis line for an owning Axis, holding its end points,
 * indent, stroke and thickness as dependency properties mirrored into private fields. During
 * measure it sizes itself from the available space or from the parent's axis length, and it writes
 * X1/Y1/X2/Y2 according to orientation. Render then draws between those points with a lazily
 * built, frozen pen. The world/display conversions only shift values by the scaled, ceilinged
 * indent, with optional rounding. The parent is captured when the visual parent changes, and
 * orientation, scale and plot type fall back to defaults while it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Virtual members (conversions, tick positions, measure, arrange, render and Draw) are the
    /// extension points; the base class draws only the bare line.
    /// </summary>
    public class AxisLine : FrameworkElement
    {
        /// <summary>
        /// Assigned only in OnVisualParentChanged; it is null whenever the parent is not an Axis,
        /// and every parent-dependent property checks for that.
        /// </summary>
        private Axis _Parent;
        /// <summary>
        /// These fields mirror the dependency properties and are kept in step by the
        /// property-changed callbacks, so the getters read a field instead of calling GetValue.
        /// </summary>
        private double _X1;
        private double _X2;
        private double _Y1;
        private double _Y2;
        private double _Indent;
        private Brush _Stroke;
        private double _StrokeThickness;

        /// <summary>
        /// Cached pen, cleared by the Stroke and StrokeThickness callbacks and rebuilt on the next
        /// read of Pen.
        /// </summary>
        private Pen _Pen;

        // Temp caching of parameters to do drawing
        Point Point1;
        Point Point2;

        /// <summary>
        /// Change callbacks do not run for registered defaults, so the fields are seeded here;
        /// without this _Stroke would stay null and _StrokeThickness zero instead of
        /// PlotBrushes.DefaultLineStroke and PlotConstants.DefaultStrokeThickness.
        /// </summary>
        public AxisLine()
        {
            this._X1 = (double)this.GetValue(AxisLine.X1Property);
            this._X2 = (double)this.GetValue(AxisLine.X2Property);
            this._Y1 = (double)this.GetValue(AxisLine.Y1Property);
            this._Y2 = (double)this.GetValue(AxisLine.Y2Property);
            this._Indent = (double)this.GetValue(AxisLine.IndentProperty);
            this._Stroke = (Brush)this.GetValue(AxisLine.StrokeProperty);
            this._StrokeThickness = (double)this.GetValue(AxisLine.StrokeThicknessProperty);

            this.Point1 = new Point();
            this.Point2 = new Point();
        }

        public Axis Parent { get { return _Parent; } }

        /// <summary>
        /// Without an Axis parent these return Undefined, None and PlotConstants.DefaultScale, and
        /// a None orientation makes measure return a zero size.
        /// </summary>
        internal PlotType PlotType { get { return (this.Parent == null) ? PlotType.Undefined : this.Parent.PlotType; } }
        internal AxisOrientation Orientation { get { return (this.Parent == null) ? AxisOrientation.None : this.Parent.Orientation; } }
        internal double Scale { get { return (this.Parent == null) ? PlotConstants.DefaultScale : this.Parent.Scale; } }
        /// <summary>
        /// Left and Right use the Y coordinates and every other orientation, None included, uses X;
        /// after a Left measure with Y1 = 204 and Y2 = 5, Origin is 204, Length is -199 and Base is
        /// 5.
        /// </summary>
        internal double Origin { get { return (this.Orientation == AxisOrientation.Left || this.Orientation == AxisOrientation.Right) ? this.Y1 : this.X1; } }
        internal double Length { get { return (this.Orientation == AxisOrientation.Left || this.Orientation == AxisOrientation.Right) ? this.Y2 - this.Y1 : this.X2 - this.X1; } }
        internal double Base { get { return (this.Orientation == AxisOrientation.Left || this.Orientation == AxisOrientation.Right) ? Math.Min(this.Y1, this.Y2) : Math.Min(this.X1, this.X2); } }

        /// <summary>
        /// Built from the current Stroke and StrokeThickness only when no cached pen exists.
        /// </summary>
        internal Pen Pen
        {
            get
            {
                if (this._Pen == null)
                {
                    // Flat caps keep the stroke from extending past the end points, so the drawn
                    // length matches the measured coordinates.
                    Pen pen = new Pen(this.Stroke, this.StrokeThickness);
                    pen.StartLineCap = PenLineCap.Flat;
                    pen.EndLineCap = PenLineCap.Flat;

                    // Freeze first to test whether we can and then actually assign the frozen pen
                    if (pen.CanFreeze)
                    {
                        // When the brush cannot be frozen, CanFreeze is false and the pen is
                        // cached unfrozen.
                        pen.Freeze();
                    }
                    this._Pen = pen;
                }
                return this._Pen;
            }
        }

        #region X1

        /// <summary>
        /// AffectsRender re-renders the element on change, and the callback copies the new value
        /// into _X1, which is what the getter returns.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(AxisLine),
            new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(X1PropertyChangedCallback)));

        private static void X1PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            AxisLine axisLine = (AxisLine)d;
            axisLine._X1 = (double)eventArgs.NewValue;
        }

        public double X1
        {
            get { return this._X1; }
            set { this.SetValue(AxisLine.X1Property, value); }
        }

        #endregion

        #region Y1

        /// <summary>
        /// Same pattern as X1: registered with AffectsRender and mirrored into _Y1 by the callback.
        /// </summary>
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(AxisLine),
           new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(Y1PropertyChangedCallback)));

        private static void Y1PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            AxisLine axisLine = (AxisLine)d;
            axisLine._Y1 = (double)eventArgs.NewValue;
        }

        public double Y1
        {
            get { return this._Y1; }
            set { this.SetValue(AxisLine.Y1Property, value); }
        }

        #endregion

        #region X2

        /// <summary>
        /// Same pattern as X1, mirrored into _X2.
        /// </summary>
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(AxisLine),
          new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(X2PropertyChangedCallback)));

        private static void X2PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            AxisLine axisLine = (AxisLine)d;
            axisLine._X2 = (double)eventArgs.NewValue;
        }

        public double X2
        {
            get { return this._X2; }
            set { this.SetValue(AxisLine.X2Property, value); }
        }

        #endregion

        #region Y2

        /// <summary>
        /// Same pattern as X1, mirrored into _Y2.
        /// </summary>
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(AxisLine),
         new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(Y2PropertyChangedCallback)));

        private static void Y2PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            AxisLine axisLine = (AxisLine)d;
            axisLine._Y2 = (double)eventArgs.NewValue;
        }

        public double Y2
        {
            get { return this._Y2; }
            set { this.SetValue(AxisLine.Y2Property, value); }
        }

        #endregion

        #region Indent

        /// <summary>
        /// Stored unscaled; every use multiplies it by Scale and rounds up with Math.Ceiling.
        /// </summary>
        public static readonly DependencyProperty IndentProperty = DependencyProperty.Register("Indent", typeof(double), typeof(AxisLine),
           new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(IndentPropertyChangedCallback)));

        private static void IndentPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            AxisLine axisLine = (AxisLine)d;
            axisLine._Indent = (double)eventArgs.NewValue;
        }

        public double Indent
        {
            get { return this._Indent; }
            set { this.SetValue(AxisLine.IndentProperty, value); }
        }

        #endregion

        #region Stroke

        /// <summary>
        /// The callback also drops the cached pen, so the next render picks up the new brush.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(AxisLine),
            new FrameworkPropertyMetadata(PlotBrushes.DefaultLineStroke, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(StrokePropertyChangedCallback)));

        private static void StrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            AxisLine axisLine = (AxisLine)d;
            axisLine._Stroke = (Brush)eventArgs.NewValue;
            axisLine._Pen = null;
        }

        public Brush Stroke
        {
            get { return this._Stroke; }
            set { this.SetValue(AxisLine.StrokeProperty, value); }
        }

        #endregion

        #region StrokeThickness

        /// <summary>
        /// Values go through PlotUtilities.ValidateZeroOrPositiveValueCallback before they are
        /// stored, and the callback invalidates the cached pen.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(AxisLine),
           new FrameworkPropertyMetadata(PlotConstants.DefaultStrokeThickness, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(StrokeThicknessPropertyChangedCallback)),
           new ValidateValueCallback(PlotUtilities.ValidateZeroOrPositiveValueCallback));

        private static void StrokeThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            AxisLine axisLine = (AxisLine)d;
            axisLine._StrokeThickness = (double)eventArgs.NewValue;
            axisLine._Pen = null;
        }

        public double StrokeThickness
        {
            get { return this._StrokeThickness; }
            set { this.SetValue(AxisLine.StrokeThicknessProperty, value); }
        }

        #endregion

        /// <summary>
        /// With an Axis parent the request goes to the whole axis; otherwise only this element's
        /// measure and visual are invalidated.
        /// </summary>
        internal void InvalidateAllMeasures()
        {
            if (this.Parent == null)
            {
                this.Invalidate();
            }
            else
            {
                this.Parent.InvalidateAllMeasures();
            }
        }

        /// <summary>
        /// Converts world coordinates to display (plot) coordinates.
        /// </summary>
        /// <param name="coordinates">Collection of world coordinates to convert - will not be modified.</param>
        /// <returns>Collection of converted coordinates. If output is the same as the input list, the input list will be modified.</returns>
        public IList<double> WorldToDisplay(IList<double> coordinates)
        {
            // Shorthand for no extra offset and with rounding turned on.
            return WorldToDisplay(coordinates, 0.0, true);
        }

        /// <summary>
        /// Converts display (plot) coordinates to world coordinates.
        /// </summary>
        /// <param name="coordinates">Collection of display (plot) coordinates to convert - will not be modified.</param>
        /// <returns>Collection of converted world coordinates. If output is the same as the input list, the input list will be modified.</returns>
        public IList<double> DisplayToWorld(IList<double> coordinates)
        {
            // Shorthand for no extra offset.
            return DisplayToWorld(coordinates, 0.0);
        }

        /// <summary>
        /// Updates collections with tick positions in display coordinates, according to the current parameters of this axis line.
        /// </summary>
        /// <param name="largeTickPositions">Collection of tick positions at the big tick intervals - will be modified.</param>
        /// <param name="smallTickPositions">Collection of tick positions at the small tick intervals - will be modified.</param>
        /// <param name="length">Length to measure positions over, in pixels (or logical pixels if scaling > 1.0).</param>
        public virtual void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length)
        {
            // Clear any existing position data
            if (largeTickPositions != null) { largeTickPositions.Clear(); }
            // Null lists are skipped; the bare line has no ticks, so both lists end up empty and
            // length is not used here.
            if (smallTickPositions != null) { smallTickPositions.Clear(); }
        }

        /// <summary>
        /// Converts world coordinates to display (plot) coordinates.
        /// </summary>
        /// <param name="coordinates">Collection of world coordinates to convert - will not be modified.</param>
        /// <param name="offset">Length to offset the resulting coordinates by, in pixels (or logical pixels if scaling > 1.0).</param>
        /// <param name="round">Whether to round the values to whole integers.</param>
        /// <returns>Collection of converted coordinates. If output is the same as the input list, the input list will be modified.</returns>
        public virtual IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round)
        {
            // A null list throws at once rather than producing an empty result.
            if (coordinates == null)
            {
                throw new ArgumentNullException("coordinates");
            }

            // A new list is always returned, so the input is never changed.
            List<double> output = new List<double>(coordinates.Count);
            // Math.Round uses its default midpoint-to-even rule, so 2.5 becomes 2; rounding is
            // applied to the coordinate before the offset is added.
            Func<double, double> transform = round ? (Func<double, double>)Math.Round : (Func<double, double>)((a) => { return a; });
            // With Indent 3 and Scale 1.5 the indent is ceil(4.5) = 5, so coordinate 10.4 with
            // rounding and offset 0 becomes 10 + 5 = 15.
            offset += Math.Ceiling(this.Indent * this.Scale); // AxisLine indentation

            // Elements are mapped in order, so the output has the same count and order as the
            // input.
            output.AddRange(coordinates.Select(coordinate => offset + transform(coordinate)));
            return output;
        }

        /// <summary>
        /// Converts display (plot) coordinates to world coordinates.
        /// </summary>
        /// <param name="coordinates">Collection of display (plot) coordinates to convert - will not be modified.</param>
        /// <param name="offset">Length to offset the resulting coordinates by, in pixels (or logical pixels if scaling > 1.0).</param>
        /// <returns>Collection of converted world coordinates. If output is the same as the input list, the input list will be modified.</returns>
        public virtual IList<double> DisplayToWorld(IList<double> coordinates, double offset)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException("coordinates");
            }

            List<double> output = new List<double>(coordinates.Count);
            // Subtracts the same ceilinged indent that WorldToDisplay adds, so with offset 0 and
            // no rounding, 12.4 → 17.4 → 12.4 round-trips exactly.
            offset -= Math.Ceiling(this.Indent * this.Scale); // AxisLine indentation

            output.AddRange(coordinates.Select(coordinate => offset + coordinate));

            return output;
        }

        /// <summary>
        /// Besides returning the desired size, this writes X1/Y1/X2/Y2, so the drawn line reflects
        /// the most recent measure.
        /// </summary>
        internal virtual Size MeasureOverrideInternal(Size availableSize)
        {
            Size size = new Size();
            // The size uses the thickness rounded up, while the line position uses the exact half
            // thickness; thickness 1.5 gives a 4-pixel band with the centre 0.75 from one edge.
            double thickness = Math.Ceiling(this.StrokeThickness);
            double halfThickness = 0.5 * this.StrokeThickness;
            double indent = Math.Ceiling(this.Indent * this.Scale);

            switch (this.Orientation)
            {
                case AxisOrientation.Top:
                case AxisOrientation.Bottom:

                    double width;
                    double height;

                    // Unconstrained width falls back to Parent.AxisLength; Top/Bottom can only be
                    // reached with a parent, because Orientation is None without one.
                    if (double.IsInfinity(availableSize.Width))
                    {
                        width = Math.Floor(this.Parent.AxisLength);
                        // A zero-length axis collapses the element to zero height.
                        if (DoubleUtilities.IsZero(width))
                        {
                            height = 0.0;
                        }
                        else
                        {
                            // Adds the leading indent (at least 1) plus one trailing pixel; with
                            // AxisLength 200.7 and an indent of 5 the width is 200 + 5 + 1 = 206.
                            width += Math.Max(indent, 1.0) + 1.0;
                            height = thickness + 2.0;
                        }
                    }
                    else
                    {
                        // A finite width is used as given, floored to whole pixels.
                        width = Math.Floor(availableSize.Width);
                        height = (DoubleUtilities.IsZero(width)) ? 0.0 : thickness + 2.0;
                    }

                    size.Width = width;
                    size.Height = height;

                    // The line starts at the indent, or at 1 when the indent is smaller, and never
                    // beyond the width.
                    double x = Math.Min(Math.Max(indent, 1.0), width);
                    // Top puts the line half a thickness above the bottom edge and Bottom puts it
                    // half a thickness below the top edge; with thickness 1 the height is 3, so y
                    // is 2.5 or 0.5.
                    double y = Math.Min(this.Orientation == AxisOrientation.Top ? Math.Max(height - halfThickness, 0.0) : halfThickness, height);

                    this.X1 = x;
                    this.Y1 = y;
                    // Ends two pixels short of the width but never before the start; width 206
                    // with x = 5 gives X2 = 204.
                    this.X2 = Math.Max(x, width - 2.0);
                    this.Y2 = y;
                    break;

                case AxisOrientation.Left:
                case AxisOrientation.Right:

                    // Same rules as the horizontal case, with the roles of height and width
                    // swapped.
                    if (double.IsInfinity(availableSize.Height))
                    {
                        height = Math.Floor(this.Parent.AxisLength);
                        if (DoubleUtilities.IsZero(height))
                        {
                            width = 0.0;
                        }
                        else
                        {
                            height += Math.Max(indent, 1.0) + 1.0;
                            width = thickness + 2.0;
                        }
                    }
                    else
                    {
                        height = Math.Floor(availableSize.Height);
                        width = (DoubleUtilities.IsZero(height)) ? 0.0 : thickness + 2.0;
                    }

                    size.Width = width;
                    size.Height = height;

                    // Left puts the line half a thickness from the right edge and Right puts it
                    // half a thickness from the left edge.
                    double x2 = Math.Min(this.Orientation == AxisOrientation.Left ? Math.Max(width - halfThickness, 0.0) : halfThickness, width);
                    double y2 = Math.Min(Math.Max(indent, 1.0), height);

                    this.X2 = x2;
                    this.Y2 = y2;

                    // The line is vertical, so X1 equals X2, and Y1 is the lower (larger) end;
                    // height 206 with indent 5 gives Y2 = 5 and Y1 = 204, which makes Length
                    // negative for vertical axes.
                    this.X1 = x2;
                    this.Y1 = Math.Max(y2, height - 2.0);
                    break;

                // Without an orientation the element takes no space and all end points reset to
                // zero.
                case AxisOrientation.None:
                    size.Width = 0.0;
                    size.Height = 0.0;

                    this.X1 = 0.0;
                    this.Y1 = 0.0;
                    this.X2 = 0.0;
                    this.Y2 = 0.0;
                    break;

                default:
                    // Any other orientation value is rejected.
                    throw new NotSupportedException();
            }

            return size;
        }

        internal virtual Size ArrangeOverrideInternal(Size arrangeSize)
        {
            // Defers to FrameworkElement, which accepts the final size unchanged.
            return base.ArrangeOverride(arrangeSize);
        }

        /// <summary>
        /// Runs the base render first, then the overridable Draw.
        /// </summary>
        protected virtual void OnRenderInternal(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            this.Draw(drawingContext);
        }

        /// <summary>
        /// The single drawing step; overrides can add to it or replace it.
        /// </summary>
        protected virtual void Draw(DrawingContext drawingContext)
        {
            this.DrawAxisLine(drawingContext, this.Pen);
        }

        /// <summary>
        /// Invalidates both measure and visual, so the end points are recomputed before the next
        /// draw.
        /// </summary>
        public virtual void Invalidate()
        {
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Empty here; the indent is recomputed from Scale on every measure and conversion, so
        /// there is nothing cached to refresh.
        /// </summary>
        internal virtual void OnScaleChanged()
        {
        }

        #region Overrides

        protected override Size MeasureOverride(Size availableSize)
        {
            // The base result is discarded; only the size computed from the orientation rules is
            // returned.
            base.MeasureOverride(availableSize);

            Size measured = this.MeasureOverrideInternal(availableSize);

            return measured;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size arranged = this.ArrangeOverrideInternal(finalSize);

            return arranged;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            this.OnRenderInternal(drawingContext);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // Reads the logical Parent, so _Parent is null when that parent is not an Axis.
            this._Parent = base.Parent as Axis;
            base.OnVisualParentChanged(oldParent);
        }

        #endregion

        /// <summary>
        /// Only the drawn points are adjusted; X1/Y1/X2/Y2 are left as measure set them.
        /// </summary>
        protected void DrawAxisLine(DrawingContext drawingContext, Pen pen)
        {
            // Improve graphical rendering by jigging the drawn axis line horizontally or vertically
            // (without affecting input / controller interpretation)
            switch (this.Orientation)
            {
                case AxisOrientation.Left:
                case AxisOrientation.Right:
                    Point1.X = this.X1;
                    // Draws from the smaller y to the larger y plus one pixel, so Y1 = 204 and Y2
                    // = 5 are drawn from 5 to 205, covering the last pixel row.
                    Point1.Y = Math.Min(this.Y1, this.Y2);
                    Point2.X = this.X2;
                    Point2.Y = Math.Max(this.Y1, this.Y2) + 1.0;
                    break;

                // The default label also covers None, so a line with zeroed end points is drawn
                // from (0,0) to (1,0).
                default:
                case AxisOrientation.Top:
                case AxisOrientation.Bottom:
                    // Same one-pixel extension along x: X1 = 5 and X2 = 204 are drawn from 5 to
                    // 205.
                    Point1.X = Math.Min(this.X1, this.X2);
                    Point1.Y = this.Y1;
                    Point2.X = Math.Max(this.X1, this.X2) + 1.0;
                    Point2.Y = this.Y2;
                    break;
            }

            // Draw horizontal or vertical line => can be snapped to pixel boundaries
            drawingContext.DrawLine(pen, this.Point1, this.Point2);
        }
    }
}
