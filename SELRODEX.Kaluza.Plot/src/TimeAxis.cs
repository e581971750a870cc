using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Time axis
    /// </summary>
    public class TimeAxis : ScaledAxis
    {
        /// <summary>
        /// Initialize a new instance of the TimeAxis class.
        /// </summary>
        public TimeAxis()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initialize a new instance of the TimeAxis class.
        /// </summary>
        /// <param name="label">label</param>
        public TimeAxis(string label)
            : base(label)
        {
            Line = new TimeAxisLine();
        }

        /// <summary>
        /// Initializes a new instance of the TimeAxis class.
        /// </summary>
        /// <param name="label">Axis label.</param>
        /// <param name="worldMin">Minimum position of the area.</param>
        /// <param name="worldMax">Maximum position of the area.</param>
        public TimeAxis(string label, double worldMin, double worldMax)
            : this(label)
        {
            Line.WorldMin = worldMin;
            Line.WorldMax = worldMax;
        }

        /// <summary>
        /// Gets or sets the Line.
        /// </summary>
        public new TimeAxisLine Line
        {
            // "as" yields null, rather than throwing, if the base line was replaced by a different
            // AxisLine type.
            get { return base.Line as TimeAxisLine; }
            set { base.Line = value; }
        }
    }

    /// <summary>
    /// Axis Line for Time axis
    /// </summary>
    public class TimeAxisLine : ScaledAxisLine
    {
        #region TimeScale

        /// <summary>
        /// Identifies the TimeScale dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeScaleProperty =
            DependencyProperty.Register(
                "TimeScale",
                typeof(double),
                typeof(TimeAxisLine),
                new FrameworkPropertyMetadata(
                    1.0, 
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    TimeScalePropertyChangedCallback),
                PlotUtilities.ValidatePositiveValueCallback);

        // ReSharper disable InconsistentNaming
        private double _TimeScale;
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Gets or sets the time scale.
        /// </summary>
        public double TimeScale
        {
            // This reads the value cached by the change callback. Values that are not positive are
            // rejected by the registered validation callback before the cache is updated.
            get { return _TimeScale; }
            set { SetValue(TimeScaleProperty, value); }
        }

        private static void TimeScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            TimeAxisLine axis = (TimeAxisLine)d;
            axis._TimeScale = (double)eventArgs.NewValue;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the TimeAxisLine class.
        /// </summary>
        public TimeAxisLine()
        {
            //Cache the value
            _TimeScale = (double)GetValue(TimeScaleProperty);
            // A new line starts without unit handling. UnitText changes only in
            // UpdateTimeClampValue, and only when IsAstriosData is true.
            IsAstriosData = false;
            UnitText = string.Empty;
        }

        #region Layout methods

        /// <summary>
        /// Generates a sequence of positions on this axis that would be good candidates
        /// for tick mark positions. Ticks will only be drawn for positions
        /// that are within the range of the axis (WorldMin/WorldMax).
        /// It's ok if the sequence set by this method extends past either
        /// end of the axis.
        /// </summary>
        /// <param name="largeTickPositions">List of positions for large tick marks.
        /// The passed-in value is guaranteed to be non-null.
        /// Append the sequence of tick position to this list.
        /// For each tick, also provide a tick label in tickLabels.</param>
        /// <param name="smallTickPositions">List of positions for small tick marks.
        /// The passed-in value is guaranteed to be non-null.
        /// </param>
        /// <param name="length">Length of axis, in mm</param>
        public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length)
        {
            // Draw linear ticks
            double largeTickStep = WorldToTime(LargeTickStep);
            double largeTickValue = WorldToTime(LargeTickValue);
            double worldMax, worldMin;
            // The out order is max then min. The bounds come back already divided into the current
            // unit, so ticks are generated in seconds, minutes or hours.
            UpdateTimeClampValue(out worldMax, out worldMin);
            GetLinearTickPositions(
                 largeTickPositions, 
                 smallTickPositions, 
                 length, 
                 worldMin, 
                 worldMax, 
                 largeTickStep, 
                 largeTickValue);
        }

        /// <summary>
        /// Convert a world value to the time scale; the value is returned unchanged
        /// </summary>
        /// <param name="value">Time value</param>
        /// <returns>Time value in the current time scale</returns>
        private static double WorldToTime(double value)
        {
            // This is an identity conversion; TimeScale is not applied anywhere in this class.
            return value;
        }

        protected override void DrawTickLabel(DrawingContext drawingContext, double position, Point point)
        {
            DrawLinearTickLabel(drawingContext, WorldToTime(position), point);
        }

        protected override Size CalculateTickLabelSize(double position)
        {
            // The position is rounded before measuring, so the size is that of a whole-number
            // label.
            position = Math.Round(position);
            return CalculateLinearTickLabelSize(WorldToTime(position));
        }

        /// <summary>
        /// Convert positions from world data value to screen point
        /// </summary>
        /// <param name="coordinates">The source collection.</param>
        /// <param name="offset">The default point offset.</param>
        /// <param name="round">Whether to round the output.</param>
        /// <returns>Converted points</returns>
        public override IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round)
        {
            return LinearWorldToDisplay(coordinates, offset, round);
        }

        /// <summary>
        /// Convert positions from screen point to world data value
        /// </summary>
        /// <param name="coordinates">The source collection.</param>
        /// <param name="offset">The default point offset.</param>
        /// <returns>Converted data value</returns>
        public override IList<double> DisplayToWorld(IList<double> coordinates, double offset)
        {
            return DisplayToLinearWorld(coordinates, offset);
        }

        /// <summary>
        /// Gets the limiting tick value in world coords.
        /// Ticks at coordinates less than this value should not be drawn.
        /// </summary>
        protected override double MinimumTickLabelLengthPosition
        {
            get
            {
                double worldMin, worldMax;
                UpdateTimeClampValue(out worldMax, out worldMin);
                return worldMax;
            }
        }

        /// <summary>
        /// Convert positions from screen point to world data value
        /// </summary>
        /// <param name="coordinates">The source collection.</param>
        /// <param name="offset">The default point offset.</param>
        /// <returns>Converted data value</returns>
        protected IList<double> DisplayToLinearWorld(IList<double> coordinates, double offset)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException(nameof(coordinates));
            }

            List<double> positions = new List<double>(coordinates.Count);

            double worldMin = 0;
            double worldMax = 0;
            UpdateTimeClampValue(out worldMax, out worldMin);
            double length = Length;
            // A zero length gives a scale of 0, which maps every display coordinate to worldMin.
            double scale = DoubleUtilities.IsZero(length)
                ? 0
                : (worldMax - worldMin) / length;
            // Origin is added so the input coordinates are taken relative to the line's start.
            offset += Origin;
            positions.AddRange(coordinates.Select(coordinate => worldMin + (coordinate - offset) * scale));

            return positions;
        }

        /// <summary>
        /// Convert positions from world data value to screen point
        /// </summary>
        /// <param name="coordinates">The source collection.</param>
        /// <param name="offset">The default point offset.</param>
        /// <param name="round">Whether to round the output.</param>
        /// <returns>Converted points</returns>
        protected IList<double> LinearWorldToDisplay(IList<double> coordinates, double offset, bool round)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException(nameof(coordinates));
            }

            List<double> positions = new List<double>(coordinates.Count);

            Func<double, double> transform = round ? Math.Round : x => x;

            double worldMin = 0;
            double worldMax = 0;
            UpdateTimeClampValue(out worldMax, out worldMin);
            double range = worldMax - worldMin;
            // A zero range gives a scale of 0, which places every world value at the offset.
            double scale = DoubleUtilities.IsZero(range)
                ? 0
                : Length/range;
            offset += Origin;
            // Input values are compared against the bounds after unit conversion, so they must be
            // in the same unit, e.g. minutes when UnitText is "min".
            positions.AddRange(coordinates.Select(coordinate => offset + transform((coordinate - worldMin) * scale)));

            return positions;
        }

        /// <summary>
        /// Calculate the max tick label size
        /// </summary>
        /// <param name="position">Position value</param>
        /// <returns>Calculated tick label size</returns>
        protected Size CalculateLinearTickLabelSize(double position)
        {
            // attempt to make a formatted text object
            FormattedText ft = GetLinearTickLabel(position);
            Size size = new Size(ft.Width, ft.Height);
            // Labels of four characters or fewer are padded to the nominal label size. This keeps
            // the reserved label space steady as short values change.
            if (ft.Text.Length <= 4)
            {
                size.Width = Math.Max(size.Width, NominalLinearLabel.Width);
                size.Height = Math.Max(size.Height, NominalLinearLabel.Height);
            }

            return size;
        }

        private FormattedText GetLinearTickLabel(double position)
        {
            // force it to zero if it's very close
            if (Math.Abs(position) <= PlotConstants.ZeroThreshold)
            {
                position = 0.0;
            }
            
            // The value is formatted with the default conversion. The result is then inserted into
            // TickLabelFormat as a string.
            string pos = string.Format("{0}", position);

            if (IsAstriosData)
            {
                // When unit handling is on, every label carries the unit chosen by the last clamp
                // update.
                pos = string.Format("{0} {1}", position, UnitText);
            }

            return new FormattedText(
                string.Format(CultureInfo.CurrentCulture, TickLabelFormat, pos),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface,
                TickFontSize,
                Foreground);
        }

        /// <summary>
        /// Besides returning the bounds, this sets UnitText as a side effect. Any call can
        /// therefore change the unit shown on later labels.
        /// </summary>
        private void UpdateTimeClampValue(out double astriosWorldMax, out double astriosWorldMin)
        {
            astriosWorldMax = WorldMax;
            astriosWorldMin = WorldMin;

            if (!IsAstriosData)
            {
                return;
            }

            // The branches are tested in order. Max 90 with range 90 takes the minutes branch and
            // gives 0 to 1.5 min. Max 5000 with range 30 stays in seconds, because the range is
            // under 60.
            if (WorldMax < 60 || astriosWorldMax - astriosWorldMin < 60)
            {
                astriosWorldMax = WorldMax;
                astriosWorldMin = WorldMin;
                UnitText = "sec";
            }
            else if (WorldMax >= 60 && WorldMax < 3600 ||
                astriosWorldMax - astriosWorldMin >= 60 && astriosWorldMax - astriosWorldMin < 3600)
            {
                astriosWorldMax = WorldMax/60;
                astriosWorldMin = WorldMin/60;
                UnitText = "min";
            }
            else if (WorldMax >= 3600 || astriosWorldMax - astriosWorldMin >= 3600)
            {
                astriosWorldMax = WorldMax/3600;
                astriosWorldMin = WorldMin/3600;
                UnitText = "hr";
            }
        }
        #endregion
    }
}
