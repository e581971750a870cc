/*
 * Draws a plot axis on a logicle scale and overlays a pointed thumb marker whose position along
 * the axis encodes NegativeWidth. The Decades, NegativeWidth and Fill dependency properties are
 * copied into private fields by their change callbacks. Decades and NegativeWidth changes also
 * call UpdateWorldLimitsFromTransformCoefficients, which caches the transformed world limits
 * (_expectMin, _expectMax) and the world value that transforms to zero (OriginWorldMin). Tick
 * layout, thumb placement, the thumb-drag inverse and label formatting all read these cached
 * values, which are refreshed here only in the constructor and on Decades or NegativeWidth
 * changes. GetTickPositions splits the axis length into up to three segments, a negative log part,
 * a linear band around zero and a positive log part, and merges their ticks while demoting
 * colliding labels. Layout measurement widens the element to fit the thumb, and hit testing
 * reports thumb hits before deferring to the base line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Compute;
using System.Globalization;

namespace SELRODEX.Kaluza.Plot {
    /// <summary>
    /// Represents a <see cref="Line"/> as a logicle <see cref="ScaledAxisLine"/>.
    /// </summary>
    public class LogicleAxisLine : ScaledAxisLine {
        #region Public Static Data Members

        /// <summary>
        /// Identifies the <see cref="Decades"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DecadesProperty = DependencyProperty.Register("Decades", typeof(double), typeof(LogicleAxisLine), new FrameworkPropertyMetadata(PlotConstants.DefaultLogicleAxisDecades, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(DecadesPropertyChangedCallback)), new ValidateValueCallback(PlotUtilities.ValidatePositiveValueCallback));

        #endregion

        #region Public Static Methods
        /// <summary>
        /// Identifies the <see cref="NegativeWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NegativeWidthProperty = DependencyProperty.Register("NegativeWidth", typeof(double), typeof(LogicleAxisLine), new FrameworkPropertyMetadata(PlotConstants.DefaultNegativeWidth, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(NegativeWidthPropertyChangedCallback)), new ValidateValueCallback(ValidateNegativeWidthValueCallback));
        #endregion

        #region Public Static Data Members
        /// <summary>
        /// Identifies the <see cref="Fill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(LogicleAxisLine), new FrameworkPropertyMetadata(PlotBrushes.DefaultThumbFill, FrameworkPropertyMetadataOptions.AffectsRender,
            new PropertyChangedCallback(FillPropertyChangedCallback)));

        #endregion

        #region Data

        /// <summary>
        /// The backing fields mirror the dependency property values so getters avoid GetValue. They
        /// stay in sync only through the change callbacks, which is why the constructor seeds them
        /// from the defaults.
        /// </summary>
        private double _Decades;
        private double _NegativeWidth;
        private Brush _Fill;
        /// <summary>
        /// Local rollover flag. The Rollover getter masks it with the parent's IsRolloverEnabled,
        /// so a stored true still reads false while rollover is disabled.
        /// </summary>
        private bool _Rollover;
        /// <summary>
        /// World value whose logicle transform is 0. GetTickPositions negates it to get the upper
        /// world bound of the linear band, and DrawTickLabel treats (OriginWorldMin,
        /// |OriginWorldMin|] as linear-labelled.
        /// </summary>
        private double _originWorldMin;
        /// <summary>
        /// Logicle-transformed WorldMin and WorldMax. The span _expectMax - _expectMin is the
        /// transformed range drawn across Length, and thumb placement and segment lengths are
        /// fractions of it.
        /// </summary>
        private double _expectMin;
        private double _expectMax;
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of <see cref="LogicleAxisLine"/>.
        /// </summary>
        public LogicleAxisLine() {
            // Change callbacks do not fire for default values, so the fields are seeded from the
            // registered defaults here. Otherwise the getters would return 0 or null.
            this._Decades = (double)this.GetValue(LogicleAxisLine.DecadesProperty);
            this._NegativeWidth = (double)this.GetValue(LogicleAxisLine.NegativeWidthProperty);
            this._Fill = (Brush)this.GetValue(LogicleAxisLine.FillProperty);
            // The tool tip is created disabled so it never opens on hover. StaysOpen and Relative
            // placement to this element let UpdateToolTipContentAndPosition place it by explicit
            // offsets in this element's coordinates.
            this.ToolTip = new ToolTip();
            ToolTipService.SetIsEnabled(this, false);
            this.ToolTip.StaysOpen = true;
            this.ToolTip.Placement = PlacementMode.Relative;
            this.ToolTip.PlacementTarget = this;
            // Fills the cached transformed limits. It returns without change while WorldMin or
            // WorldMax is NaN.
            this.UpdateWorldLimitsFromTransformCoefficients();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the tool tip effect of this element.
        /// </summary>
        public new ToolTip ToolTip {
            get {
                // Returns null when the base tool tip holds something other than a ToolTip object,
                // such as a plain string.
                return base.ToolTip as ToolTip;
            }
            set {
                base.ToolTip = value;
            }
        }

        internal bool Rollover {
            get {
                return this._Rollover && this.IsRolloverEnabled;
            }
            set {
                // The visual is invalidated only on a real change, so repeated mouse-move updates
                // with the same value cause no redraw.
                if (this._Rollover != value) {
                    this._Rollover = value;
                    this.InvalidateVisual();
                }
            }
        }

        internal bool Highlight {
            get {
                // Highlight and IsRolloverEnabled read false while the element has no parent.
                return this.Parent != null && this.Parent.Highlight;
            }
        }

        internal bool IsRolloverEnabled {
            get {
                return this.Parent != null && this.Parent.IsRolloverEnabled;
            }
        }


        /// <summary>
        /// Gets the thumb geometry.
        /// </summary>
        internal Geometry ThumbGeometry { get; private set; }

        /// <summary>
        /// Gets or sets the decades of this logicle axis line.
        /// </summary>
        public double Decades {
            get {
                return this._Decades;
            }
            set {
                // The setter goes through SetValue so validation and the change callback run. The
                // field itself is updated only inside the callback.
                this.SetValue(LogicleAxisLine.DecadesProperty, value);
            }
        }

        private static void DecadesPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            var logicleAxisLine = (LogicleAxisLine)d;

            // The field is assigned before the recompute because
            // UpdateWorldLimitsFromTransformCoefficients reads Decades through the getter, which
            // returns the field.
            logicleAxisLine._Decades = (double)eventArgs.NewValue;
            logicleAxisLine.UpdateWorldLimitsFromTransformCoefficients();
        }

        /// <summary>
        /// Gets or sets the negative width of this logicle axis line.
        /// </summary>
        public double NegativeWidth {
            get {
                return this._NegativeWidth;
            }
            set {
                this.SetValue(LogicleAxisLine.NegativeWidthProperty, value);
            }
        }

        private static void NegativeWidthPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            var logicleAxisLine = (LogicleAxisLine)d;

            // The field is set first because both following calls read NegativeWidth through the
            // getter. The tool tip update throws NotSupportedException for Top and Right
            // orientations, so a NegativeWidth change on those axes fails here.
            logicleAxisLine._NegativeWidth = (double)eventArgs.NewValue;
            logicleAxisLine.UpdateToolTipContentAndPosition();
            logicleAxisLine.UpdateWorldLimitsFromTransformCoefficients();
        }
        #endregion
        #region Internal Static Methods

        /// <summary>
        /// Returns whether the specified negative width value is valid.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>true if the value is valid; otherwise false.</returns>
        internal static bool ValidateNegativeWidthValueCallback(object value) {
            // Accepts a boxed double or int in the closed range 0 to 1. For an int this means only
            // 0 or 1. Null and every other type are rejected.
            if (value != null) {
                if (value is double) {
                    var actualValue = (double)value;
                    return actualValue >= 0d && actualValue <= 1d;
                } else if (value is int) {
                    var actualValue = (int)value;
                    return actualValue >= 0 && actualValue <= 1;
                }
            }
            return false;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the fill of the thumb in this logicle axis line. For logicle scale only.
        /// This is a dependency property.
        /// </summary>
        public Brush Fill {
            get {
                return this._Fill;
            }
            set {
                this.SetValue(LogicleAxisLine.FillProperty, value);
            }
        }

        private static void FillPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            var logicleAxisLine = (LogicleAxisLine)d;
            // Only mirrors the brush. The redraw comes from the AffectsRender flag in the
            // metadata.
            logicleAxisLine._Fill = (Brush)eventArgs.NewValue;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Determines whether or not a point in this object lies on the thumb of this axis line.
        /// </summary>
        /// <param name="point">The point to test for inclusion in the thumb.</param>
        /// <returns>True if the point lies on the thumb; otherwise, false.</returns>
        internal bool IsPointInThumb(Point point) {
            // There is no thumb hit while ticks are hidden, while rollover is disabled, or before
            // measure or draw has built a geometry.
            if (!this.ShowTicks || !this.IsRolloverEnabled || this.ThumbGeometry == null) {
                return false;
            }

            // Discover if the point lies within the interior of the path.
            if (this.ThumbGeometry.FillContains(point)) {
                return true;
            }

            // Discover if the point lies within the thumb's widened stroke. This area is akin to the perimeter of
            // the path.
            var hitTestPen = new Pen(this.Stroke, PlotConstants.DefaultClickSlop);
            if (hitTestPen.CanFreeze) {
                hitTestPen.Freeze();
            }
            return this.ThumbGeometry.StrokeContains(hitTestPen, point);
        }


        /// <summary>
        /// Calculates the negative width that the thumb should be set to.
        /// </summary>
        /// <param name="position">Current position</param>
        /// <returns>Calculated width</returns>
        internal double CalculateNegativeWidthFromThumbPosition(Point position) {
            // Maps a pointer position to a NegativeWidth value. The offset from X1 or Y1 becomes a
            // fraction t of Length clamped to [0,1], t picks the transformed value _expectMin +
            // t*span, and that value is halved. This undoes GetThumbPosition, which places the
            // thumb at transformed value 2*NegativeWidth. Example: X1=10, Length=200,
            // _expectMin=0, _expectMax=1, pointer X=60 gives t=0.25 and a result of 0.125, and
            // GetThumbPosition maps 0.125 back to (0.25-0)/1*200+10 = 60.
            switch (this.Orientation) {
                case AxisOrientation.Top:
                case AxisOrientation.Bottom:
                    double distanceFromX1 = Math.Min((position.X - this.X1) / this.Length, 1);
                    if (distanceFromX1 < 0) {
                        distanceFromX1 = 0;
                    }
                    double distance = distanceFromX1 * (_expectMax - _expectMin);
                    return (distance + _expectMin) / 2;
                case AxisOrientation.Left:
                case AxisOrientation.Right:
                    double distanceFromY1 = Math.Min((position.Y - this.Y1) / this.Length, 1);
                    if (distanceFromY1 < 0) {
                        distanceFromY1 = 0;
                    }
                    double distance1 = distanceFromY1 * (_expectMax - _expectMin);
                    return (distance1 + _expectMin) / 2;
                default:
                    // Orientations other than the four axis sides are rejected.
                    throw new NotSupportedException();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Populates the large tick positions and small tick positions representing where to render ticks for the axis
        /// line.
        /// </summary>
        /// <param name="largeTickPositions">List to store large tick positions.</param>
        /// <param name="smallTickPositions">List to store small tick positions.</param>
        /// <param name="length">The length of this axis in device units.</param>
        public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length) {
            // Either output list may be null to skip that tick kind. Every segment below checks
            // the same nulls before merging.
            if (largeTickPositions != null) {
                largeTickPositions.Clear();
            }
            if (smallTickPositions != null) {
                smallTickPositions.Clear();
            }

            // Minimum gap, in scaled device units, that collision removal keeps between
            // neighbouring labels.
            var minimumTickLabelSpacing = 8d * Scale;
            // Positive world bound of the linear band. OriginWorldMaxF is that bound transformed,
            // in the same units as _expectMin and _expectMax, so the two can be compared to split
            // the length. If Mode matches no case it stays 0.
            var originWorldMinF = -this.OriginWorldMin;
            var OriginWorldMaxF = 0.0;
            switch (Mode) {
                case ScaleModeType.Legacy:
                    OriginWorldMaxF = KaluzaMath.Logicle(originWorldMinF, Constants.MaximumLogicalValue, NegativeWidth, Decades);
                    break;
                case ScaleModeType.Astrios:
                    OriginWorldMaxF = KaluzaMath.Logicle(originWorldMinF, Constants.MaximumAstriosValue, NegativeWidth, Decades);
                    break;
                case ScaleModeType.FullRange:
                    OriginWorldMaxF = KaluzaMath.Logicle(originWorldMinF, this.Range, NegativeWidth, Decades);
                    break;
            }

            // Splits length by where the transformed range falls. If all of it is below 0, it is
            // all negative log. If the maximum is in [0, OriginWorldMaxF), it is negative log plus
            // linear. Otherwise it is up to all three parts. Example: _expectMin=-0.1,
            // _expectMax=0.9, OriginWorldMaxF=0.3, length=100 takes the last branch: log part
            // 0.1/1.0*100=10, linear part 0.3/1.0*100=30, positive part 100-10-30=60.
            var negativeLogLength = 0.0;
            var NegativeLinearLength = 0.0;
            // initial value for positive linear Length
            var PositiveLinearLength = 0.0;
            if (_expectMax < 0) {
                negativeLogLength = length;
            } else if (0 <= _expectMax && _expectMax < OriginWorldMaxF) {
                if (_expectMin < 0) {
                    negativeLogLength = Math.Min(Math.Abs(_expectMin) / (_expectMax - _expectMin) * length, length);
                    NegativeLinearLength = length - negativeLogLength;
                } else {
                    NegativeLinearLength = length;
                }
            } else {
                if (_expectMin < 0) {
                    negativeLogLength = Math.Min(Math.Abs(_expectMin) / (_expectMax - _expectMin) * length, length);
                    NegativeLinearLength = Math.Min(OriginWorldMaxF / (_expectMax - _expectMin) * length, length);
                }
                if (0 <= _expectMin && _expectMin < OriginWorldMaxF) {
                    NegativeLinearLength = Math.Min((OriginWorldMaxF - _expectMin) / (_expectMax - _expectMin) * length, length);
                }
            }
            // The positive log segment gets whatever length the first two segments leave over.
            PositiveLinearLength = length - negativeLogLength - NegativeLinearLength;

            // Negative log ticks are computed on magnitudes. The lower magnitude is
            // |min(OriginWorldMin, WorldMax)| and the upper is |WorldMin|, passed with their
            // base-10 logs, and the resulting ticks are negated back onto the negative side.
            if (!DoubleUtilities.IsZero(negativeLogLength)) {
                var absMax = Math.Abs(Math.Min(-originWorldMinF, this.WorldMax));
                var absMin = Math.Abs(this.WorldMin);
                var logAbsMax = Math.Log10(absMax);
                var logAbsMin = Math.Log10(absMin);
                // Segment lists are allocated under the same null conditions as the caller's
                // lists, so each merge loop below reads a non-null segment list whenever it runs.
                var negativeLargeTickPositions = (largeTickPositions != null) ? new List<double>() : null;
                var negativeSmallTickPositions = (smallTickPositions != null) ? new List<double>() : null;
                GetLogTickPositions(negativeLargeTickPositions, negativeSmallTickPositions, negativeLogLength, Math.Abs(absMax), logAbsMax, absMin, logAbsMin, this.LargeTickStep, this.LargeTickValue);

                if (negativeLargeTickPositions != null) {
                    negativeLargeTickPositions = negativeLargeTickPositions.Select(a => -a).ToList();
                }

                if (negativeSmallTickPositions != null) {
                    negativeSmallTickPositions = negativeSmallTickPositions.Select(a => -a).ToList();
                }

                // Compares the last tick already collected with the first tick of this segment and
                // demotes one of them to a small tick if their labels overlap.
                this.RemoveLogLinearTickLabelCollision(largeTickPositions, negativeLargeTickPositions, smallTickPositions, minimumTickLabelSpacing);


                if (largeTickPositions != null) {
                    foreach (var value in negativeLargeTickPositions) {
                        // Contains skips exact duplicates, such as a boundary value produced by
                        // two adjacent segments.
                        if (!largeTickPositions.Contains(value)) {
                            largeTickPositions.Add(value);
                        }
                    }
                }

                if (smallTickPositions != null) {
                    foreach (var value in negativeSmallTickPositions) {
                        if (!smallTickPositions.Contains(value)) {
                            smallTickPositions.Add(value);
                        }
                    }
                }
            }

            // The linear band runs over world values clamped to [OriginWorldMin, -OriginWorldMin]
            // and is intersected with the axis limits.
            if (!DoubleUtilities.IsZero(NegativeLinearLength)) {
                var negativeLargeTickPositions = (largeTickPositions != null) ? new List<double>() : null;
                var negativeSmallTickPositions = (smallTickPositions != null) ? new List<double>() : null;
                var worldMin = Math.Max(this.WorldMin, -originWorldMinF);
                var worldMax = Math.Min(this.WorldMax, originWorldMinF);
                this.GetLinearTickPositions(negativeLargeTickPositions, negativeSmallTickPositions, NegativeLinearLength, worldMin, worldMax, Double.NaN, 0.0);

                // Thins crowded labels outward from zero, or from the first tick when zero is
                // absent, before anything is merged.
                this.RemoveLinearTickLabelCollisions(negativeLargeTickPositions, negativeSmallTickPositions, minimumTickLabelSpacing);

                // Runs only when the linear band reaches the axis end, that is, when there is no
                // positive log segment.
                if (DoubleUtilities.IsZero(PositiveLinearLength) && negativeLargeTickPositions != null && negativeLargeTickPositions.Count > 0) {

                    var tooLong = true;

                    var min = negativeLargeTickPositions[0];
                    var max = negativeLargeTickPositions[negativeLargeTickPositions.Count - 1];

                    foreach (var i in negativeLargeTickPositions) {
                        var number = (double)i;
                        // The estimated label width is character count times TickFontSize, with
                        // Length/10 as the threshold. Example: with Length=300 and TickFontSize=12
                        // the threshold is 30, and "-1000" (5 chars, 60) exceeds it and clears
                        // tooLong.
                        if ((number.ToString().Length * TickFontSize) > Length / 10) {
                            tooLong = false;
                            break;
                        }
                    }

                    // When some label is too wide and the end ticks are symmetric about zero, only
                    // min, 0 and max stay large. Example: [-1000,-500,0,500,1000] becomes large
                    // [-1000,0,1000], and -500, 0 and 500 go to the small list.
                    if (!tooLong && Math.Abs(min).Equals(Math.Abs(max))) {
                        var newNegativeLargeTickPositions = new List<double>();
                        newNegativeLargeTickPositions.Add(min);
                        newNegativeLargeTickPositions.Add(0);
                        newNegativeLargeTickPositions.Add(max);

                        // Remove middle ticks from largeTickPositions and save propriety to smallTickPositions
                        if (negativeSmallTickPositions == null) {
                            // Created so the demotion loop has a target. It is merged only when
                            // the caller passed a small-tick list.
                            negativeSmallTickPositions = new List<double>();
                        }
                        for (int i = 1; i < negativeLargeTickPositions.Count - 1; i++) {
                            if (!negativeSmallTickPositions.Contains(negativeLargeTickPositions[i])) {
                                negativeSmallTickPositions.Add(negativeLargeTickPositions[i]);
                            }
                        }

                        negativeLargeTickPositions.Clear();
                        negativeLargeTickPositions.AddRange(newNegativeLargeTickPositions);
                    }
                }

                // The linear ticks are appended after any negative log ticks, so the last entry
                // becomes the neighbour checked against the positive segment below.
                if (largeTickPositions != null) {
                    foreach (var value in negativeLargeTickPositions) {
                        if (!largeTickPositions.Contains(value)) {
                            largeTickPositions.Add(value);
                        }
                    }
                }

                if (smallTickPositions != null) {
                    foreach (var value in negativeSmallTickPositions) {
                        if (!smallTickPositions.Contains(value)) {
                            smallTickPositions.Add(value);
                        }
                    }
                }
            }

            // The positive log segment starts at the larger of the linear band's upper bound and
            // WorldMin and ends at WorldMax. Both bounds are passed with their base-10 logs.
            if (!DoubleUtilities.IsZero(PositiveLinearLength)) {
                var worldMinF = Math.Max(originWorldMinF, this.WorldMin);
                var worldMaxF = this.WorldMax;
                var logMin = Math.Log10(worldMinF);
                var logMax = Math.Log10(worldMaxF);
                var positiveLargeTickPositions = (largeTickPositions != null) ? new List<double>() : null;
                var positiveSmallTickPositions = (smallTickPositions != null) ? new List<double>() : null;
                GetLogTickPositions(positiveLargeTickPositions, positiveSmallTickPositions, PositiveLinearLength, Math.Abs(worldMinF),
                                                 logMin, worldMaxF, logMax, this.LargeTickStep, this.LargeTickValue);
                // Because segments are appended in order, the last entry of largeTickPositions is
                // the last tick of the previous segment. Its label is checked against the first
                // positive log label.
                this.RemoveLogLinearTickLabelCollision(largeTickPositions, positiveLargeTickPositions, smallTickPositions, minimumTickLabelSpacing);

                if (largeTickPositions != null) {
                    foreach (var value in positiveLargeTickPositions) {
                        if (!largeTickPositions.Contains(value)) {
                            largeTickPositions.Add(value);
                        }
                    }
                }

                if (smallTickPositions != null) {
                    foreach (var value in positiveSmallTickPositions) {
                        if (!smallTickPositions.Contains(value)) {
                            smallTickPositions.Add(value);
                        }
                    }
                }
            }
        }

       
        /// <summary>
        /// Good For Testing
        /// 
        /// </summary>
        public double OriginWorldMin {
            get {
                return _originWorldMin;
            }

            set {
                // A plain field write: nothing is invalidated, and the next
                // UpdateWorldLimitsFromTransformCoefficients call overwrites the value.
                _originWorldMin = value;
            }
        }
        /// <summary>
        /// Good For Testing
        /// 
        /// </summary>
        public double ExpectMin {
            get {
                return _expectMin;
            }

            set {
                // A plain field write with no invalidation. It changes thumb placement and segment
                // lengths only on the next layout or draw.
                _expectMin = value;
            }
        }
        /// <summary>
        /// Transformed WorldMax. Together with ExpectMin it sets the span that Length represents.
        /// </summary>
        public double ExpectMax {
            get {
                return _expectMax;
            }

            set {
                _expectMax = value;
            }
        }
        /// <summary>
        /// Returns the coordinates converted from device to display coordinates.
        /// </summary>
        /// <param name="coordinates">Coordinates to convert.</param>
        /// <param name="offset">Offset for the coordinates.</param>
        /// <param name="round">True to round the resulting coordinates.</param>
        /// <returns>
        /// The coordinates converted from device to display coordinates.
        /// </returns>
        public override IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round) {
            if (coordinates == null) {
                throw new ArgumentNullException("coordinates");
            }

            var result = new List<double>(coordinates.Count);
            // Rounding, when requested, applies to the scaled transform before the offset is
            // added, so a fractional offset survives. Example: offset 10.5 and a scaled value of
            // 33.4 give 10.5 + 33 = 43.5.
            var transform = round ? (Func<double, double>)delegate(double a) { return Math.Round(a); } : delegate(double a) { return a; };
            var negativeWidth = this.NegativeWidth;
            var decades = this.Decades;
            var length = this.Length;
            // The axis origin is folded into the offset once, outside the per-coordinate delegate.
            offset += this.Origin;
            // Mode selects the logicle maximum. The six-argument overload also receives WorldMin
            // and WorldMax, and its result is scaled by length. A Mode outside these cases returns
            // an empty list.
            switch (Mode) {
                case ScaleModeType.Legacy:
                    result.AddRange(coordinates.Select(delegate(double coordinate) { return offset + transform(length * KaluzaMath.Logicle(coordinate, Constants.MaximumLogicalValue, negativeWidth, decades, this.WorldMin, this.WorldMax)); }));
                    break;
                case ScaleModeType.FullRange:
                    result.AddRange(coordinates.Select(delegate(double coordinate) { return offset + transform(length * KaluzaMath.Logicle(coordinate, this.Range, negativeWidth, decades, this.WorldMin, this.WorldMax)); }));
                    break;
                case ScaleModeType.Astrios:
                    result.AddRange(coordinates.Select(delegate(double coordinate) { return offset + transform(length * KaluzaMath.Logicle(coordinate, Constants.MaximumAstriosValue, negativeWidth, decades, this.WorldMin, this.WorldMax)); }));
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the coordinates converted from display to device coordinates.
        /// </summary>
        /// <param name="coordinates">Coordinates to convert.</param>
        /// /// <param name="offset">Offset for the coordinates.</param>
        /// <returns>
        /// The coordinates converted from device to display coordinates.
        /// </returns>
        public override IList<double> DisplayToWorld(IList<double> coordinates, double offset) {
            if (coordinates == null) {
                throw new ArgumentNullException("coordinates");
            }

            var result = new List<double>(coordinates.Count);
            var length = this.Length;
            // A zero-length axis maps every coordinate to WorldMin, which also avoids dividing by
            // zero when computing scale.
            if (DoubleUtilities.IsZero(length)) {
                result.AddRange(coordinates.Select(coordinate => this.WorldMin));
                return result;
            }
            var negativeWidth = this.NegativeWidth;
            var decades = this.Decades;
            var scale = 1 / length;
            offset += this.Origin;
            // Subtracting the offset and multiplying by 1/length turns a display coordinate into a
            // fraction of the axis. Example: origin plus offset 0, length 200, coordinate 50 gives
            // 0.25, and that fraction is passed to InverseLogicle.
            result.AddRange(coordinates.Select(delegate(double coordinate) { return KaluzaMath.InverseLogicle((coordinate - offset) * scale, (this.WorldMax), negativeWidth, decades); }));
            return result;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout
        /// system. The rendering instructions for this element are not used directly when this method is invoked, and
        /// are instead preserved for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to
        /// the layout system.</param>
        protected override void Draw(DrawingContext drawingContext) {
            // The base line and ticks are drawn first so the thumb is painted on top of them.
            base.Draw(drawingContext);

            this.DrawLogicleThumb(drawingContext);
        }

        /// <summary>
        /// Draws the specified tick label.
        /// </summary>
        /// <param name="drawingContext">The drawing context to use.</param>
        /// <param name="position">The logical position of the tick.</param>
        /// <param name="point">The point representing where the tick label is to be drawn.</param>
        protected override void DrawTickLabel(DrawingContext drawingContext, double position, Point point) {
            // Ticks inside (OriginWorldMin, |OriginWorldMin|] use linear label formatting only
            // when NegativeWidth is positive. With zero negative width every label uses log
            // formatting.
            if (position > OriginWorldMin && position <= Math.Abs(OriginWorldMin) && _NegativeWidth > 0) {
                DrawLinearTickLabel(drawingContext, position, point);
            } else {
                DrawLogTickLabel(drawingContext, position, point);
            }
        }

        /// <summary>
        /// Invoked when the MeasureOverride method needs to return a result.
        /// </summary>
        /// <param name="availableSize">The size available.</param>
        /// <returns>
        /// The desired size of this axis line in layout.
        /// </returns>
        internal override Size MeasureOverrideInternal(Size availableSize) {
            // Starts from the base size and only enlarges it, capped by the available size, to fit
            // the thumb plus stroke.
            var result = base.MeasureOverrideInternal (availableSize);

            if (this.ShowTicks) {
                // The geometry is rebuilt during measure so hit testing uses the current thumb
                // position even while the thumb is not drawn.
                this.ThumbGeometry = this.GetLogicleThumbGeometry();          
                if (this.ThumbGeometry != null) {

                    var bounds = this.ThumbGeometry.Bounds;
                    switch (this.Orientation) {
                        case AxisOrientation.Top:
                        case AxisOrientation.Bottom:
                            result.Height = Math.Max(result.Height, Math.Min(bounds.Height + this.StrokeThickness, availableSize.Height));        
                            break;
                        case AxisOrientation.Left:                        
                            // For Left the thumb extends leftward from the line. When extra width
                            // is taken, X1 and X2 move to width minus half the stroke, clamped to
                            // [0, width], so the line sits at the right edge. Example: width 20
                            // and stroke 2 give X=19.
                            var width = Math.Min(bounds.Width + this.StrokeThickness, availableSize.Width);
                            if (width > result.Width) {
                                result.Width = width;
                                // Offset the x1 and x2 positions of rendering to compensate for added width.
                                this.X2 = Math.Min(Math.Max(width - 0.5 * this.StrokeThickness, 0.0), width);
                                this.X1 = this.X2;
                            }
                            break;
                        case AxisOrientation.Right:
                            // Right and the horizontal orientations only grow the size, because
                            // the thumb extends away from the line's own edge.
                            result.Width = Math.Max(result.Width, Math.Min(bounds.Width + this.StrokeThickness, availableSize.Width));
                            break;
                    }
                }
            }

            return result;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Calculates the size of a tick label so that the associated calculation to compare two tick labels'
        /// size can be reused, in case the same tick labels' sizes are required more than once.
        /// </summary>
        /// <param name="position">The tick label to calculate.</param>
        /// <returns>The size of the tick label to compare.</returns>
        protected override Size CalculateTickLabelSize(double position) {
            Size transformUnitValue;
            transformUnitValue = new Size();
            // Picks the label size routine by the band (-|OriginWorldMin|, |OriginWorldMin|]. The
            // size must match the formatting chosen for drawing so that collision checks measure
            // the same text.
            if (position <= Math.Abs(OriginWorldMin) && position > -Math.Abs(OriginWorldMin)) {
                transformUnitValue = this.CalculateLinearTickLabelSize(position);
            } else {
                transformUnitValue = this.CalculateLogTickLabelSize(position);
            }

            return transformUnitValue;
        }

        /// <summary>
        /// Responds to the condition where the WorldMin value has changed.
        /// </summary>
        protected override void OnWorldMinChanged() {
            base.OnWorldMinChanged();
        }

        /// <summary>
        /// Responds to the condition where the WorldMax value has changed.
        /// </summary>
        protected override void OnWorldMaxChanged() {
            base.OnWorldMaxChanged();
        }

        /// <summary>
        /// Provides the core HitTest facility for the element.
        /// </summary>
        /// <param name="hitTestParameters">Parameter list for the hit test.</param>
        /// <returns>
        /// If not null, the callback that takes the result of the hit test.
        /// </returns>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters) {
            var point = hitTestParameters.HitPoint;

            // Thumb hits take precedence and report this element directly. Every other point falls
            // back to the base line hit test.
            if (!this.IsPointInThumb(point)) {
                return base.HitTestCore(hitTestParameters);
            }

            return new PointHitTestResult(this, point);
        }

        /// <summary>
        /// Updates the world limits of the axis using transform coefficients.
        /// </summary>
        public void UpdateWorldLimitsFromTransformCoefficients() {
            // Any failure in the transform calls is rethrown as KaluzaException with the same
            // message.
            try {
                // NaN limits leave the previously cached values untouched.
                if (Double.IsNaN(WorldMax) || Double.IsNaN(WorldMin)) {
                    return;
                }
                switch (Mode) {
                    case ScaleModeType.Legacy:
                        // _expectMin and _expectMax are the transformed limits, and OriginWorldMin
                        // is the world value whose transform is 0. They use the same maximum that
                        // WorldToDisplay uses for the mode.
                        _expectMin = KaluzaMath.Logicle(WorldMin, Constants.MaximumLogicalValue, NegativeWidth, Decades);
                        _expectMax = KaluzaMath.Logicle(WorldMax, Constants.MaximumLogicalValue, NegativeWidth, Decades);
                        OriginWorldMin = KaluzaMath.InverseLogicle(0, Constants.MaximumLogicalValue, NegativeWidth, Decades);
                        break;
                    case ScaleModeType.FullRange:
                        // FullRange depends on Range, so a NaN Range also leaves the cached values
                        // unchanged.
                        if (Double.IsNaN(Range)) {
                            return;
                        }
                        _expectMin = KaluzaMath.Logicle(WorldMin, Range, NegativeWidth, Decades);
                        _expectMax = KaluzaMath.Logicle(WorldMax, Range, NegativeWidth, Decades);
                        OriginWorldMin = KaluzaMath.InverseLogicle(0, Range, NegativeWidth, Decades);
                        break;
                    case ScaleModeType.Astrios:
                        _expectMin = KaluzaMath.Logicle(WorldMin, Constants.MaximumAstriosValue, NegativeWidth, Decades);
                        _expectMax = KaluzaMath.Logicle(WorldMax, Constants.MaximumAstriosValue, NegativeWidth, Decades);
                        OriginWorldMin = KaluzaMath.InverseLogicle(0, Constants.MaximumAstriosValue, NegativeWidth, Decades);
                        break;
                }
            } catch (Exception ex) {
                throw new KaluzaException(ex.Message);
            }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Renders the logicle thumb for this logicle axis line.
        /// </summary>
        /// <param name="drawingContext">Context to use to render the logicle thumb.</param>
        private void DrawLogicleThumb(DrawingContext drawingContext) {
            if (ShowTicks) {
                // The thumb is painted only while the axis is highlighted or under rollover. Its
                // geometry is rebuilt so the drawing reflects the current NegativeWidth.
                if (this.Highlight || this.Rollover) {
                    this.ThumbGeometry = this.GetLogicleThumbGeometry();
                    if (this.ThumbGeometry != null) {
                        var pen = new Pen(this.Stroke, PlotConstants.DefaultStrokeThickness);
                        if (pen.CanFreeze) {
                            pen.Freeze();
                        }
                        drawingContext.DrawGeometry(this.Fill, pen, this.ThumbGeometry);
                    }
                }

            }
        }

        /// <summary>
        /// Returns the thumb for this logicle axis line geometry appropriate for the current orientation.
        /// </summary>
        /// <returns>Thumb for this logicle axis line geometry appropriate for the current orientation.</returns>
        private Geometry GetLogicleThumbGeometry() {
            // Horizontal axes slide the thumb along X at Y1, and vertical axes slide it along Y at
            // X1. Other orientations give null, so there is no thumb and no thumb hit.
            switch (this.Orientation) {
                case AxisOrientation.Top:
                case AxisOrientation.Bottom:
                    return this.GetLogicleThumbGeometry(new Point(this.GetThumbPosition(true), this.Y1));
                case AxisOrientation.Left:
                case AxisOrientation.Right:
                    return this.GetLogicleThumbGeometry(new Point(this.X1, this.GetThumbPosition(false)));
                default:
                    return null;
            }
        }

        private double GetThumbPosition(bool bXAxis) {
            var position = 0.0;
            if (bXAxis) {
                // Places the thumb at transformed value 2*NegativeWidth as a fraction of the span
                // times Length from X1, clamped to [X1, X1+Length]. Example: NegativeWidth=0.1,
                // _expectMin=-0.05, _expectMax=0.95, Length=100, X1=5 gives (0.2+0.05)/1*100+5 =
                // 30.
                position = Math.Min((2 * NegativeWidth - _expectMin) / (_expectMax - _expectMin) * Length, Length) + X1;
                if (position < X1) {
                    position = X1;
                }
            } else {
                // The vertical result is capped so it never exceeds Y1.
                position = Math.Max((2 * NegativeWidth - _expectMin) / (_expectMax - _expectMin) * Length, Length) + Y1;
                if (position > Y1) {
                    position = Y1;
                } 
            }
            return position;
        }

        private Geometry GetLogicleThumbGeometry(Point position) {
            // x is the scaled large-tick size and sets the marker's width (x) and height (2.5x).
            // Example: LargeTickSize 4 and Scale 1 give a marker 4 wide and 10 tall.
            var x = this.LargeTickSize * this.Scale;

            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open()) {
                // The figure is filled and closed, so after the last LineTo it joins back to the
                // apex, giving a five-sided pointer whose tip sits on the axis point.
                context.BeginFigure(position, true, true);
                var p2 = new Point(position.X - 0.5 * x, position.Y + x);
                context.LineTo(p2, true, true);                         // left
                p2.Y += x * 1.5;
                context.LineTo(p2, true, true);                                // bottom
                p2.X = position.X + 0.5 * x;
                context.LineTo(p2, true, true);                                // right
                p2.Y -= x * 1.5;
                context.LineTo(p2, true, true);
            }

            // The shape points down (Bottom) by default. Rotations about the apex point it up for
            // Top, left for Left and right for Right. It is then frozen because it is stored and
            // reused for hit testing.
            switch (this.Orientation) {
                case AxisOrientation.Top:
                    geometry.Transform = new RotateTransform(180, position.X, position.Y);
                    break;
                case AxisOrientation.Left:
                    geometry.Transform = new RotateTransform(90, position.X, position.Y);
                    break;
                case AxisOrientation.Right:
                    geometry.Transform = new RotateTransform(-90, position.X, position.Y);
                    break;
            }
            if (geometry.CanFreeze) {
                geometry.Freeze();
            }

            return geometry;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Walks outward from a pivot, the zero tick if present or else the first tick, and demotes
        /// each colliding neighbour to a small tick until the first non-colliding one. Every
        /// candidate is compared with the pivot, not with its nearest kept neighbour.
        /// </summary>
        private void RemoveLinearTickLabelCollisions(IList<double> largeTickPositions, IList<double> smallTickPositions, double margin) {
            if (largeTickPositions == null) {
                return;
            }

            var tickIndex = 0;
            var tickCount = largeTickPositions.Count;
            for (; tickIndex < tickCount; tickIndex++) {
                if (DoubleUtilities.IsZero(largeTickPositions[tickIndex])) {
                    break;
                }
            }
            // When no tick is zero the loop ends with tickIndex equal to tickCount, so it falls
            // back to the first tick.
            tickIndex = (tickIndex == tickCount) ? 0 : tickIndex;
            var displayPositions = this.WorldToDisplay(largeTickPositions);
            var pivotPosition = largeTickPositions[tickIndex];
            var pivotDisplayPosition = displayPositions[tickIndex];
            var pivotSize = this.CalculateLinearTickLabelSize(pivotPosition);

            var index = tickIndex + 1;

            while (index < largeTickPositions.Count) {
                var position = largeTickPositions[index];
                var displayPosition = displayPositions[index];
                var currentSize = this.CalculateLinearTickLabelSize(position);

                var collisionDetected = false;
                switch (this.Orientation) {
                    case AxisOrientation.Top:
                    case AxisOrientation.Bottom:
                        // Horizontal overlap test: the pivot's right edge plus margin reaches the
                        // candidate's left edge. Example: pivot at 100, width 20, margin 8 gives
                        // 118. A candidate at 125, width 10 (left edge 120) is kept and stops the
                        // walk, while one at 122 (left edge 117) is demoted.
                        if (pivotDisplayPosition + 0.5 * pivotSize.Width + margin >= displayPosition - 0.5 * currentSize.Width) {
                            collisionDetected = true;
                        }
                        break;
                    case AxisOrientation.Left:
                    case AxisOrientation.Right:
                        // For vertical axes the test is mirrored: the pivot's smaller-coordinate
                        // edge minus margin against the candidate's larger-coordinate edge.
                        if (pivotDisplayPosition - 0.5 * pivotSize.Height - margin <= displayPosition + 0.5 * currentSize.Height) {
                            collisionDetected = true;
                        }
                        break;
                }

                if (!collisionDetected) {
                    break;
                }

                if (smallTickPositions != null) {
                    smallTickPositions.Add(position);
                }

                // Removing at index shifts the next tick into the same slot, so index is not
                // advanced. displayPositions is trimmed in step to stay aligned.
                largeTickPositions.RemoveAt(index);
                displayPositions.RemoveAt(index);
            }

            index = tickIndex;

            // The downward walk needs no trimming of displayPositions, because RemoveAt only
            // shifts entries above index, which this walk no longer reads.
            while (index-- > 0) {
                var position = largeTickPositions[index];
                var displayPosition = displayPositions[index];
                var currentSize = this.CalculateLinearTickLabelSize(position);

                bool collisionDetected = false;
                switch (this.Orientation) {
                    case AxisOrientation.Top:
                    case AxisOrientation.Bottom:
                        if (pivotDisplayPosition - 0.5 * pivotSize.Width - margin <= displayPosition + 0.5 * currentSize.Width) {
                            collisionDetected = true;
                        }
                        break;
                    case AxisOrientation.Left:
                    case AxisOrientation.Right:
                        if (pivotDisplayPosition + 0.5 * pivotSize.Height + margin >= displayPosition - 0.5 * currentSize.Height) {
                            collisionDetected = true;
                        }
                        break;
                }

                if (!collisionDetected) {
                    break;
                }

                if (smallTickPositions != null) {
                    smallTickPositions.Add(position);
                }

                largeTickPositions.RemoveAt(index);
            }
        }

        /// <summary>
        /// Checks only the boundary pair: the last tick already in largeTickPositions, sized as a
        /// linear label, against the first tick of the log segment, sized as a log label.
        /// logLargeTickPositions must be non-null whenever largeTickPositions is non-empty, which
        /// holds for every call in GetTickPositions.
        /// </summary>
        private void RemoveLogLinearTickLabelCollision(IList<double> largeTickPositions, IList<double> logLargeTickPositions, IList<double> smallTickPositions, double margin) {
            if (largeTickPositions == null || largeTickPositions.Count == 0 || logLargeTickPositions.Count == 0) {
                return;
            }
            var linearPos = largeTickPositions[largeTickPositions.Count - 1];
            var linearPosition = this.WorldToDisplay(new double[] { linearPos })[0];
            var pivotSize = this.CalculateLinearTickLabelSize(linearPos);

            var logPos = logLargeTickPositions[0];
            var logPosition = this.WorldToDisplay(new double[] { logPos })[0];
            var currentSize = this.CalculateLogTickLabelSize(logPos);

            var collisionDetected = false;

            switch (this.Orientation) {
                case AxisOrientation.Top:
                case AxisOrientation.Bottom:
                    // Overlap when the log label's left edge minus margin reaches the linear
                    // label's right edge. The vertical case mirrors the comparison.
                    if (logPosition - 0.5 * currentSize.Width - margin <= linearPosition + 0.5 * pivotSize.Width) {
                        collisionDetected = true;
                    }
                    break;
                case AxisOrientation.Left:
                case AxisOrientation.Right:
                    if (logPosition + 0.5 * currentSize.Height + margin >= linearPosition - 0.5 * pivotSize.Height) {
                        collisionDetected = true;
                    }
                    break;
            }

            if (collisionDetected) {

                // A zero linear tick is kept and the log tick is demoted instead. Any other
                // colliding linear tick is demoted so the log segment keeps its first label.
                if (DoubleUtilities.IsZero(linearPos)) {
                    if (smallTickPositions != null) {
                        smallTickPositions.Add(logPos);
                    }
                    logLargeTickPositions.RemoveAt(0);
                } else {
                    if (smallTickPositions != null) {
                        smallTickPositions.Add(linearPos);
                    }
                    largeTickPositions.RemoveAt(largeTickPositions.Count - 1);
                }        
            }
        }
        #endregion

        #region Update UI Methods
        /// <summary>
        /// Updates the content and position of the tool tip.
        /// </summary>
        internal void UpdateToolTipContentAndPosition() {
            // Shows NegativeWidth as a percentage with one decimal in the current culture, e.g.
            // 0.125 becomes 12.5.
            this.ToolTip.Content = string.Format(CultureInfo.CurrentCulture, "{0:F1}", (this.NegativeWidth * 100));
            // Measured with unbounded size first so DesiredSize is valid for the centring offsets
            // below.
            this.ToolTip.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            switch (this.Orientation) {
                case AxisOrientation.Left:
                    // For Left the tip sits left of the line by four scaled large ticks plus its
                    // own width and is centred vertically on the thumb.
                    this.ToolTip.HorizontalOffset = this.X1 - 4 * this.LargeTickSize * this.Scale - this.ToolTip.DesiredSize.Width;
                    this.ToolTip.VerticalOffset = this.GetThumbPosition(false) - 0.5 * this.ToolTip.DesiredSize.Height;
                    break;
                case AxisOrientation.Bottom:
                    // For Bottom the tip is centred horizontally on the thumb and placed four
                    // scaled large ticks below the line.
                    this.ToolTip.HorizontalOffset = this.GetThumbPosition(true) - 0.5 * this.ToolTip.DesiredSize.Width;
                    this.ToolTip.VerticalOffset = this.Y1 + 4 * this.LargeTickSize * this.Scale;
                    break;
                default:
                    // Top and Right orientations have no tool tip placement and throw, which also
                    // makes NegativeWidth changes throw on those axes.
                    throw new NotSupportedException();
            }
            this.ToolTip.InvalidateMeasure();
        }
        #endregion
    }
}
