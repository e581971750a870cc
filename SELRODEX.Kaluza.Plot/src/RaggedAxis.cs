using System;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Axis with Ragged option
    /// </summary>
    public class RaggedAxis : LabeledAxis
    {
        /// <summary>
        /// Initializes a new instance of the RaggedAxis class.
        /// </summary>
        public RaggedAxis()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RaggedAxis class with the specified axis label.
        /// </summary>
        /// <param name="label">Axis label.</param>
        public RaggedAxis(string label)
            : base(label)
        {
            Line = new RaggedAxisLine();
            // Labels are shown only when a non-empty label was supplied.
            ShowLabels = !string.IsNullOrEmpty(label);
        } 

        #region Line

        /// <summary>
        /// Gets the Line.
        /// </summary>
        public new RaggedAxisLine Line
        {
            // This cast holds while the line is the one set in the constructor. Assigning a
            // different AxisLine type through the setter makes this getter throw
            // InvalidCastException.
            get { return (RaggedAxisLine)base.Line; }
            protected set { base.Line = value; }
        }

        #endregion
    }

    /// <summary>
    /// Axis Line with Ragged option
    /// </summary>
    public class RaggedAxisLine : AxisLine
    {
        #region Ragged
        
        /// <summary>
        /// Identifies the Ragged dependency property.
        /// </summary>
        public static readonly DependencyProperty RaggedProperty =
            DependencyProperty.Register(
                "Ragged",
                typeof(bool),
                typeof(RaggedAxisLine),
                new FrameworkPropertyMetadata(false, 
                    FrameworkPropertyMetadataOptions.AffectsMeasure | 
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure | 
                    FrameworkPropertyMetadataOptions.AffectsRender, 
                    RaggedPropertyChangedCallback));

        // ReSharper disable InconsistentNaming
        private bool _Ragged;
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Gets or sets a value indicating whether the axis shapes ragged when cut short.
        /// </summary>
        public bool Ragged
        {
            // The getter reads a field cached by the change callback and avoids a GetValue lookup
            // on each read. The setter goes through the dependency property, so its metadata
            // triggers measure and render.
            get { return _Ragged; }
            set { SetValue(RaggedProperty, value); }
        }

        /// <summary>
        /// RaggedPropertyChangedCallback property.
        /// </summary>
        /// <param name="d">The dependancy object</param>
        /// <param name="eventArgs">The event args</param>
        private static void RaggedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            RaggedAxisLine axis = (RaggedAxisLine)d;
            axis._Ragged = (bool)eventArgs.NewValue;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the RaggedAxisLine class.
        /// </summary>
        public RaggedAxisLine()
        {
            // Cache the values
            _Ragged = (bool)GetValue(RaggedProperty);

            // Clipping keeps the teeth and the bottom edge, drawn 10 below Y1, from painting
            // outside the line's bounds.
            ClipToBounds = true;
        }

        #region Layout methods

        /// <inheritdoc/>
        internal override Size MeasureOverrideInternal(Size availableSize)
        {
            Size desiredSize = base.MeasureOverrideInternal(availableSize);

            if (Ragged)
            {
                switch (Orientation)
                {
                    case AxisOrientation.Bottom:
                        // When ragged, the height is the tooth depth plus 2, capped by the
                        // available height.
                        desiredSize.Height = Math.Min(availableSize.Height, PlotConstants.RaggedDepth + 2);
                        // Y1 is pushed down by up to RaggedDepth - 1 so the teeth, which rise to
                        // Y1 - RaggedDepth + 1, stay inside the measured height. The shift is
                        // clamped to at most height - 2 and never goes negative.
                        Y1 += Math.Max(0, Math.Min((desiredSize.Height - 2), PlotConstants.RaggedDepth - 1));
                        Y2 = Y1;
                        break;
                    default:
                        // Ragged is only supported for Bottom orientation. Any other orientation
                        // throws during measure and draw.
                        throw new NotSupportedException();
                }
            }

            return desiredSize;
        }

        /// <inheritdoc/>
        protected override void Draw(DrawingContext drawingContext)
        {
            if (!Ragged)
            {
                // Draw the line without ragged pieces
                DrawAxisLine(drawingContext, Pen);
                return;
            }

            switch (Orientation)
            {
                case AxisOrientation.Bottom:
                    #region Bottom

                    // Both ends are inset by half the stroke so the stroke stays within the line's
                    // extent. The right end also gains one pixel.
                    double x1 = Math.Min(X1, X2) + 0.5 * StrokeThickness;
                    double x2 = Math.Max(X1, X2) + 1 - 0.5 * StrokeThickness;

                    // account for the amount of width taken up by the
                    // configurable margins at each end of the axis
                    double totalRaggedSpace = Math.Max(x2 - x1 - 2 * PlotConstants.RaggedMargin, 0);

                    // The number of flank cycles to draw
                    int cycleCount = (int)Math.Floor((totalRaggedSpace + PlotConstants.RaggedPeriod - 1) / PlotConstants.RaggedPeriod);
                    // The division above rounds up: with 25 units of space and a period of 10, the
                    // count is floor(34 / 10) = 3. When the space is zero, the count is 0 and a
                    // straight line is drawn instead.
                    if (cycleCount < 1)
                    {
                        // Not enough room to draw even a single flank!  Draw a straight line instead.
                        DrawAxisLine(drawingContext, Pen);
                        return;
                    }

                    // determine how much of the margin space to use for offsetting the beginning and the end of the flank area
                    double drawableFlankSpaceLength = cycleCount * PlotConstants.RaggedPeriod;
                    // Because the cycle count rounds up, the drawn teeth can be wider than the
                    // space, which makes this offset zero or negative. For example, 25 - 30 gives
                    // -2.5, shifting the teeth left so they stay centred.
                    double rightOffset = 0.5*(totalRaggedSpace - drawableFlankSpaceLength);

                    // create the ragged horizontal line
                    StreamGeometry raggedGeometry = new StreamGeometry();
                    using (StreamGeometryContext context = raggedGeometry.Open())
                    {
                        Point point = new Point(x1, Y1);
                        context.BeginFigure(point, true, true);

                        // draw straight line from the left end to the proper place for beginning the ragged portion
                        point.X = x1 + PlotConstants.RaggedMargin;
                        context.LineTo(point, true, true);

                        for (int i = 0; i < cycleCount; ++i)
                        {
                            // create the ragged line iteratively
                            point.Y = Y1 - PlotConstants.RaggedDepth + 1;
                            // Peaks fall at odd half-periods and valleys at even half-periods. For
                            // a period of 10 and no offset, the peaks sit at 5, 15, 25 past the
                            // margin.
                            point.X = x1 + PlotConstants.RaggedMargin + rightOffset + 0.5 * (2 * i + 1) * PlotConstants.RaggedPeriod;
                            context.LineTo(point, true, true);

                            // The last cycle ends at a peak. The line after the loop then runs
                            // from that peak back down to Y1 at the end of the ragged area.
                            if (i == cycleCount - 1)
                            {
                                // if this is the last cycle, bail without finishing it
                                break;
                            }

                            point.Y = Y1;
                            point.X = x1 + PlotConstants.RaggedMargin + rightOffset + 0.5*(2*i + 2)*PlotConstants.RaggedPeriod;
                            context.LineTo(point, true, true);
                        }

                        // draw straight line from the end of the ragged area to the right side of the plot
                        point.Y = Y1;
                        point.X = x1 + PlotConstants.RaggedMargin + totalRaggedSpace;
                        context.LineTo(point, true, true);

                        point.X = x2;
                        context.LineTo(point, true, true);

                        // Draw the bottom line to accentuate the ragged line
                        point.Y += 10;
                        // The figure is closed and filled with the window background. This masks
                        // whatever lies under the band between the teeth and the bottom edge.
                        context.LineTo(point, true, true);
                        point.X = x1;
                        context.LineTo(point, true, true);
                    }
                    // Freeze it to reduce hanging
                    if (raggedGeometry.CanFreeze)
                    {
                        // A frozen geometry can no longer be modified and is not tracked for
                        // changes while it is drawn.
                        raggedGeometry.Freeze();
                    }
                    drawingContext.DrawGeometry(PlotBrushes.WindowBackground, Pen, raggedGeometry);
                    #endregion
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion
    }
}
