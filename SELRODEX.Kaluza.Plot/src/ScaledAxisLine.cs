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
    /// Represents an axis with tick marks and tick labels.
    /// </summary>
    public class ScaledAxisLine : AxisLine
    {
        #region Ctor

        #region Public Members

        /// <summary>
        /// Initializes an instance of the <see cref="ScaledAxisLine"/> class.
        /// </summary>
        public ScaledAxisLine()
        {
            // Field caches mirror every dependency property from construction onward, because the
            // getters read the fields, not GetValue.
            _WorldMin = (double)GetValue(WorldMinProperty);
            _WorldMax = (double)GetValue(WorldMaxProperty);
            _LargeTickSize = (double)GetValue(LargeTickSizeProperty);
            _LargeTickValue = (double)GetValue(LargeTickValueProperty);
            _LargeTickStep = (double)GetValue(LargeTickStepProperty);
            _SmallTickSize = (double)GetValue(SmallTickSizeProperty);
            _ShowTicks = (bool)GetValue(ShowTicksProperty);
            _TickLabelMargin = (double)GetValue(TickLabelMarginProperty);
            _TickLabelFormat = (string)GetValue(TickLabelFormatProperty);
            _Foreground = (Brush)GetValue(ForegroundProperty);
            _FontSize = (double)GetValue(FontSizeProperty);
            _ErrorHighlight = (Brush)GetValue(ErrorHighlightProperty);
            _Mode = (ScaleModeType)GetValue(ModeProperty);
            _Range = (double)GetValue(RangeProperty);
            _AxisTicksInOffsetView = false;
        }
        #endregion Public Members

        #endregion Ctor

        #region Public API

        #region Public Properties

        /// <summary>
        /// Gets the parent axis.
        /// </summary>
        /// <value>The parent axis.</value>
        public ScaledAxis Parent
        {
            get
            {
                return base.Parent as ScaledAxis;
            }
        }

        /// <summary>
        /// When true, linear labels append UnitText after the value.
        /// </summary>
        private bool _isAstriosData = false;
        /// <summary>
        /// Flag to determine whether the UnitText property will be set. 
        /// Used for Astrios data
        /// </summary>
        public bool IsAstriosData
        {
            get { return _isAstriosData; }
            set { _isAstriosData = value; }
        }

        private string _unitText;
        /// <summary>
        /// The string _unitText is formatted into the label. (Astrios data specific)
        /// </summary>
        public string UnitText
        {
            get { return _unitText; }
            set { _unitText = value; }
        }



        /// <summary>
        /// The <see cref="Typeface"/> used in tick labels.
        /// </summary>
        internal Typeface Typeface
        {
            get
            {
                // The typeface is built lazily and reset to null by the typeface callback when any
                // font property changes.
                return _Typeface ?? (_Typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch));
            }
        }

        /// <summary>
        /// Gets the font size for tick labels.
        /// </summary>
        internal double TickFontSize
        {
            get
            {
                return FontSize * PlotConstants.DefaultTickLabelScale * Scale;
            }
        }

        /// <summary>
        /// Gets the font size for tick labels' exponents.
        /// </summary>
        internal double ExponentFontSize
        {
            get
            {
                return TickFontSize * PlotConstants.DefaultExponentScale;
            }
        }

        /// <summary>
        /// Gets the <see cref="FormattedText"/> for 10 in the tick label.
        /// </summary>
        private FormattedText LogTickLabelBase
        {
            get
            {
                // The cached base text captures the font size, scale and brush. The font size,
                // foreground, typeface and scale handlers clear it.
                return _LogTickLabelBase ?? (_LogTickLabelBase = new FormattedText(
                    PlotConstants.LogTickLabelBase,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    Typeface,
                    TickFontSize,
                    Foreground));
            }
        }

        /// <summary>
        /// Gets the size of a nominal linear tick label.
        /// </summary>
        /// <remarks>This is used to pad tick label heights for more consistent display.</remarks>
        protected FormattedText NominalLinearLabel
        {
            get
            {
                // Every label of four characters or fewer is padded to the size of this nominal
                // label.
                return _NominalLinearLabel ?? (_NominalLinearLabel = GetLinearTickLabel(9999));
            }
        }
        #endregion Public Properties

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="WorldMin">WorldMin</see> dependency property.
        /// </summary>
        /// <value>The identifier for the WorldMin dependency property.</value>
        public static readonly DependencyProperty WorldMinProperty = DependencyProperty.Register(
            "WorldMin",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                WorldMinPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the world minimum; that is, the minimum value
        /// that can be represented by axis' length.
        /// </summary>
        public double WorldMin
        {
            get { return _WorldMin; }
            set { SetValue(WorldMinProperty, value); }
        }

        /// <summary>
        /// Change callback for the <see cref="WorldMin">WorldMin</see> property.
        /// </summary>
        private static void WorldMinPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._WorldMin = (double)eventArgs.NewValue;
            _this.OnWorldMinChanged();
        }

        /// <summary>
        /// Identifies the <see cref="WorldMax">WorldMax</see> dependency property.
        /// </summary>
        /// <value>The identifier for the WorldMax dependency property.</value>
        public static readonly DependencyProperty WorldMaxProperty = DependencyProperty.Register(
            "WorldMax",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                WorldMaxPropertyChangedCallback));

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode",
            typeof(ScaleModeType),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(ScaleModeType.Astrios, FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                ModePropertyChangedCallback));

        private static void RangePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._Range = (double)eventArgs.NewValue;
            _this.OnRangeChanged();
        }
        private static void ModePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._Mode = (ScaleModeType)eventArgs.NewValue;
            _this.OnModeChanged();
        }

        private void OnRangeChanged()
        {
            InvalidateAllMeasures();
        }
        private void OnModeChanged()
        {
            InvalidateAllMeasures();
        }
        public ScaleModeType Mode
        {
            get { return _Mode; }
            set { SetValue(ModeProperty, value); }
        }
        public double Range
        {
            get { return _Range; }
            set { SetValue(RangeProperty, value); }
        }

        /// <summary>
        /// The DependencyProperty for the Range property.
        /// </summary>
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(double), typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(Double.NaN,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    RangePropertyChangedCallback));

        /// <summary>
        /// Change callback for the <see cref="WorldMax">WorldMax</see> property.
        /// </summary>
        private static void WorldMaxPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._WorldMax = (double)eventArgs.NewValue;
            _this.OnWorldMaxChanged();
        }

        /// <summary>
        /// Gets or sets the world maximum; that is, the maximum that can be
        /// represented on the entire extent of the axis' length.
        /// </summary>
        public double WorldMax
        {
            get { return _WorldMax; }
            set { SetValue(WorldMaxProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="LargeTickSize">LargeTickSize</see> dependency property.
        /// </summary>
        /// <value>The identifier for the LargeTickSize dependency property.</value>
        public static readonly DependencyProperty LargeTickSizeProperty = DependencyProperty.Register(
            "LargeTickSize",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(PlotConstants.DefaultLargeTickSize, FrameworkPropertyMetadataOptions.AffectsRender,
                LargeTickSizePropertyChangedCallback),
            PlotUtilities.ValidateZeroOrPositiveValueCallback);

        /// <summary>
        /// Gets or sets the large tick length in view space.
        /// </summary>
        /// <value>The large tick length.</value>
        public double LargeTickSize
        {
            get { return _LargeTickSize; }
            set { SetValue(LargeTickSizeProperty, value); }
        }

        /// <summary>
        /// LargeTickSize change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void LargeTickSizePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._LargeTickSize = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// Identifies the <see cref="LargeTickValue">LargeTickValue</see> dependency property.
        /// </summary>
        /// <value>The identifier for the LargeTickValue dependency property.</value>
        public static readonly DependencyProperty LargeTickValueProperty = DependencyProperty.Register(
            "LargeTickValue",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender,
                LargeTickValuePropertyChangedCallback));

        /// <summary>
        /// Gets or sets the large tick value in world space.
        /// </summary>
        /// <value>The large tick value.</value>
        public double LargeTickValue
        {
            get { return _LargeTickValue; }
            set { SetValue(LargeTickValueProperty, value); }
        }

        /// <summary>
        /// LargeTickValue change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void LargeTickValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._LargeTickValue = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// Identifies the <see cref="LargeTickStep">LargeTickStep</see> dependency property.
        /// </summary>
        /// <value>The identifier for the LargeTickStep dependency property.</value>
        public static readonly DependencyProperty LargeTickStepProperty = DependencyProperty.Register(
            "LargeTickStep",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender,
                LargeTickStepPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the large tick step.
        /// </summary>
        /// <value>The large tick step.</value>
        public double LargeTickStep
        {
            get { return _LargeTickStep; }
            set { SetValue(LargeTickStepProperty, value); }
        }

        /// <summary>
        /// LargeTickStep change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void LargeTickStepPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._LargeTickStep = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// Identifies the <see cref="SmallTickSize">SmallTickSize</see> dependency property.
        /// </summary>
        /// <value>The identifier for the SmallTickSize dependency property.</value>
        public static readonly DependencyProperty SmallTickSizeProperty = DependencyProperty.Register(
            "SmallTickSize",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(PlotConstants.DefaultSmallTickSize, FrameworkPropertyMetadataOptions.AffectsRender,
                SmallTickSizePropertyChangedCallback),
            PlotUtilities.ValidateZeroOrPositiveValueCallback);

        /// <summary>
        /// Gets or sets the small tick size in view space.
        /// </summary>
        /// <value>The size of the small tick.</value>
        public double SmallTickSize
        {
            get { return _SmallTickSize; }
            set { SetValue(SmallTickSizeProperty, value); }
        }

        /// <summary>
        /// SmallTickSize change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void SmallTickSizePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._SmallTickSize = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// An override to surpress tick drawing/
        /// </summary>
        public bool AxisTicksInOffsetView
        {
            get { return _AxisTicksInOffsetView; }
            set { _AxisTicksInOffsetView = value; }
        }

        /// <summary>
        /// Identifies the <see cref="ShowTicks">ShowTicks</see> dependency property.
        /// </summary>
        /// <value>The identifier for the ShowTicks dependency property.</value>
        public static readonly DependencyProperty ShowTicksProperty = DependencyProperty.Register(
            "ShowTicks",
            typeof(bool),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                ShowTicksPropertyChangedCallback));

        /// <summary>
        /// Gets or sets a value indicating whether to show tick marks or not.
        /// </summary>
        public bool ShowTicks
        {
            get { return _ShowTicks; }
            set { SetValue(ShowTicksProperty, value); }
        }

        /// <summary>
        /// ShowTicks change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void ShowTicksPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._ShowTicks = (bool)eventArgs.NewValue;
        }

        /// <summary>
        /// Identifies the <see cref="TickLabelMargin">TickLabelMargin</see> dependency property.
        /// </summary>
        /// <value>The identifier for the TickLabelMargin dependency property.</value>
        public static readonly DependencyProperty TickLabelMarginProperty = DependencyProperty.Register(
            "TickLabelMargin",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(PlotConstants.DefaultLabelMargin,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                TickLabelMarginPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the margin between tick label and tick in view space.
        /// </summary>
        /// <value>The tick label margin.</value>
        public double TickLabelMargin
        {
            get { return _TickLabelMargin; }
            set { SetValue(TickLabelMarginProperty, value); }
        }

        /// <summary>
        /// TickLabelMargin change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void TickLabelMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._TickLabelMargin = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// Identifies the <see cref="TickLabelFormat">TickLabelFormat</see> dependency property.
        /// </summary>
        /// <value>The identifier for the TickLabelFormat dependency property.</value>
        public static readonly DependencyProperty TickLabelFormatProperty = DependencyProperty.Register(
            "TickLabelFormat",
            typeof(string),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(PlotConstants.DefaultTickLabelFormat,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                TickLabelFormatPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the number formatting string used in the tick labels.
        /// </summary>
        public string TickLabelFormat
        {
            get { return _TickLabelFormat; }
            set { SetValue(TickLabelFormatProperty, value); }
        }

        /// <summary>
        /// TickLabelFormat change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void TickLabelFormatPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._TickLabelFormat = (string)eventArgs.NewValue;
            // The nominal label depends on the format, so it is rebuilt on next use.
            _this._NominalLinearLabel = null;
        }

        /// <summary>
        /// <see cref="System.Windows.Controls.Control.FontFamily"/>
        /// Identifies the <see cref="FontFamily"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(ScaledAxisLine), new FrameworkPropertyMetadata(PlotConstants.DefaultFontFamily, TypefacePropertyChangedCallback));
        /// <summary>
        /// Gets or sets the font family used in tick label text.
        /// </summary>
        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// <see cref="System.Windows.Controls.Control.FontStyle"/>
        /// Identifies the <see cref="FontStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(ScaledAxisLine), new FrameworkPropertyMetadata(FontStyles.Normal, TypefacePropertyChangedCallback));
        /// <summary>
        /// Gets or sets the font style used in tick label text.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>
        /// <see cref="System.Windows.Controls.Control.FontWeight"/>
        /// Identifies the <see cref="FontWeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(ScaledAxisLine), new FrameworkPropertyMetadata(FontWeights.Normal, TypefacePropertyChangedCallback));
        /// <summary>
        /// Gets or sets the font weight used in tick label text.
        /// </summary>
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        /// <summary>
        /// <see cref="System.Windows.Controls.Control.FontStretch"/>
        /// Identifies the <see cref="FontStretch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FontStretchProperty =
            DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(ScaledAxisLine), new FrameworkPropertyMetadata(FontStretches.Normal, TypefacePropertyChangedCallback));
        /// <summary>
        /// Gets or sets the font stretch used in tick label text.
        /// </summary>
        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        /// <summary>
        /// Typeface change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void TypefacePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            // All cached text depends on the typeface, so the caches are cleared before
            // remeasuring.
            _this._Typeface = null;
            _this._LogTickLabelBase = null;
            _this._NominalLinearLabel = null;
            _this.InvalidateAllMeasures();
        }

        /// <summary>
        /// Identifies the <see cref="FontSize">FontSize</see> dependency property.
        /// </summary>
        /// <value>The identifier for the FontSize dependency property.</value>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(
            "FontSize",
            typeof(double),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(PlotConstants.DefaultFontSize, FontSizePropertyChangedCallback));

        /// <summary>
        /// Gets or sets the size in view space of all tick label text.
        /// </summary>
        /// <value>The size of the font.</value>
        public double FontSize
        {
            get { return _FontSize; }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// FontSize change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void FontSizePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._FontSize = (double)eventArgs.NewValue;
            // Cached texts hold the old size, so they are dropped before measure runs.
            _this._LogTickLabelBase = null;
            _this._NominalLinearLabel = null;
            _this.InvalidateAllMeasures();
        }

        /// <summary>
        /// Identifies the <see cref="Foreground">Foreground</see> dependency property.
        /// </summary>
        /// <value>The identifier for the Foreground dependency property.</value>
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground",
            typeof(Brush),
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(PlotBrushes.WindowText, ForegroundPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the brush used for rendering text.
        /// </summary>
        public Brush Foreground
        {
            get { return _Foreground; }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// Foreground change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void ForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._Foreground = (Brush)eventArgs.NewValue;
            // Cached texts carry the old brush. Only a redraw is needed, since size is unchanged.
            _this._LogTickLabelBase = null;
            _this._NominalLinearLabel = null;
            _this.InvalidateVisual();
        }

        /// <summary>
        /// Identifies the <see cref="ErrorHighlight">ErrorHighlight</see> dependency property.
        /// </summary>
        /// <value>The identifier for the ErrorHighlight dependency property.</value>
        public static readonly DependencyProperty ErrorHighlightProperty = PlotText.ErrorHighlightProperty.AddOwner(
            typeof(ScaledAxisLine),
            new FrameworkPropertyMetadata(PlotBrushes.DefaultErrorHighlight,
                FrameworkPropertyMetadataOptions.AffectsRender, ErrorHighlightPropertyChangedCallback));

        /// <summary>
        /// A brush value used to highlight text when there is an error in rendering.
        /// </summary>
        public Brush ErrorHighlight
        {
            get { return _ErrorHighlight; }
            set { SetValue(ErrorHighlightProperty, value); }
        }

        /// <summary>
        /// ErrorHighlight change callback.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="eventArgs">The instance containing the event data.</param>
        private static void ErrorHighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            ScaledAxisLine _this = (ScaledAxisLine)d;
            _this._ErrorHighlight = (Brush)eventArgs.NewValue;
        }


        #endregion

        #region TrueColorAxis

        private double _WorldMin;
        private double _WorldMax;
        private double _LargeTickSize;
        private double _LargeTickValue;
        private double _LargeTickStep;
        private double _SmallTickSize;
        private bool _ShowTicks;

        private double _TickLabelMargin;

        private string _TickLabelFormat;
        private Brush _Foreground;
        private Typeface _Typeface;
        private double _FontSize;
        private Brush _ErrorHighlight;

        private FormattedText _LogTickLabelBase;

        private FormattedText _NominalLinearLabel = null;

        private ScaleModeType _Mode;
        private double _Range;
        private bool _AxisTicksInOffsetView;
        #endregion
        #endregion Public APi

        #region Base class overrides

        /// <summary>
        /// Draws the large ticks.
        /// </summary>
        /// <param name="drawingContext">The rendering context.</param>
        /// <param name="pen">The pen used for rendering the axis.</param>
        /// <param name="point1">The start point.</param>
        /// <param name="point2">The end point.</param>
        /// <param name="tickPositions">The tick positions.</param>
        protected virtual void DrawLargeTicks(DrawingContext drawingContext, Pen pen, Point point1, Point point2, IList<double> tickPositions)
        {
            DrawTicks(drawingContext, pen, point1, point2, tickPositions, CalculateLargeTickSize(), true);
        }

        /// <summary>
        /// Draws the small ticks.
        /// </summary>
        /// <param name="drawingContext">The rendering context.</param>
        /// <param name="pen">The pen used for rendering the axis.</param>
        /// <param name="point1">The start point.</param>
        /// <param name="point2">The end point.</param>
        /// <param name="tickPositions">The tick positions.</param>
        protected virtual void DrawSmallTicks(DrawingContext drawingContext, Pen pen, Point point1, Point point2, IList<double> tickPositions)
        {
            DrawTicks(drawingContext, pen, point1, point2, tickPositions, CalculateSmallTickSize(), false);
        }

        /// <summary>
        /// Draws the tick label.
        /// </summary>
        /// <param name="drawingContext">The rendering context.</param>
        /// <param name="position">The position.</param>
        /// <param name="point">The start point.</param>
        protected virtual void DrawTickLabel(DrawingContext drawingContext, double position, Point point)
        {
            DrawLinearTickLabel(drawingContext, position, point);
        }

        /// <summary>
        /// Calculates the size of the tick label.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The tick label size.</returns>
        protected virtual Size CalculateTickLabelSize(double position)
        {
            return CalculateLinearTickLabelSize(position);
        }

        /// <summary>
        /// WorldMin change handler.
        /// </summary>
        protected virtual void OnWorldMinChanged()
        {
            InvalidateAllMeasures();
        }

        /// <summary>
        /// WorldMax change handler.
        /// </summary>
        protected virtual void OnWorldMaxChanged()
        {
            InvalidateAllMeasures();
        }
        #endregion Base class overrides

        #region Measure

        /// <summary>
        /// Measures the element.
        /// </summary>
        /// <param name="availableSize">The available size.</param>
        /// <returns>The desired size.</returns>
        internal override Size MeasureOverrideInternal(Size availableSize)
        {
            // The cross-axis thickness is the larger of the stroke and the longest tick, rounded
            // up to whole pixels.
            double tickLength = Math.Max(CalculateLargeTickSize(), CalculateSmallTickSize());
            double tickElementThickness = Math.Max(Math.Ceiling(StrokeThickness), Math.Ceiling(tickLength));
            double axisOffset = 0.5 * StrokeThickness;
            double indent = Math.Ceiling(Indent * Scale);
            Size desiredSize = new Size();
            switch (Orientation)
            {
                case AxisOrientation.Top:
                case AxisOrientation.Bottom:

                    // Axis size
                    desiredSize.Width = double.IsInfinity(availableSize.Width) ?
                        Math.Floor(Parent.AxisLength) : Math.Floor(availableSize.Width);

                    // Fixup Origin and Points
                    if (DoubleUtilities.IsZero(desiredSize.Width))
                    {
                        desiredSize.Height = 0.0;
                        X1 = 0.0;
                        Y1 = 0.0;
                        X2 = 0.0;
                        Y2 = 0.0;
                    }
                    else
                    {
                        Size tickLabelSize = CalculateTickLabelSize(new Size(desiredSize.Width, availableSize.Height));
                        // Half of the widest label is reserved at each end, so labels centred on
                        // the end ticks stay inside the element.
                        double tickLabelLengthPosition = Math.Ceiling(0.5 * tickLabelSize.Width);

                        if (double.IsInfinity(availableSize.Width)) // Auto Length
                        {
                            // With unlimited width, the element grows by the label overhang or
                            // indent at the start and the overhang at the end, keeping the axis
                            // itself at full length.
                            desiredSize.Width += Math.Max(tickLabelLengthPosition, indent) + tickLabelLengthPosition;
                        }

                        desiredSize.Height = tickElementThickness + Math.Ceiling(tickLabelSize.Height) + 2.0;

                        // Set axis points
                        X1 = Math.Min(Math.Max(tickLabelLengthPosition, indent), desiredSize.Width);
                        // On a bottom axis, the line sits half a stroke below the top edge.
                        // Otherwise it sits half a stroke above the bottom edge, clamped at zero.
                        Y1 = Math.Min(Orientation == AxisOrientation.Bottom ? axisOffset : Math.Max(desiredSize.Height - axisOffset, 0.0), desiredSize.Height);
                        // X2 is never left of X1, so a narrow element gives a zero-length axis
                        // instead of a reversed one.
                        X2 = Math.Max(X1, desiredSize.Width - tickLabelLengthPosition - 1.0);  // -1 for Clipping
                        Y2 = Y1;
                    }
                    break;

                case AxisOrientation.Left:
                case AxisOrientation.Right:

                    // Axis size
                    desiredSize.Height = double.IsInfinity(availableSize.Height) ?
                        Math.Floor(Parent.AxisLength) : Math.Floor(availableSize.Height);

                    // Fixup Origin and Points
                    if (DoubleUtilities.IsZero(desiredSize.Height))
                    {
                        desiredSize.Width = 0.0;
                        X1 = 0.0;
                        Y1 = 0.0;
                        X2 = 0.0;
                        Y2 = 0.0;
                    }
                    else
                    {
                        Size tickLabelSize = CalculateTickLabelSize(new Size(availableSize.Width, desiredSize.Height));
                        double tickLabelLengthPosition = Math.Ceiling(0.5 * tickLabelSize.Height);

                        if (double.IsInfinity(availableSize.Height)) // Auto Length
                        {
                            desiredSize.Height += Math.Max(tickLabelLengthPosition, indent) + tickLabelLengthPosition;
                        }

                        desiredSize.Width = tickElementThickness + tickLabelSize.Width + 2.0;

                        // Set axis points
                        X2 = Math.Min(Orientation == AxisOrientation.Right ? axisOffset : Math.Max(desiredSize.Width - axisOffset, 0.0), desiredSize.Width);
                        Y2 = Math.Min(Math.Max(tickLabelLengthPosition, indent), desiredSize.Height);
                        X1 = X2;
                        // The vertical axis runs from bottom (Y1) to top (Y2), so values increase
                        // upward on screen.
                        Y1 = Math.Max(Y2, desiredSize.Height - tickLabelLengthPosition - 1.0);  // -1 for Clipping
                    }
                    break;

                case AxisOrientation.None:
                    X1 = 0.0;
                    Y1 = 0.0;
                    X2 = 0.0;
                    Y2 = 0.0;
                    break;

                default:
                    // Any orientation value other than the five handled ones is rejected.
                    throw new NotSupportedException();
            }
            return desiredSize;
        }
        #endregion Measure

        #region Draw

        /// <summary>
        /// Draws this element using the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The rendering context.</param>
        protected override void Draw(DrawingContext drawingContext)
        {
            this.InternalDraw(drawingContext);
        }

        /// <summary>
        /// Draws the axis line, its ticks and tick labels.
        /// </summary>
        /// <param name="drawingContext">The rendering context.</param>
        protected void InternalDraw(DrawingContext drawingContext)
        {
            DrawAxisLine(drawingContext, Pen);
            if (!ShowTicks)
            {
                return;
            }
            // When AxisTicksInOffsetView is set, only the axis line is drawn and no ticks or
            // labels appear.
            if (AxisTicksInOffsetView)
            {
                return;
            }

            List<double> largeTickPositions = new List<double>();
            List<double> smallTickPositions = new List<double>();
            // Length can be negative for a reversed axis, so the magnitude is used for spacing.
            GetTickPositions(largeTickPositions, smallTickPositions, Math.Abs(Length));

            Point point1 = new Point(X1, Y1);
            Point point2 = new Point(X2, Y2);
            DrawLargeTicks(drawingContext, Pen, point1, point2, largeTickPositions);

            // Without large ticks, label the first small tick
            if (largeTickPositions.Count == 0)
            {
                DrawSmallTicksWithOneLabel(drawingContext, Pen, point1, point2, smallTickPositions, CalculateSmallTickSize(), true);
                return;
            }
            DrawSmallTicks(drawingContext, Pen, point1, point2, smallTickPositions);
        }

        /// <summary>
        /// OnScaleChanged handler.
        /// </summary>
        internal override void OnScaleChanged()
        {
            base.OnScaleChanged();
            // Cached texts are sized by Scale, so they are dropped when it changes.
            _LogTickLabelBase = null;
            _NominalLinearLabel = null;
        }

        /// <summary>
        /// Draws the ticks.
        /// </summary>
        /// <param name="drawingContext">The rendering context.</param>
        /// <param name="pen">The pen used to draw the ticks.</param>
        /// <param name="point1">The start point.</param>
        /// <param name="point2">The end point.</param>
        /// <param name="tickPositions">The tick positions.</param>
        /// <param name="tickSize">The tick size.</param>
        /// <param name="labels">if set to <c>true</c> draw the tick labels.</param>
        protected void DrawTicks(DrawingContext drawingContext, Pen pen, Point point1, Point point2, IList<double> tickPositions, double tickSize, bool labels)
        {
            int tickCount = tickPositions.Count;
            if (tickCount == 0)
            {
                return;
            }
            bool horizontal = true;
            double halfPen = 0.5 * pen.Thickness;

            // Fix up tick points
            switch (Orientation)
            {
                case AxisOrientation.Bottom:
                    // Ticks start half a pen width inside the axis line, so the tick and the axis
                    // stroke join without a gap.
                    point1.Y -= halfPen;
                    point2.Y = point1.Y + tickSize;
                    break;

                case AxisOrientation.Top:
                    point1.Y += halfPen;
                    point2.Y = point1.Y - tickSize;
                    break;

                case AxisOrientation.Left:
                    point1.X += halfPen;
                    point2.X = point1.X - tickSize;
                    horizontal = false;
                    break;

                case AxisOrientation.Right:
                    point1.X -= halfPen;
                    point2.X = point1.X + tickSize;
                    horizontal = false;
                    break;
            }

            // world to screen conversation
            IList<double> displayPositions = WorldToDisplay(tickPositions);

            // Draw ticks
            // Create all Geometry
            StreamGeometry tickGeometry = new StreamGeometry();
            using (StreamGeometryContext context = tickGeometry.Open())
            {
                for (int index = 0; index < tickCount; index++)
                {
                    double tickPosition = tickPositions[index];
                    double displayPosition = displayPositions[index];

                    if (horizontal)
                    {
                        // The half-pen shift aligns tick centres with the pen's stroke.
                        point1.X = point2.X = displayPosition + halfPen;
                    }
                    else
                    {
                        point1.Y = point2.Y = displayPosition + halfPen;
                    }

                    context.BeginFigure(point1, false, false);
                    context.LineTo(point2, true, true);

                    if (labels)
                    {
                        DrawTickLabel(drawingContext, tickPosition, point2);
                    }
                }
            }
            // Freezing the geometry lets WPF render it without tracking changes. CanFreeze is
            // checked first so that an unfreezable geometry does not throw.
            if (tickGeometry.CanFreeze)
            {
                tickGeometry.Freeze();
            }

            // Render ticks at one time
            drawingContext.DrawGeometry(null, pen, tickGeometry);
        }

        /// <summary>
        /// Draws the ticks.
        /// One block of ticks has only one Tick and one label.
        /// The whole point is these small ticks means the same value, so do NOT show any label.
        /// </summary>
        /// <param name="drawingContext">The rendering context.</param>
        /// <param name="pen">The pen used to draw the ticks.</param>
        /// <param name="point1">The start point.</param>
        /// <param name="point2">The end point.</param>
        /// <param name="tickPositions">The tick positions.</param>
        /// <param name="tickSize">The tick size.</param>
        /// <param name="bShowFirstTick">Indicate whether to show the first small ticks.</param>
        /// This function is based on function :DrawTicks
        /// ONLY for Astrios axes display
        protected void DrawSmallTicksWithOneLabel(DrawingContext drawingContext, Pen pen, Point point1, Point point2, IList<double> tickPositions, double tickSize, bool bShowFirstTick)
        {
            int tickCount = tickPositions.Count;
            if (tickCount == 0)
            {
                return;
            }
            bool horizontal = true;
            double halfPen = 0.5 * pen.Thickness;

            // Fix up tick points
            switch (Orientation)
            {
                case AxisOrientation.Bottom:
                    point1.Y -= halfPen;
                    point2.Y = point1.Y + tickSize;
                    break;

                case AxisOrientation.Top:
                    point1.Y += halfPen;
                    point2.Y = point1.Y - tickSize;
                    break;

                case AxisOrientation.Left:
                    point1.X += halfPen;
                    point2.X = point1.X - tickSize;
                    horizontal = false;
                    break;

                case AxisOrientation.Right:
                    point1.X -= halfPen;
                    point2.X = point1.X + tickSize;
                    horizontal = false;
                    break;
            }

            // world to screen conversation
            IList<double> displayPositions = WorldToDisplay(tickPositions);

            // Draw ticks
            // Create all Geometry
            StreamGeometry tickGeometry = new StreamGeometry();
            using (StreamGeometryContext context = tickGeometry.Open())
            {
                for (int index = 0; index < tickCount; index++)
                {
                    double tickPosition = tickPositions[index];
                    double displayPosition = displayPositions[index];

                    if (horizontal)
                    {
                        point1.X = point2.X = displayPosition + halfPen;
                    }
                    else
                    {
                        point1.Y = point2.Y = displayPosition + halfPen;
                    }

                    context.BeginFigure(point1, false, false);
                    context.LineTo(point2, true, true);

                    // Only the first tick may carry a label, and only when bShowFirstTick is set.
                    if (index == 0) // Show label ONLY on first tick
                    {
                        if (bShowFirstTick)
                        {
                            DrawTickLabel(drawingContext, tickPosition, point2);
                        }
                    }
                }
            }
            if (tickGeometry.CanFreeze)
            {
                tickGeometry.Freeze();
            }

            // Render ticks at one time
            drawingContext.DrawGeometry(null, pen, tickGeometry);
        }

        #region Tick Calculations

        /// <summary>
        /// Calculates the large tick size.
        /// </summary>
        /// <returns>The adjusted tick size.</returns>
        protected double CalculateLargeTickSize()
        {
            // Hidden ticks take no space, so measure shrinks the axis accordingly.
            if (!ShowTicks)
            {
                return 0.0;
            }
            // The size is rounded up so ticks snap to whole device-independent pixels after
            // scaling.
            return Math.Ceiling(LargeTickSize * Scale);
        }

        /// <summary>
        /// Calculates the small tick size.
        /// </summary>
        /// <returns>The adjusted tick size.</returns>
        protected double CalculateSmallTickSize()
        {
            if (!ShowTicks)
            {
                return 0.0;
            }
            return Math.Ceiling(SmallTickSize * Scale);
        }

        /// <summary>
        /// Get tick positions for axis based on linear scale.
        /// </summary>
        /// <param name="largeTickPositions">Where to populate large tick positions.</param>
        /// <param name="smallTickPositions">Where to populate small tick positions.</param>
        /// <param name="length">The axis length.</param>
        /// <param name="worldMin">The world minimum.</param>
        /// <param name="worldMax">The world maximum.</param>
        /// <param name="largeTickStep">The large tick step.</param>
        /// <param name="largeTickValue">The large tick value.</param>
        /// <remarks>Note: The caller should clear the contents of the tick position lists
        /// before calling this method.</remarks>
        protected void GetLinearTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions,
            double length, double worldMin, double worldMax, double largeTickStep, double largeTickValue)
        {
            if (largeTickPositions != null)
            {
                largeTickPositions.Clear();
            }
            if (smallTickPositions != null)
            {
                smallTickPositions.Clear();
            }

            // NaN bounds, the default until the range is set, produce no ticks.
            if (double.IsNaN(worldMin) || double.IsNaN(worldMax))
            {
                return;
            }

            // A zero-length axis has no room for ticks.
            if (DoubleUtilities.LessThanOrClose(length, 0.0))
            {
                return;
            }

            // Swap values if min > max
            if (worldMin > worldMax)
            {
                double temp = worldMin;
                worldMin = worldMax;
                worldMax = temp;
            }

            // Calculate large tick step, and determine if small tick
            // step should be 0.5 of large tick step.
            TickStep tickStep = CalculateLinearLargeTickStep(largeTickStep, length, worldMin, worldMax);
            // A negative step means no usable step exists, so no ticks are produced.
            if (tickStep.Length < 0.0)
            {
                return;
            }

            // Calculate the starting tick position
            double startPosition;
            if (!double.IsNaN(largeTickValue))
            {
                // Align the ticks to the grid anchored at largeTickValue, starting with the first
                // grid value at or above worldMin. Example: value 3, step 5, min 0 gives
                // ceil(-0.6) = 0, so the start is 3.
                startPosition = largeTickValue +
                    Math.Ceiling((worldMin - largeTickValue) / tickStep.Length) * tickStep.Length;
            }
            else if (worldMin % tickStep.Length != 0.0)
            {
                // Without an anchor, start at the first multiple of the step above worldMin.
                // Example: min 7 and step 5 give (1 + 1) * 5 = 10.
                startPosition = (Math.Floor(worldMin / tickStep.Length) + 1.0) * tickStep.Length;
            }
            else
            {
                startPosition = worldMin;
            }

            // Small ticks are derived from large ticks, so the large list is built in scratch
            // storage even when the caller did not ask for it.
            if (largeTickPositions == null && smallTickPositions != null)
            {
                largeTickPositions = new List<double>();
            }
            if (largeTickPositions != null)
            {
                // Calculate all the large tick positions
                double tickPosition = startPosition;
                int iterations = 0;
                // The iteration cap stops runaway loops when the step is tiny compared with the
                // range, or when adding the step no longer changes a large double.
                while (tickPosition <= worldMax && (++iterations) < 5000)
                {
                    largeTickPositions.Add(tickPosition);
                    tickPosition += tickStep.Length;
                }
            }

            // Culling runs even when smallTickPositions is null. It needs the large list, which is
            // non-null here whenever either list was passed.
            if (tickStep.ShouldCullMiddle)
            {
                CullLinearSmallTickPositions(largeTickPositions, smallTickPositions, largeTickValue);
            }
            else if (smallTickPositions != null)
            {
                GetLinearSmallTickPositions(largeTickPositions, smallTickPositions, worldMin, worldMax, tickStep.Length);
            }
        }

        /// <summary>
        /// Get tick positions for axis based on log scale.
        /// </summary>
        /// <param name="largeTickPositions">Where to populate large tick positions.</param>
        /// <param name="smallTickPositions">Where to populate small tick positions.</param>
        /// <param name="length">The axis length.</param>
        /// <param name="worldMin">The world minimum.</param>
        /// <param name="logWorldMin">The world minimum log.</param>
        /// <param name="worldMax">The world maximum.</param>
        /// <param name="logWorldMax">The world maximum log.</param>
        /// <param name="largeTickStep">The large tick step.</param>
        /// <param name="largeTickValue">The large tick value.</param>
        /// <remarks>Note: The caller should clear the contents of the tick position lists
        /// before calling this method.</remarks>
        protected static void GetLogTickPositions(
            IList<double> largeTickPositions, IList<double> smallTickPositions,
            double length, double worldMin, double logWorldMin, double worldMax, double logWorldMax,
            double largeTickStep, double largeTickValue)
        {
            if (largeTickPositions != null)
            {
                largeTickPositions.Clear();
            }
            if (smallTickPositions != null)
            {
                smallTickPositions.Clear();
            }

            // A log scale needs strictly positive bounds. Otherwise no ticks are produced.
            if (double.IsNaN(worldMin) || double.IsNaN(worldMax)
                || DoubleUtilities.LessThanOrClose(worldMin, 0.0)
                || DoubleUtilities.LessThanOrClose(worldMax, 0.0))
            {
                return;
            }

            if (DoubleUtilities.LessThanOrClose(length, 0.0))
            {
                return;
            }

            // Swap values if min > max
            if (worldMin > worldMax)
            {
                double temp = worldMin;
                worldMin = worldMax;
                worldMax = temp;
                temp = logWorldMin;
                logWorldMin = logWorldMax;
                logWorldMax = temp;
            }

            // Calculate large tick step
            double tickStep = CalculateLogLargeTickStep(largeTickStep, logWorldMin, logWorldMax);

            // Calculate the starting tick position
            double startPosition;
            if (double.IsNaN(largeTickValue))
            {
                // Start at the first multiple of the step strictly above logWorldMin. Step back
                // once if the previous multiple still lies inside the range. Example: log min 2
                // and step 1 give 3, then fall back to 2.
                startPosition = (Math.Floor(logWorldMin / tickStep) + 1.0) * tickStep;
                if (startPosition - tickStep >= logWorldMin)
                {
                    startPosition -= tickStep;
                }
            }
            else
            {
                // Shift the anchor by whole steps until it lies within (logWorldMin, logWorldMin +
                // step]. This presumes a positive largeTickValue and a positive step.
                startPosition = Math.Log10(largeTickValue);
                while (startPosition < logWorldMin)
                {
                    startPosition += tickStep;
                }
                // If the step is 0, for example after CalculateLogLargeTickStep returned 0.0, this
                // loop and the one above do not terminate for anchors away from logWorldMin.
                while (startPosition > logWorldMin + tickStep)
                {
                    startPosition -= tickStep;
                }
            }

            if (largeTickPositions == null && smallTickPositions != null)
            {
                largeTickPositions = new List<double>();
            }
            if (largeTickPositions != null)
            {
                // Calculate all the large tick positions
                double tickPosition = startPosition;
                // Positions are stepped in log space and stored as real values. Example: log
                // positions 2, 3 and 4 produce 100, 1000 and 10000.
                while (tickPosition <= logWorldMax)
                {
                    largeTickPositions.Add(Math.Pow(10.0, tickPosition));
                    tickPosition += tickStep;
                }
            }

            if (smallTickPositions != null)
            {
                GetLogSmallTickPositions(largeTickPositions, smallTickPositions, worldMin, logWorldMin, worldMax, tickStep);
            }
        }

        /// <summary>
        /// Calculates the large tick step and determines if should effectively cull.
        /// </summary>
        /// <param name="largeTickStep">The large tick step. Specify double.NaN to provide a default tick step.</param>
        /// <param name="worldMin">The world minimum.</param>
        /// <param name="worldMax">The world maximum.</param>
        /// <param name="length">The axis length.</param>
        /// <returns>The tick step.</returns>
        private TickStep CalculateLinearLargeTickStep(double largeTickStep, double length, double worldMin, double worldMax)
        {
            // A positive user-set step overrides the automatic step and never culls.
            if (!double.IsNaN(largeTickStep) && !DoubleUtilities.LessThanOrClose(largeTickStep, 0.0))
            {
                return new TickStep(largeTickStep, false);
            }
            // Automatically calculate ticks
            double providedWorldLength = worldMax - worldMin;
            if (DoubleUtilities.IsZero(providedWorldLength))
            {
                // With a zero-width world range, no step can be computed from the range, so a unit
                // step is returned.
                return new TickStep(1.0, false);
            }

            // Our target tick step
            double targeTickStep = PlotConstants.MinimumPhysicalLargeTickStep / length * Scale * providedWorldLength;

            // Determine the ordinal
            double log = Math.Log10(targeTickStep);

            // extract characteristic and mantissa
            double characteristic = Math.Floor(log);
            // Split the target step into a power of ten and a mantissa in [1, 10). Example: a
            // target of 37 gives log 1.568, characteristic 1 and mantissa 3.7.
            double mantissa = Math.Pow(10.0, log - characteristic);

            // Find lowest greater-than-or-equal mantissa from array
            int mantissaIndex = Mantissas.Length - 1;
            for (int i = 1; i < Mantissas.Length; i++)
            {
                if (mantissa < Mantissas[i])
                {
                    mantissaIndex = i - 1;
                    break;
                }
            }
            // Move up to the next mantissa in {1, 2, 5}. If that runs past 5, wrap to 1 and raise
            // the power, so a mantissa of 7 becomes a step of 10 at the next decade. Example: 3.7
            // selects 2, which advances to 5, giving a step of 50.
            if (++mantissaIndex == Mantissas.Length)
            {
                mantissaIndex = 0;
                characteristic++;
            }

            // Determine the tick step
            bool next = false;  // Use next largest step between tick marks
            double halfAxisLength = 0.5 * length;
            // Step downward through 5, 2, 1 and then the next lower decade until large ticks sit
            // no more than half the axis length apart. This guarantees at least two ticks can fit.
            while (true)
            {
                // Calculate the tick step
                double tickStep = Math.Pow(10.0, characteristic) * Mantissas[mantissaIndex];

                // Calculate the physical distance between tick marks.
                double physicalDistance = tickStep * length / providedWorldLength;

                // See if tick marks gets to crowded.
                if (physicalDistance <= halfAxisLength)
                {
                    // The second value is true only when the first candidate step was too coarse
                    // and a smaller step had to be chosen. That flag tells the caller to cull the
                    // middle large ticks into small ticks.
                    return new TickStep(tickStep, next);
                }

                // Calculate the next tick step
                next = true;
                if (--mantissaIndex == -1)
                {
                    mantissaIndex = Mantissas.Length - 1;
                    characteristic--;
                }
            }
        }

        /// <summary>
        /// Calculates the large tick step for log axis.
        /// </summary>
        /// <param name="largeTickStep">The large tick step.</param>
        /// <param name="logWorldMin">The world minimum <c>log (base 10)</c>.</param>
        /// <param name="logWorldMax">The world maximum <c>log (base 10)</c>.</param>
        /// <returns>The tick step.</returns>
        private static double CalculateLogLargeTickStep(double largeTickStep, double logWorldMin, double logWorldMax)
        {
            // A positive user-set step overrides automatic selection.
            if (!double.IsNaN(largeTickStep) && !DoubleUtilities.LessThanOrClose(largeTickStep, 0.0))
            {
                return largeTickStep;
            }
            // Automatically calculate ticks
            double providedWorldLength = Math.Floor(logWorldMax) - Math.Floor(logWorldMin) + 1.0;
            // A non-positive decade count yields step 0, which GetLogTickPositions does not guard
            // against.
            if (DoubleUtilities.LessThanOrClose(providedWorldLength, 0.0))
            {
                return 0.0;
            }

            largeTickStep = 1.0;
            // Use the smallest whole number of decades per large tick that leaves at most 10 large
            // ticks. Example: 25 decades give a step of 3.
            while (true)
            {
                int ticks = (int)(providedWorldLength / largeTickStep);
                if (ticks <= 10)
                {
                    return largeTickStep;
                }
                largeTickStep++;
            }
        }

        /// <summary>
        /// Calculates the small tick count.
        /// </summary>
        /// <param name="largeTickStep">
        /// Large tick step in world units.
        /// </param>
        /// <returns>
        /// The small tick count.
        /// </returns>
        private static int CalculateLinearSmallTickCount(double largeTickStep)
        {
            // Non-positive steps fall through and return 0.
            if (!DoubleUtilities.LessThanOrClose(largeTickStep, 0.0))
            {
                double log = Math.Log10(largeTickStep);
                double characteristic = Math.Floor(log);
                double mantissa = Math.Pow(10.0, log - characteristic);
                for (int i = 0; i < Mantissas.Length; i++)
                {
                    // The 0.001 tolerance absorbs the rounding error that Log10 and Pow introduce
                    // when recovering the mantissa of values such as 2 or 5.
                    if (Math.Abs(mantissa - Mantissas[i]) < 0.001)
                    {
                        // The count is the number of intervals, not the number of ticks. Steps of
                        // 1 and 5 are divided into 5 intervals; a step of 2 is divided into 2. Any
                        // other mantissa returns 0, which makes the small step infinite in
                        // GetLinearSmallTickPositions.
                        return SmallTickCounts[i] + 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Culls extra small tick positions.
        /// </summary>
        /// <param name="largeTickPositions">The large tick positions. Will be left with Min and Max values only.</param>
        /// <param name="smallTickPositions">Where to populate small tick positions.</param>
        /// <param name="largeTickValue">The large tick value.</param>
        private static void CullLinearSmallTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double largeTickValue)
        {
            int count = largeTickPositions.Count;
            // With two or fewer large ticks there is nothing between the ends to cull.
            if (count <= 2)
            {
                return;
            }

            // Determine if world original Min or Max tick position equals the circled tick.
            // If it does, then that min or max should be left in the tick list.
            double min = largeTickPositions[0];
            double max = largeTickPositions[count - 1];
            // If the anchor value lies strictly inside the large tick list, every large tick is
            // kept.
            if (!DoubleUtilities.AreClose(largeTickValue, min) && !DoubleUtilities.AreClose(largeTickValue, max)
                && largeTickPositions.Contains(largeTickValue))
            {
                return;
            }

            // Move all the cullable small tick to the small tick list and populate the large ticks with 
            // world original Minimum and Maximum tick.
            if (smallTickPositions != null)
            {
                // The interior large ticks are demoted to small ticks. Only the first and last
                // remain as labelled large ticks.
                for (int i = 1; i < count - 1; i++)
                {
                    smallTickPositions.Add(largeTickPositions[i]);
                }
            }
            largeTickPositions.Clear();
            largeTickPositions.Add(min);
            largeTickPositions.Add(max);
        }

        /// <summary>
        /// Populates the small tick positions on the linear axis.
        /// </summary>
        /// <param name="largeTickPositions">The large tick positions.</param>
        /// <param name="smallTickPositions">The small tick positions.</param>
        /// <param name="worldMin">The world minimum.</param>
        /// <param name="worldMax">The world maximum.</param>
        /// <param name="tickStep">The large tick step.</param>
        private static void GetLinearSmallTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions,
            double worldMin, double worldMax, double tickStep)
        {
            int largeTickPositionCount = largeTickPositions.Count;
            int smallTickCount = CalculateLinearSmallTickCount(tickStep);
            // Example: a step of 10 gives 5 intervals, so small ticks fall every 2 units.
            double smallTickStep = tickStep / smallTickCount;

            if (largeTickPositionCount > 0)
            {
                // Calculate all the small tick positions before the first large tick position
                double tickPosition = largeTickPositions[0] - smallTickStep;
                // Small ticks are added below the first large tick down to worldMin, exclusive,
                // because the first large tick can start above the world minimum.
                while (tickPosition > worldMin)
                {
                    smallTickPositions.Add(tickPosition);
                    tickPosition -= smallTickStep;
                }
            }

            // Calculate all the small tick positions
            for (int i = 0; i < largeTickPositionCount; i++)
            {
                // The index starts at 1 so that no small tick lands on a large tick.
                for (int j = 1; j < smallTickCount; j++)
                {
                    double tickPosition = largeTickPositions[i] + j * smallTickStep;
                    if (tickPosition <= worldMax)
                    {
                        smallTickPositions.Add(tickPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Populates the small tick positions on the log axis.
        /// </summary>
        /// <param name="largeTickPositions">The large tick positions.</param>
        /// <param name="smallTickPositions">The small tick positions.</param>
        /// <param name="worldMin">The world minimum.</param>
        /// <param name="logWorldMin">The world minimum log.</param>
        /// <param name="worldMax">The world maximum.</param>
        /// <param name="largeTickStep">The large tick step.</param>
        private static void GetLogSmallTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions,
            double worldMin, double logWorldMin, double worldMax, double largeTickStep)
        {
            int smallTickCount = CalculateLogSmallTickCount(largeTickStep);
            int largeTickPositionCount = largeTickPositions.Count;
            // When the step is more than one decade, small ticks are placed at each intermediate
            // power of ten instead of at 2 through 9 times.
            if (largeTickStep > 1.0)
            {
                if (largeTickPositionCount > 0)
                {
                    double position = largeTickPositions[0];

                    // Calculate all the small tick positions before the first large tick position
                    while (true)
                    {
                        // Powers of ten below the first large tick are added down to worldMin,
                        // since that tick can start above it.
                        position /= 10.0;
                        if (position < worldMin)
                        {
                            break;
                        }
                        smallTickPositions.Add(position);
                    }
                }

                // Performance note: To be able to complete this system at a
                // reasonable speed, I am taking this shortcut when the large
                // tick step is greater than one.  If we get fractional large
                // tick steps, this will probably break.
                for (int i = 0; i < largeTickPositionCount; i++)
                {
                    double position = largeTickPositions[i];
                    // Example: a step of 3 decades gives 2 small ticks, so 10 yields 100 and 1000
                    // before the next large tick at 10000.
                    for (int j = 1; j <= smallTickCount; j++)
                    {
                        position *= 10.0;
                        if (position > worldMax)
                        {
                            break;
                        }
                        smallTickPositions.Add(position);
                    }
                }
                return;
            }
            if (largeTickPositionCount > 0)
            {
                // The 2 through 9 multiples of the decade just below the first large tick fill the
                // gap above worldMin.
                foreach (double k in SmallTickLocations)
                {
                    double smallTickLocation = k;
                    var largeTickPosition = largeTickPositions[0] / 10.0;

                    var tickPosition = largeTickPosition * smallTickLocation;
                    if (tickPosition >= worldMin)
                    {
                        smallTickPositions.Add(tickPosition);
                    }
                }

                for (int i = 0; i < largeTickPositionCount; i++)
                {
                    double position = largeTickPositions[i];
                    foreach (double k in SmallTickLocations)
                    {
                        double tickLocation = k;
                        var tickPosition = position * tickLocation;

                        if (tickPosition > worldMax)
                        {
                            break;
                        }
                        smallTickPositions.Add(tickPosition);
                    }
                }
                return;
            }
            // No large tick falls in the range, for example from 20 to 80. The multiples of the
            // decade that holds worldMin are used instead, so the axis still shows ticks.
            var log = Math.Floor(logWorldMin);
            var tickDivisor = Math.Pow(10.0, log);

            foreach (double k in SmallTickLocations)
            {
                double tickLocation = k;
                var tickPosition = tickDivisor * tickLocation;
                if (tickPosition > worldMax)
                {
                    break;
                }
                if (tickPosition >= worldMin)
                {
                    smallTickPositions.Add(tickPosition);
                }
            }
        }

        /// <summary>
        /// Calculates the small tick count for log axis.
        /// </summary>
        /// <param name="largeTickStep">The large tick step.</param>
        /// <returns>The small tick count.</returns>
        private static int CalculateLogSmallTickCount(double largeTickStep)
        {
            if (DoubleUtilities.AreClose(largeTickStep, 1.0))
            {
                // At one decade per large tick, each decade gets the 8 multiples 2 through 9.
                return SmallTickLocations.Length;
            }

            if (largeTickStep > 1.0)
            {
                // Example: a step of 4 decades gives 3 intermediate powers of ten.
                return (int)(largeTickStep) - 1;
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Draws the linear tick label at the specified point (as per title).
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="position">The tick label value.</param>
        /// <param name="point">The top left location.</param>
        protected void DrawLinearTickLabel(DrawingContext drawingContext, double position, Point point)
        {
            FormattedText label = GetLinearTickLabel(position);
            Point labelPosition = CalculateTickLabelPosition(point, label.Width, label.Height);

            drawingContext.DrawText(label, labelPosition);
        }

        /// <summary>
        /// Draws the log tick labels. 
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="position">The tick label value.</param>
        /// <param name="point">The top left location.</param>
        protected void DrawLogTickLabel(DrawingContext drawingContext, double position, Point point)
        {
            FormattedText label = LogTickLabelBase;
            bool isNegative = position < 0.0;
            // For negative positions, the sign goes on the base text and the exponent is computed
            // from the absolute value, since Log10 of a negative value is NaN.
            if (isNegative)
            {
                position = Math.Abs(position);
                label = new FormattedText(
                    "-" + PlotConstants.LogTickLabelBase,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    Typeface,
                    TickFontSize,
                    Foreground);
            }

            FormattedText exponent = GetLogTickLabelExponent(position);

            Point labelPosition = CalculateTickLabelPosition(point, label.Width + exponent.Width, label.Height);
            drawingContext.DrawText(label, labelPosition);
            labelPosition.X += label.Width;
            // The exponent is raised by DefaultExponentOffset, scaled, so it sits as a superscript
            // after the base.
            labelPosition.Y -= PlotConstants.DefaultExponentOffset * Scale;
            drawingContext.DrawText(exponent, labelPosition);
        }

        /// <summary>
        /// Draws the linear tick text.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="point">The top left position.</param>
        /// <param name="label">The label.</param>
        /// <param name="exponent">The exponent.</param>
        /// <param name="rightBracket">The right bracket.</param>
        /// <param name="isXAxis">Whether or not this element is on the X axis.</param>
        protected void DrawLinearPowerScaleLabel(DrawingContext drawingContext, Point point, FormattedText label, FormattedText exponent, FormattedText rightBracket, bool isXAxis)
        {
            Point labelPosition = CalculateTickLabelPosition(point, label.Width + exponent.Width, label.Height);

            // For a vertical axis, the text is drawn rotated by -90 degrees. Pop must be paired
            // with this push.
            if (!isXAxis)
            {
                RotateTransform labelTransform = new RotateTransform();
                labelTransform.Angle = -90;

                drawingContext.PushTransform(labelTransform);
            }

            drawingContext.DrawText(label, labelPosition);
            labelPosition.X += label.Width;
            labelPosition.Y -= PlotConstants.DefaultExponentOffset * Scale;
            drawingContext.DrawText(exponent, labelPosition);
            labelPosition.X += exponent.Width;
            // The bracket goes back to the baseline after the raised exponent.
            labelPosition.Y += PlotConstants.DefaultExponentOffset * Scale;
            drawingContext.DrawText(rightBracket, labelPosition);

            if (!isXAxis)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Returns the liner tick label.
        /// </summary>
        /// <param name="position">The tick label value.</param>
        /// <returns>FormattedText</returns>
        private FormattedText GetLinearTickLabel(double position)
        {
            // Values within ZeroThreshold of zero are shown as 0, which avoids labels such as
            // 1E-16 caused by accumulated step error.
            if (Math.Abs(position) <= PlotConstants.ZeroThreshold)
            {
                position = 0.0;
            }

            // The number is first turned into a string with the current culture's default
            // formatting. TickLabelFormat then formats that string, so numeric specifiers in the
            // format have no effect on it.
            string strPos = string.Format("{0}", position);

            if (IsAstriosData == true)
            {
                // In this mode the unit text follows the value, separated by a space.
                strPos = string.Format("{0} {1}", position, this.UnitText);
            }

            return new FormattedText(
                string.Format(CultureInfo.CurrentCulture, TickLabelFormat, strPos),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface,
                TickFontSize,
                Foreground);
        }

        /// <summary>
        /// Returns the log tick label exponent.
        /// </summary>
        /// <param name="position">The tick label value.</param>
        /// <returns>FormattedText</returns>
        private FormattedText GetLogTickLabelExponent(double position)
        {
            return new FormattedText(
                string.Format(CultureInfo.CurrentCulture, TickLabelFormat, Math.Round(Math.Log10(position), 1)),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface,
                ExponentFontSize,
                Foreground);
        }

        /// <summary>
        /// Calculates the tick label position.
        /// </summary>
        /// <param name="tickPosition">The relative tick point to draw the label.</param>
        /// <param name="labelWidth">The label width.</param>
        /// <param name="labelHeight">The label height.</param>
        /// <returns>The tick label position.</returns>
        protected Point CalculateTickLabelPosition(Point tickPosition, double labelWidth, double labelHeight)
        {
            Point point = tickPosition;
            double tickLabelMargin = TickLabelMargin * Scale;
            switch (Orientation)
            {
                case AxisOrientation.Bottom:
                    // Horizontal labels are centred on the tick. A top label is placed above the
                    // tick, including its own height.
                    point.X -= 0.5 * labelWidth;
                    point.Y += tickLabelMargin;
                    break;

                case AxisOrientation.Top:
                    point.X -= 0.5 * labelWidth;
                    point.Y -= labelHeight + tickLabelMargin;
                    break;

                case AxisOrientation.Left:
                    // Vertical labels are centred on the tick. A left label is placed to the left,
                    // including its own width.
                    point.X -= labelWidth + tickLabelMargin;
                    point.Y -= 0.5 * labelHeight;
                    break;

                case AxisOrientation.Right:
                    point.X += tickLabelMargin;
                    point.Y -= 0.5 * labelHeight;
                    break;
            }
            return point;
        }

        /// <summary>
        /// Gets the minimum value for which a tick label should display.
        /// </summary>
        protected virtual double MinimumTickLabelLengthPosition
        {
            get { return PlotConstants.MinimumTickLabelLengthPosition; }
        }

        /// <summary>
        /// Calculates the tick label size.
        /// </summary>
        private Size CalculateTickLabelSize(Size availableSize)
        {
            Size desiredSize = new Size(0.0, 0.0);

            // With ticks hidden, no label space is reserved.
            if (ShowTicks)
            {
                double axisLength = (Orientation == AxisOrientation.Left || Orientation == AxisOrientation.Right) ?
                    availableSize.Height : availableSize.Width;
                List<double> tickPositions = new List<double>();

                // Only large ticks are measured, because only large ticks carry labels in
                // DrawTicks.
                GetTickPositions(tickPositions, null, axisLength);
                // The nominal minimum position is measured as well, so short label sets still
                // reserve a consistent space.
                tickPositions.Add(MinimumTickLabelLengthPosition);
                foreach (double tickPosition in tickPositions)
                {
                    Size labelSize = CalculateTickLabelSize(tickPosition);
                    if (desiredSize.Width < labelSize.Width)
                    {
                        desiredSize.Width = labelSize.Width;
                    }
                    if (desiredSize.Height < labelSize.Height)
                    {
                        desiredSize.Height = labelSize.Height;
                    }
                }
                double tickLabelMargin = TickLabelMargin * Scale;
                // The margin is added once and the result rounded up, so layout uses whole units.
                desiredSize.Width = Math.Ceiling(desiredSize.Width + tickLabelMargin);
                desiredSize.Height = Math.Ceiling(desiredSize.Height + tickLabelMargin);
            }
            return desiredSize;
        }

        /// <summary>
        /// Calculates the linear tick label size.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The tick label size.</returns>
        protected Size CalculateLinearTickLabelSize(double position)
        {
            FormattedText label = GetLinearTickLabel(position);
            Size size = new Size(label.Width, label.Height);
            // Labels of four characters or fewer are padded to the size of the "9999" label. This
            // keeps the axis thickness from jumping as the range changes.
            if (label.Text.Length <= 4)
            {
                size.Width = Math.Max(size.Width, NominalLinearLabel.Width);
                size.Height = Math.Max(size.Height, NominalLinearLabel.Height);
            }
            return size;
        }

        /// <summary>
        /// Calculates the log tick label size.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The tick label size.</returns>
        protected Size CalculateLogTickLabelSize(double position)
        {
            FormattedText label = LogTickLabelBase;
            FormattedText exponent = GetLogTickLabelExponent(position);

            // The height includes the raised exponent's offset, so the superscript is not clipped.
            return new Size(label.Width + exponent.Width, label.Height + PlotConstants.DefaultExponentOffset * Scale);
        }

        /// <summary>
        /// Convert world position(s) to display position(s) for linear scale axes.
        /// </summary>
        /// <param name="coordinates">The world positions to convert.</param>
        /// <param name="offset">Offset in display units</param>
        /// <param name="round">Whether to round to the nearest integer or not.</param>
        /// <returns>The display position(s).</returns>
        protected IList<double> LinearWorldToDisplay(IList<double> coordinates, double offset, bool round)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException("coordinates");
            }

            List<double> newCoordinates = new List<double>(coordinates.Count);
            Func<double, double> transform = round ? new Func<double, double>(Math.Round) : new Func<double, double>(delegate(double a) { return a; });

            double worldMin = WorldMin;
            double worldRange = WorldMax - worldMin;
            // A zero world range maps every value to the origin plus the offset, avoiding a
            // division by zero.
            double scale = DoubleUtilities.IsZero(worldRange) ? 0.0 : Length / worldRange;
            offset += Origin;
            // Example: world 0..100, length 500, origin 10 and offset 0 map a value of 20 to 10 +
            // 100 = 110.
            newCoordinates.AddRange(coordinates.Select(coordinate => offset + transform((coordinate - worldMin) * scale)));
            return newCoordinates;
        }

        /// <summary>
        /// Convert display position(s) to world position(s) for linear scale axes.
        /// </summary>
        /// <param name="coordinates">The display positions to convert.</param>
        /// <param name="offset">Offset in display units. </param>
        /// <returns>The world position(s).</returns>
        protected IList<double> DisplayToLinearWorld(IList<double> coordinates, double offset)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException("coordinates");
            }

            List<double> newCoordinates = new List<double>(coordinates.Count);
            double worldMin = WorldMin;
            double length = Length;
            // A zero length maps every display value to worldMin.
            double scale = DoubleUtilities.IsZero(length) ? 0.0 : (WorldMax - worldMin) / length;
            offset += Origin;
            newCoordinates.AddRange(coordinates.Select(coordinate => worldMin + (coordinate - offset) * scale));
            return newCoordinates;
        }

        /// <summary>
        /// Determine "Y axis scale power" and value.
        /// </summary>
        /// <param name="largeTickPositions">Input large tick positions</param>
        /// <param name="newLargeTickPositions">Output large tick positions</param>
        /// <param name="dIndex">exponent of 10</param>
        /// <param name="bShow">Whether or not to show</param>
        protected void DetermineShowScalePower(IList<double> largeTickPositions,
            List<double> newLargeTickPositions,
            out double dIndex, out bool bShow)
        {
            dIndex = 0;
            bShow = false;

            foreach (double tickPos in largeTickPositions)
            {
                double dMax = tickPos;

                if (DoubleUtilities.AreClose(dMax, 0.0))
                {
                    newLargeTickPositions.Add(dMax);
                    continue;
                }

                // Claculate dIndex value only once
                if (dIndex == 0.0)
                {
                    // The exponent is taken from the first nonzero tick only, and every later tick
                    // is scaled by the same power. Here a dIndex of 0 also means "not yet
                    // computed", so a first tick whose exponent rounds to 0 causes it to be
                    // recomputed on the next tick.
                    dIndex = Math.Floor(Math.Log10(dMax));
                    // The exponent is truncated toward zero to a multiple of 3. Example: 45000
                    // gives log 4.65, floor 4, and then 3, which scales the value to 45.
                    dIndex = (((int)(dIndex / 3))) * 3; // consider SELRODEX form(E+XX, E+XXX,E-XX,E-XXX)
                }

                double dRate = Math.Pow(10.0, dIndex);
                // Scaled values keep two decimal places. Example: 45000 / 1000 = 45.
                double dNewMax = Math.Round(dMax / dRate, 2);
                newLargeTickPositions.Add(dNewMax);

                // The loop stops at the first tick below 20000, or at the first tick whose
                // unscaled text is short compared with a tenth of the axis length. bShow is set
                // only for ticks that passed both tests. Ticks after a stop are not added to the
                // output list.
                if (dMax < m_LeftClamp // m_LeftClamp == 20000.0;
                    || dMax.ToString().Length * TickFontSize < (Length / 10)
                    ) // TickFontSize    Gets the font size for tick labels.
                {
                    break;
                }

                // Show scalepower info if the value >= left clamp value and the "Y label text font size * Y label value length >= a tenth of the plot length"
                bShow = true;
            }
        }
        #endregion Draw

        /// <summary>
        /// Linear tick step mantissas
        /// </summary>
        private static readonly double[] Mantissas = new double[] { 1.0, 2.0, 5.0 };

        /// <summary>
        /// Small tick location based on large tick step.
        /// </summary>
        private static readonly int[] SmallTickCounts = new int[] { 4, 1, 4 };

        /// <summary>
        /// Small tick location.
        /// </summary>
        static readonly double[] SmallTickLocations = new double[] { 2.0, 3.0, 4.0, 5.0, 6.0, 7.0, 8.0, 9.0 };
        /// <summary>
        /// Values below this bound never trigger the power-scale display.
        /// </summary>
        private const double m_LeftClamp = 20000.0;
        private const double m_PowerScaleIndex = 3.0;


    }
}
