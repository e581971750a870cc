using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    ///<summary>
    /// Represents the line, including ticks and labels of a linear scaled axis.
    ///</summary>
    public class LinearAxisLine : ScaledAxisLine
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public LinearAxisLine()
        {
        }
        #endregion // Constructor

        #region Private

        /// <summary>
        /// When true, tick positions are held in scaled units (world value divided by 10 to the
        /// power _scalePowerIndex), and WorldToDisplay and DisplayToWorld switch to the scaled
        /// mapping.
        /// </summary>
        private bool _shouldShowScalePower;
        private double _scalePowerIndex;
        /// <summary>
        /// Scaled copies of WorldMin and WorldMax. They equal the raw bounds when no power is
        /// shown, e.g. WorldMin 2000 with power 3 gives 2.
        /// </summary>
        private double _lineWorldMin;
        private double _lineWorldMax;

        /// <summary>
        /// Cached by GetTickPositions for use by Draw. They stay null until the first tick
        /// calculation, and Draw skips the ticks while they are null.
        /// </summary>
        private List<double> _largeTickPositions;
        private List<double> _smallTickPositions;

        private FormattedText m_labelText;
        private FormattedText m_exponentText;
        private FormattedText m_rightBracketText;

        /// <summary>
        /// index labels related constants
        /// </summary>
        private const double SuperscriptFontRatio = 0.7;
        private const double IndexLabelFontRatio = 1.1;
        private const double TopMostScalePosition = 8.0;
        /// <summary>
        /// Multiplies TickFontSize to give the vertical offset of the power label under a
        /// horizontal axis. With a font size of 10 the label sits at y = 18.
        /// </summary>
        private readonly double m_ScalePowerXAxisLabelTopOffsetRatio = 1.8;
        /// <summary>
        /// On a vertical axis the label width reserved for the power text is its height times this
        /// ratio.
        /// </summary>
        private const double IndexLabelPositionRatio = 1.275;

        #endregion // Private

        ///<summary>
        /// Draw the axis.
        ///</summary>
        ///<param name="drawingContext">DrawingContext for rendering.</param>
        protected override void Draw(DrawingContext drawingContext)
        {
            // The axis line is drawn even when ticks are hidden or offset, so the early returns
            // below only suppress ticks and labels.
            DrawAxisLine(drawingContext, Pen);

            if (!ShowTicks )
            {
                return;
            }
            if (this.AxisTicksInOffsetView)
            {
                return;
            }

            var point1 = new Point(X1, Y1);
            var point2 = new Point(X2, Y2);

            // These are null until GetTickPositions has run at least once.
            if (_largeTickPositions == null || _smallTickPositions == null) return;

            DrawLargeTicks(drawingContext, Pen, point1, point2, _largeTickPositions);
            DrawSmallTicks(drawingContext, Pen, point1, point2, _smallTickPositions);
            // Drawn after the ticks because the vertical layout uses the cached large tick
            // positions.
            UpdatePowerScaleLabelPosition(drawingContext);
        }

        /// <summary>
        /// Draws the large ticks.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="pen">The pen.</param>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <param name="tickPositions">The tick positions.</param>
        protected virtual void DrawLargeTicks(DrawingContext drawingContext, Pen pen, Point point1, Point point2, IList<double> tickPositions, IList<double> disTickPosition)
        {
            DrawTicks(drawingContext, pen, point1, point2, tickPositions, disTickPosition, CalculateLargeTickSize(), true);
        }

        /// <summary>
        /// Draw the small ticks
        /// </summary>
        /// <param name="drawingContext">DrawingContext for rendering.</param>
        /// <param name="pen">Pen(stroke and thickness)</param>
        /// <param name="point1">Start point in the Canvas orientation space for the ticks</param>
        /// <param name="point2">End point in the Canvas orientation space for the ticks</param>
        /// <param name="tickPositions">IList&lt;Double&gt; of coordinates where the ticks will be drawn.</param>
        protected virtual void DrawSmallTicks(DrawingContext drawingContext, Pen pen, Point point1, Point point2, IList<double> tickPositions, IList<double> disTickPosition)
        {
            DrawTicks(drawingContext, pen, point1, point2, tickPositions, disTickPosition, CalculateSmallTickSize(), false);
        }

        /// <summary>
        /// Draw ticks
        /// </summary>
        /// <param name="drawingContext">DrawingContext for rendering.</param>
        /// <param name="pen">Pen(stroke and thickness)</param>
        /// <param name="point1">Start point in the Canvas orientation space for the ticks</param>
        /// <param name="point2">End point in the Canvas orientation space for the ticks</param>
        /// <param name="tickPositions">IList&lt;Double&gt; of coordinates where the ticks will be drawn.</param>
        /// <param name="tickSize">size of tick mark</param>
        /// <param name="labels">whether to put labels where the tick value is.</param>
        protected void DrawTicks(DrawingContext drawingContext, Pen pen, Point point1, Point point2, IList<double> tickPositions, IList<double> disTickPosition, double tickSize, bool labels)
        {
            // Ticks are drawn only up to the shortest of tickPositions, disTickPosition and the
            // converted display positions. Extra entries in any list are ignored.
            int tickCount = tickPositions.Count;
            if (tickCount == 0)
                return;

            bool horizontal = true;
            // Shifts ticks by half the pen width so that the tick stroke starts flush with the
            // axis stroke instead of overlapping it by half.
            double adjustment = 0.5 * pen.Thickness;

            switch (Orientation)
            {
                case AxisOrientation.Bottom:
                    point1.Y -= adjustment;
                    point2.Y = point1.Y + tickSize;
                    break;

                case AxisOrientation.Top:
                    point1.Y += adjustment;
                    point2.Y = point1.Y - tickSize;
                    break;

                case AxisOrientation.Left:
                    point1.X += adjustment;
                    point2.X = point1.X - tickSize;
                    horizontal = false;
                    break;

                case AxisOrientation.Right:
                    point1.X -= adjustment;
                    point2.X = point1.X + tickSize;
                    horizontal = false;
                    break;

                // With no orientation both points keep the axis coordinates, so each tick is a
                // single point along the line.
                case AxisOrientation.None:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The positions go through the overridable WorldToDisplay, so the scaled-power mapping
            // applies when it is active.
            IList<double> displayTickPositions = WorldToDisplay(tickPositions);

            StreamGeometry ticksGeometry = new StreamGeometry();
            using (StreamGeometryContext ctx = ticksGeometry.Open())
            {
                for (int i = 0; i < tickCount; ++i)
                {
                    if (i >= disTickPosition.Count || i >= displayTickPositions.Count)
                        break;

                    // The label value comes from disTickPosition, not from the world position.
                    // This lets callers show different numbers than the ones used for placement.
                    double dValue = disTickPosition[i];
                    double position = displayTickPositions[i];

                    if (horizontal)
                    {
                        point1.X = point2.X = position + adjustment;
                    }
                    else
                    {
                        point1.Y = point2.Y = position + adjustment;
                    }

                    ctx.BeginFigure(point1, false, false);
                    ctx.LineTo(point2, true, true);

                    if (labels)
                        DrawTickLabel(drawingContext, dValue, point2);
                }
            }

            // A frozen geometry cannot change afterwards, which lets WPF render it without
            // tracking changes.
            if (ticksGeometry.CanFreeze)
                ticksGeometry.Freeze();

            drawingContext.DrawGeometry(null, pen, ticksGeometry);
        }

        /// <summary>
        /// Gets the tick positions.
        /// </summary>
        /// <param name="largeTickPositions">The large tick positions.</param>
        /// <param name="smallTickPositions">The small tick positions.</param>
        /// <param name="length">The length.</param>
        public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length)
        {
            if (largeTickPositions != null) largeTickPositions.Clear();
            if (smallTickPositions != null) smallTickPositions.Clear();

            // Resets the caches and the scale-power flag before the NaN and length checks. An
            // invalid range therefore leaves no ticks and no power label.
            IntiailizeTickPosition();

            if (DoubleUtilities.IsNaN(WorldMin) || DoubleUtilities.IsNaN(WorldMax)) return;
            if (DoubleUtilities.LessThanOrClose(length, 0.0)) return;

            if (largeTickPositions == null) { largeTickPositions = new List<double>(); }
            if (smallTickPositions == null) { smallTickPositions = new List<double>(); }

            GetLinearTickPositions(largeTickPositions, smallTickPositions, length, WorldMin, WorldMax, LargeTickStep, LargeTickValue);

            var list = new List<double>();
            // Decides from the unscaled large ticks whether a shared power of ten should be
            // factored out. The list it receives is a scratch list and is discarded.
            DetermineShowScalePower(largeTickPositions, list, out _scalePowerIndex, out _shouldShowScalePower);

            // Example: WorldMin 0, WorldMax 5000 and power 3 give a line range of 0 to 5.
            _lineWorldMin = _shouldShowScalePower ? WorldMin / Math.Pow(10.0, _scalePowerIndex) : WorldMin;
            _lineWorldMax = _shouldShowScalePower ? WorldMax / Math.Pow(10.0, _scalePowerIndex) : WorldMax;

            if (_shouldShowScalePower)
            {
                // Recomputes the ticks in scaled units, so that tick labels read 0, 1, 2 rather
                // than 0, 1000, 2000.
                GetLinearTickPositions(largeTickPositions, smallTickPositions, length, _lineWorldMin, _lineWorldMax, LargeTickStep, LargeTickValue);
            }

            // The caller's lists are copied into the private caches that Draw uses.
            _largeTickPositions.AddRange(largeTickPositions);
            _smallTickPositions.AddRange(smallTickPositions);
        }

        private void IntiailizeTickPosition()
        {
            if (_largeTickPositions != null)
            {
                _largeTickPositions.Clear();
            }
            else
            {
                _largeTickPositions = new List<double>();
            }

            if (_smallTickPositions != null)
            {
                _smallTickPositions.Clear();
            }
            else
            {
                _smallTickPositions = new List<double>();
            }

            _shouldShowScalePower = false;
        }
        /// <summary>
        /// Transform a series of coordinates to Display space.
        /// </summary>
        /// <param name="coordinates">Coordinates in world space</param>
        /// <param name="offset">DisplayOffset servers as a translation between origin of the line and the Display space.</param>
        /// <param name="round">If true, round the coordinates to the nearest interger after transformation</param>
        /// <returns>Coordinates in Display space.</returns>
        public override IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round)
        {
            // The scaled mapping accepts input in either unit. A value inside the scaled range is
            // treated as already scaled, and any other value is divided by the power first. A raw
            // world value that happens to fall inside the scaled range is therefore treated as
            // scaled.
            if (_shouldShowScalePower)
            {
                if (coordinates == null) throw new ArgumentNullException("coordinates");

                List<double> list = new List<double>(coordinates.Count);
                Func<double, double> roundingFunc = round ? new Func<double, double>(Math.Round) : (a => a);
                double _lineWorldMinCopy = _lineWorldMin;
                // A reversed axis has min greater than max, so the in-range test also checks the
                // swapped bounds.
                bool reversed = _lineWorldMin > _lineWorldMax;
                double range = _lineWorldMax - _lineWorldMinCopy;
                // A zero range maps every coordinate to the origin plus the offset instead of
                // dividing by zero.
                double scale = DoubleUtilities.IsZero(range) ? 0.0 : Length / range;
                offset += Origin;
                foreach (var coordinate in coordinates)
                {
                    if ((coordinate >= _lineWorldMinCopy && coordinate <= _lineWorldMax) || 
                        (reversed && coordinate >= _lineWorldMax && coordinate <= _lineWorldMinCopy))
                    {
                        list.Add(offset + roundingFunc((coordinate - _lineWorldMinCopy) * scale));
                    }
                    else 
                    {
                        list.Add(offset + roundingFunc((coordinate / Math.Pow(10.0, _scalePowerIndex) - _lineWorldMinCopy) * scale));
                    }
                }
                return list;
            }

            return LinearWorldToDisplay(coordinates, offset, round);
        }

        /// <summary>
        /// Transform a series of coordinates to Display space.
        /// </summary>
        /// <param name="coordinates">Coordinates in world space</param>
        /// <param name="offset">DisplayOffset servers as a translation between origin of the line and the Display space.</param>
        /// <param name="round">If true, round the coordinates to the nearest interger after transformation</param>
        /// <returns>Coordinates in Display space.</returns>
        public IList<double> ExternalWorldToDisplay(IList<double> coordinates, double offset, bool round)
        {
            // Always uses the unscaled world mapping, whatever the scale-power state.
            return LinearWorldToDisplay(coordinates, offset, round);
        }

        /// <summary>
        /// Transform a series of coordinates from Display space.
        /// </summary>
        /// <param name="coordinates">Coordinates in Display space.</param>
        /// <param name="offset">DisplayOffset servers as a translation between origin of the line and the Display space.</param>
        /// <returns>Coordinates in world space</returns>
        public override IList<double> DisplayToWorld(IList<double> coordinates, double offset)
        {
            if (_shouldShowScalePower)
            {
                if (coordinates == null) throw new ArgumentNullException("coordinates");

                var list = new List<double>(coordinates.Count);
                var length = Length;
                var lineWorldMinCopy = _lineWorldMin;
                var range = _lineWorldMax - _lineWorldMin;
                var scale = DoubleUtilities.IsZero(range) || DoubleUtilities.IsZero(length) ? 0.0 : range / length;
                offset += Origin;
                // Multiplying back by 10 to the power returns true world values, even though the
                // line bounds are held in scaled units.
                list.AddRange(coordinates.Select(coordinate => Math.Pow(10.0, _scalePowerIndex) * (lineWorldMinCopy + ((coordinate - offset) * scale))));
                return list;
            }
            return DisplayToLinearWorld(coordinates, offset);
        }

        /// <summary>
        /// Transform a series of coordinates from Display space.
        /// </summary>
        /// <param name="coordinates">Coordinates in Display space.</param>
        /// <param name="offset">DisplayOffset servers as a translation between origin of the line and the Display space.</param>
        /// <returns>Coordinates in world space</returns>
        public IList<double> ExternalDisplayToWorld(IList<double> coordinates, double offset)
        {
            return DisplayToLinearWorld(coordinates, offset);
        }


        /// <summary>
        /// Calculating tick positions.
        /// </summary>
        /// <param name="largeTickPositions">Coordinates for large ticks.</param>
        /// <param name="smallTickPositions">Coordinates for small ticks.</param>
        /// <param name="length">Length of the axis.</param>
        public void ExternalGetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length)
        {
            // Uses the raw WorldMin and WorldMax and does not touch the scale-power state or the
            // cached ticks.
            GetLinearTickPositions(largeTickPositions, smallTickPositions, length, WorldMin, WorldMax, LargeTickStep, LargeTickValue);
        }

        /// <summary>
        /// Calculate the size of tick label at position. If the Axis has new lines in its tick label, then this function will return a size with Width being the Length of the longest line in tick label.
        /// </summary>
        /// <param name="position">position to calculate tick label size.</param>
        /// <returns>size of the tick label</returns>
        protected override Size CalculateTickLabelSize(double position)
        {
            var result = base.CalculateTickLabelSize(position);

            if (_shouldShowScalePower)
            {
                // Reserves room for the power label. A vertical axis grows in width and a
                // horizontal axis grows in height.
                GetPowerScaleLableText(Math.Pow(10.0, _scalePowerIndex), out m_labelText, out m_exponentText, out m_rightBracketText);

                // A line where X1 equals X2 is vertical.
                if (DoubleUtilities.AreClose(X1, X2))
                {
                    double width = TickFontSize;
                    if (m_labelText != null)
                    {
                        width = m_labelText.Height * IndexLabelPositionRatio;
                    }
                    result = new Size(width + result.Width, result.Height);
                }

                if (DoubleUtilities.AreClose(Y1, Y2))
                {
                    double height = 0.0;
                    if (m_labelText != null)
                    {
                        height = m_labelText.Height;
                    }
                    result = new Size(result.Width, height + result.Height);
                }
            }

            return result;
        }

    
        #region Power Scale

        private void UpdatePowerScaleLabelPosition(DrawingContext dcObject)
        {
            if (_shouldShowScalePower)
            {
                // The texts are rebuilt on every draw so that they follow the current font and
                // foreground.
                GetPowerScaleLableText(Math.Pow(10.0, _scalePowerIndex), out m_labelText, out m_exponentText, out m_rightBracketText);

                if (DoubleUtilities.AreClose(Y1, Y2))
                {
                    //
                    //    For a horizontal line, display the log base and power on the right side of the line.
                    //

                    double x = Length;
                    // The label is placed at the right end of the horizontal axis, below the tick
                    // labels.
                    double y = TickFontSize * m_ScalePowerXAxisLabelTopOffsetRatio;

                    DrawLinearPowerScaleLabel(dcObject, new Point(x, y), m_labelText, m_exponentText, m_rightBracketText, true);
                }
                else if (DoubleUtilities.AreClose(X1, X2))
                {
                    //
                    //    For a vertical line, display the log base and power on the upper side of the line.
                    //
                    double x = -TickFontSize;
                    double y = TickFontSize;

                    var disLargeTickPositions = new List<double>();

                    disLargeTickPositions.AddRange(WorldToDisplay(_largeTickPositions));
                    // After sorting, index 0 is the topmost large tick in display space.
                    disLargeTickPositions.Sort();

                    if (disLargeTickPositions.Count > 0)
                    {
                        var minTickPosition = disLargeTickPositions[0];
                        // If the topmost tick label would collide with the power label above it,
                        // the power label is moved further left.
                        if (minTickPosition - TickFontSize / 2.0 - TopMostScalePosition < m_labelText.Width + m_exponentText.Width + m_rightBracketText.Width)
                        {
                            // Let the Tick Axis Label move left.
                            x -= minTickPosition;

                            // Leave some space in the middle of two Text
                           x+= TickFontSize / 3.0;
                        }
                    }

                    DrawLinearPowerScaleLabel(dcObject, new Point(x, y), m_labelText, m_exponentText, m_rightBracketText, false);
                }
            }
        }

        /// <summary>
        /// Override the power scale label text format on y axis.
        /// </summary>
        private void GetPowerScaleLableText(double position, 
            out FormattedText label, out FormattedText exponent, out FormattedText rightBracket)
        {
            // The base text is 1.1 times the tick font. The exponent is 0.7 of that, about 0.77
            // times the tick font, so it reads as a superscript.
            var fontSize = TickFontSize * IndexLabelFontRatio;
            double indexLabelFontSize = fontSize;
            var scaleFontSize = fontSize * SuperscriptFontRatio;

            label = new FormattedText("(x " + PlotConstants.LogTickLabelBase,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    Typeface,
                    indexLabelFontSize, Foreground);

            // The exponent is the base-10 logarithm of the factor, rounded to one decimal place. A
            // factor of 1000 gives 3.
            exponent = new FormattedText(string.Format(CultureInfo.CurrentCulture, TickLabelFormat, Math.Round(Math.Log10(position), 1)),
                            System.Globalization.CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            Typeface,
                            scaleFontSize, Foreground);

            rightBracket = new FormattedText(")",
                              System.Globalization.CultureInfo.CurrentCulture,
                              FlowDirection.LeftToRight,
                              Typeface,
                              TickFontSize, Foreground);
        }

        #endregion // Power Scale
    }
}
