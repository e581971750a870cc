/*
 * Draws a one-parameter histogram plot, with its gates and an optional auto-gate outline, from bin
 * counts supplied by the compute engine. Each WPF dependency property is mirrored into a private
 * field by its change callback, so getters read fields rather than calling GetValue. New engine
 * data and the settings callbacks clear a lazily built HistogramData cache, and Measure and Draw
 * rebuild it on demand. Measure sets the value axis maximum, and Draw hands the cached data and
 * the current linear gates to HistogramData for rendering. ColorEvent and DisabledGatesList
 * changes set a dirty flag, and the next UpdateComputeEngineDefinitions call pushes them to the
 * engine plot's color algorithm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents a histogram created with gates.
    /// </summary>
    [RegisterPlotType]
    public class Histogram : ParameterPlot
    {
       #region Dependency properties

        /// <summary>
        /// Identifies the <see cref="Smooth"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty SmoothProperty = DependencyProperty.Register(
            "Smooth",
            typeof(bool),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                true,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                SmoothPropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="FilterWidth"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty FilterWidthProperty = DependencyProperty.Register(
            "FilterWidth",
            typeof(int),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                PlotConstants.DefaultMeanFilterWidth,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                FilterWidthPropertyChangedCallback),
            ValidateFilterWidthValueCallback);

        /// <summary>
        /// Identifies the <see cref="AxisScale"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty AxisScaleProperty = DependencyProperty.Register(
            "AxisScale",
            typeof(BinScale),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                BinScale.Count,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                AxisScalePropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="AutoScale"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty AutoScaleProperty = DependencyProperty.Register(
            "AutoScale",
            typeof(bool),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                true,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                AutoScalePropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="ScaleMaximum"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty ScaleMaximumProperty = DependencyProperty.Register(
            "ScaleMaximum",
            typeof(double),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                PlotConstants.DefaultCountScaleMaximum,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                ScaleMaximumPropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="ScaleMargin"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty ScaleMarginProperty = DependencyProperty.Register(
            "ScaleMargin",
            typeof(double),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                PlotConstants.DefaultScaleMargin,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                ScaleMarginPropertyChangedCallback),
            PlotUtilities.ValidateScaleMarginCallback);

        /// <summary>
        /// Identifies the <see cref="ClipChannels"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty ClipChannelsProperty = DependencyProperty.Register(
            "ClipChannels",
            typeof(bool),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                true,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                ClipChannelsPropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = AxisLine.StrokeProperty.AddOwner(
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                PlotBrushes.DefaultLineStroke,
                FrameworkPropertyMetadataOptions.AffectsRender,
                StrokePropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = AxisLine.StrokeThicknessProperty.AddOwner(
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                PlotConstants.DefaultStrokeThickness,
                FrameworkPropertyMetadataOptions.AffectsRender,
                StrokeThicknessPropertyChangedCallback));

        /// <summary>
        /// Identifies the <see cref="Fill"/> dependency propery.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill",
            typeof(Brush),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                PlotBrushes.DefaultHistogramFill,
                FrameworkPropertyMetadataOptions.AffectsRender,
                FillPropertyChangedCallback));

        /// <summary>
        /// Registered without AffectsRender flags, so its change callback calls InvalidateVisual
        /// itself and sets the dirty flag read by UpdateComputeEngineDefinitions.
        /// </summary>
        public static readonly DependencyProperty ColorEventProperty = DependencyProperty.Register(
            "ColorEvent",
            typeof(bool),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                false,
                ColorEventPropertyChangedCallback));
        
        /// <summary>
        /// Holds the gates whose engine IDs are sent to the color algorithm when ColorMode is
        /// Event; assigning a new value marks the color settings as changed.
        /// </summary>
        public static readonly DependencyProperty DisabledGatesListProperty = DependencyProperty.Register(
            "DisabledGatesList",
            typeof(List<Gate>),
            typeof(Histogram),
            new FrameworkPropertyMetadata(
                new List<Gate>(),
                DisabledGatesListPropertyChangedCallback));  
        

        #endregion

        private const int OutOfRange = 1;

        #region Private Fields

        /// <summary>
        /// Each of these fields mirrors the dependency property of the same name; only the
        /// constructor and the matching change callback write them, and the public getters return
        /// them directly.
        /// </summary>
        private bool _smooth;
        private int _filterWidth;
        private BinScale _axisScale;
        private bool _autoScale;
        private double _scaleMaximum;
        private double _scaleMargin;
        private bool _clipChannels;
        private Brush _stroke;
        private double _strokeThickness;
        /// <summary>
        /// Cached frozen pen built on first use by the Pen getter; the Stroke and StrokeThickness
        /// callbacks reset it to null so the next read rebuilds it.
        /// </summary>
        private Pen _pen;
        private Brush _fill;
       
        /// <summary>
        /// Bin counts from the last compute engine GetData; null before any data arrives and after
        /// DeleteComputeEngineDefinitions, in which case HistogramData returns null and Draw
        /// renders nothing from the data.
        /// </summary>
        protected int[] _Data;
        /// <summary>
        /// Per-gate raw data from the same engine result, loaded into HistogramData right after the
        /// counts.
        /// </summary>
        private int[][] _rawGateData;
        /// <summary>
        /// Lazily built render data; the callbacks for Smooth, FilterWidth, AxisScale, ScaleMargin
        /// and ClipChannels reset it, as does new engine data. ColorMode and Opacity are plain
        /// auto-properties, so setting them does not reset it.
        /// </summary>
        private HistogramData _histogramData;
        AutoGateTool _autoGateToolInstance;

        /// <summary>
        /// Mirror of DisabledGatesList; read in UpdateComputeEngineDefinitions to build the list of
        /// disabled engine gate IDs.
        /// </summary>
        private List<Gate> _disabledGatesList;

        /// <summary>
        /// Mirror of ColorEventEnabled, sent to the color algorithm together with the disabled
        /// gates.
        /// </summary>
        private bool _colorEventEnabled;

        // This flag indicates that the color event settings have to be passed to the compute engine.

        private bool _hasChanged;

        #endregion

        #region Static Method

        /// <summary>
        /// Binds PlotType.Histogram to ConstructHistogram in the plot factory, so the factory
        /// builds histograms through that delegate.
        /// </summary>
        internal static void RegisterPlotType()
        {
            PlotFactory.RegisterPlotType(PlotType.Histogram, ConstructHistogram);
        }

        #endregion

        #region Static Methods
        
        /// <summary>
        /// Factory delegate: creates a fresh Histogram and lets ConstructPlot attach it to the
        /// given surface.
        /// </summary>
        private static void ConstructHistogram(PlotSurface plotSurface)
        {
            ConstructPlot(plotSurface, new Histogram());
        }

        #endregion

        #region Public Instance Constructors

        /// <summary>
        /// Constructs a plot.
        /// </summary>
        public Histogram()
        {
            // WPF raises change callbacks only when a value changes, not for defaults, so the
            // constructor copies every default into its mirror field here.
            _smooth = (bool)GetValue(SmoothProperty);
            _filterWidth = (int)GetValue(FilterWidthProperty);
            _axisScale = (BinScale)GetValue(AxisScaleProperty);
            _autoScale = (bool)GetValue(AutoScaleProperty);
            _scaleMaximum = (double)GetValue(ScaleMaximumProperty);
            _scaleMargin = (double)GetValue(ScaleMarginProperty);
            _clipChannels = (bool)GetValue(ClipChannelsProperty);
            _stroke = (Brush)GetValue(StrokeProperty);
            _strokeThickness = (double)GetValue(StrokeThicknessProperty);
            _fill = (Brush)GetValue(FillProperty);
            _colorEventEnabled = (bool)GetValue(ColorEventProperty);
            _disabledGatesList = (List<Gate>)GetValue(DisabledGatesListProperty);
            // Starts clean, so nothing is sent to the color algorithm until ColorEvent or
            // DisabledGatesList is actually changed.
            _hasChanged = false;
            // Adds the single axis parameter; later code reads it as AxisParameters[0] and updates
            // it through UpdateParameterAxis(0).
            AppendAxisParameter(new AxisParameter());
        }

        #endregion

        #region Overriden Public Instance Properties

        /// <summary>
        /// Gets the identifier of this plot type.
        /// </summary>
        public override PlotType PlotType
        {
            get
            {
                return PlotType.Histogram;
            }
        }

        #endregion

        #region Public Instance Properties

        /// <summary>
        /// Default value-axis maximum for the current scale; only BinScale.Percent selects the
        /// percent default, and every other scale uses the count default. AdjustScaleMaximum uses
        /// it when auto-scaling without data.
        /// </summary>
        internal double DefaultScaleMaximum
        {
            get
            {
                return GetDefaultValueAxisMaximum(this.AxisScale == BinScale.Percent);
            }
        }

        /// <summary>
        /// Lazily builds one pen from Stroke and StrokeThickness with flat caps and reuses it until
        /// a stroke callback clears the cache.
        /// </summary>
        internal Pen Pen
        {
            get
            {
                if (_pen == null)
                {
                    Pen pen = new Pen(this.Stroke, this.StrokeThickness);
                    pen.StartLineCap = PenLineCap.Flat;
                    pen.EndLineCap = PenLineCap.Flat;
                    // Freeze throws when the pen cannot be frozen, for example with a brush that
                    // cannot freeze, so the pen is left unfrozen in that case.
                    if (pen.CanFreeze)
                    {
                        pen.Freeze();
                    }
                    _pen = pen;
                }

                return _pen;
            }
        }

        /// <summary>
        /// Copied into HistogramData when the cache is built, and chooses the branch in
        /// UpdateComputeEngineDefinitions.
        /// </summary>
        public ColorMode ColorMode { get; set; }
        
        /// <summary>
        /// Gets the protocol parameter data.
        /// </summary>
        public Int32[] Data
        {
            // Returns the cached array itself, so callers share the same counts this plot draws
            // from.
            get
            {
                return _Data;
            }
        }

        /// <summary>
        /// Draw paints the outline only when AutoGateMode is true and ClusterOutline is set; it
        /// uses just the first two points, so the array needs at least two.
        /// </summary>
        public bool AutoGateMode { get; set; }
        public Point[] ClusterOutline { get; set; }

        /// <summary>
        /// Plain storage for an auto-gate tool; this class only stores and returns it.
        /// </summary>
        public AutoGateTool AutoGateToolInstance
        {
            get
            {
                return _autoGateToolInstance;
            }

            set
            {
                _autoGateToolInstance = value;
            }
        }

        #endregion
        
        #region Public Instance Properties

        /// <summary>
        /// Gets or sets a boolean value indicating whether to smooth the histogram.
        /// </summary>
        public bool Smooth
        {
            get
            {
                return _smooth;
            }

            set
            {
                // The callback, not this setter, updates the field; a value equal to the current
                // one triggers no callback.
                SetValue(SmoothProperty, value);
            }
        }

        #endregion

        #region Static Dependency Property Change Callbacks

        /// <summary>
        /// Smoothing is applied when HistogramData is built, so the cache is dropped and the next
        /// read rebuilds it with the new setting.
        /// </summary>
        private static void SmoothPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Histogram histogram = (Histogram)d;
            histogram._smooth = (bool)eventArgs.NewValue;
            histogram._histogramData = null;
        }

        #endregion

        #region FilterWidth Public Instance Properties

        /// <summary>
        /// Gets or sets the width of the mean filter, if the plot is not smoothed.
        /// </summary>
        public int FilterWidth
        {
            get
            {
                return _filterWidth;
            }

            set
            {
                SetValue(FilterWidthProperty, value);
            }
        }
        /// <summary>
        /// Copied into HistogramData when the cache is rebuilt.
        /// </summary>
        public byte Opacity {get;set;}
        #endregion

        #region FilterWidth Static Dependency Property change callback

        /// <summary>
        /// The filter width is copied into HistogramData when it is built, so the cache must be
        /// rebuilt.
        /// </summary>
        private static void FilterWidthPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Histogram histogram = (Histogram)d;
            histogram._filterWidth = (int)eventArgs.NewValue;
            histogram._histogramData = null;
        }       

        /// <summary>
        /// Accepts only positive odd ints: 5 passes because 5 &amp; 1 is 1, while 4, 0 and -3 are
        /// rejected. A rejected value makes SetValue throw ArgumentException and leaves the old
        /// width in place.
        /// </summary>
        internal static bool ValidateFilterWidthValueCallback(object value)
        {
            if (value == null || !(value is int))
            {
                return false;
            }

            int filterWidth = (int)value;

            // The filter width must be a positive odd number.
            return filterWidth > 0 && ((filterWidth & 0x1) == 1);
        }

        #endregion
        
        #region AxisScale Public Instance Properties

        /// <summary>
        /// Gets or sets the axis scale.
        /// </summary>
        public BinScale AxisScale
        {
            get
            {
                return _axisScale;
            }

            set
            {
                SetValue(AxisScaleProperty, value);
            }
        }

        #endregion

        #region AxisScale Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="AxisScaleProperty"/> dependency property.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void AxisScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Besides dropping the cache, relabels the value axis and resets its world range. Only
            // BinScale.Percent counts as a percent scale on this path, so PercentMax gets the
            // count label and range here.
            Histogram histogram = (Histogram)d;
            histogram._axisScale = (BinScale)eventArgs.NewValue;
            histogram._histogramData = null;
            histogram.UpdateValueAxis();
        }

        #endregion

        #region AutoScale Public Instance Properties

        /// <summary>
        /// Gets or sets a boolean value that indicates whether the maximum value of the value axis is determined automatically by the plot.
        /// </summary>
        public bool AutoScale
        {
            get
            {
                return _autoScale;
            }

            set
            {
                SetValue(AutoScaleProperty, value);
            }
        }

        #endregion

        #region AutoScale Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="AutoScaleProperty"/> dependency property.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void AutoScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Stores the flag only; AffectsMeasure triggers a new measure, and AdjustScaleMaximum
            // reads the flag there.
            Histogram histogram = (Histogram)d;
            histogram._autoScale = (bool)eventArgs.NewValue;  
        }

        #endregion

        #region ScaleMaximum Public Instance Properties

        /// <summary>
        /// Gets or sets the maximum value of the value axis.
        /// </summary>
        public double ScaleMaximum
        {
            get
            {
                return _scaleMaximum;
            }

            set
            {
                SetValue(ScaleMaximumProperty, value);
            }
        }

        #endregion

        #region ScaleMaximum Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="ScaleMaximumProperty"/> dependency property.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void ScaleMaximumPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Takes effect on the next measure, and only while AutoScale is false, when
            // AdjustScaleMaximum copies it to the axis WorldMax.
            Histogram histogram = (Histogram)d;
            histogram._scaleMaximum = (double)eventArgs.NewValue;  
        }

        #endregion

        #region ScaleMargin Public Instance Properties

        /// <summary>
        /// Gets or sets the margin.
        /// </summary>
        public double ScaleMargin
        {
            get
            {
                return _scaleMargin;
            }

            set
            {
                SetValue(ScaleMarginProperty, value);
            }
        }

        #endregion

        #region ScaleMargin Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="ScaleMarginProperty"/> dependency property.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void ScaleMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The margin is copied into HistogramData as AxisScaleMargin, so the cache must be
            // rebuilt.
            Histogram histogram = (Histogram)d;
            histogram._scaleMargin = (double)eventArgs.NewValue;
            histogram._histogramData = null;   
        }

        #endregion

        #region ClipChannels Public Instance Properties

        /// <summary>
        /// Gets or sets a boolean value that indicates whether to clip the lowest and highest channels.
        /// </summary>
        public bool ClipChannels
        {
            get
            {
                return _clipChannels;
            }

            set
            {
                SetValue(ClipChannelsProperty, value);
            }
        }

        #endregion

        #region ClipChannels Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="ClipChannelsProperty"/> dependency property.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void ClipChannelsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Clipping is applied when HistogramData is built, so the cache is dropped.
            Histogram histogram = (Histogram)d;
            histogram._clipChannels = (bool)eventArgs.NewValue;
            histogram._histogramData = null;
        }

        #endregion

        #region Stroke Public Instance Properties

        /// <summary>
        /// Gets or sets the brush that is used to draw the plot.
        /// </summary>
        public Brush Stroke
        {
            get
            {
                return _stroke;
            }

            set
            {
                SetValue(StrokeProperty, value);
            }
        }

        #endregion

        #region Stroke Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="StrokeProperty"/> dependency property.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void StrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The cached pen is frozen and cannot be edited, so it is discarded and rebuilt with
            // the new brush on the next Pen read.
            Histogram histogram = (Histogram)d;
            histogram._stroke = (Brush)eventArgs.NewValue;
            histogram._pen = null;
        }

        #endregion

        #region StrokeThickness Public Instance Properties

        /// <summary>
        /// Gets or sets the thickness of the stroke that is used to draw the plot.
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return _strokeThickness;
            }

            set
            {
                SetValue(StrokeThicknessProperty, value);
            }
        }

        #endregion

        #region StrokeThickness Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="StrokeThicknessProperty"/>.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void StrokeThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Same reasoning as for Stroke: the frozen pen is dropped so the new thickness takes
            // effect.
            Histogram histogram = (Histogram)d;
            histogram._strokeThickness = (double)eventArgs.NewValue;
            histogram._pen = null;
        }

        #endregion

        #region Fill Public Instance Properties

        /// <summary>
        /// Gets or sets the brush that is used to fill the plot.
        /// </summary>
        public Brush Fill
        {
            get
            {
                return _fill;
            }

            set
            {
                SetValue(FillProperty, value);
            }
        }

        #endregion

        #region Fill Static Dependency Property change callback

        /// <summary>
        /// <see cref="PropertyChangedCallback"/> for <see cref="FillProperty"/> dependency property.
        /// </summary>
        /// <param name="d">The element on which the dependency property value changed.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private static void FillPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Needs no cache reset because Draw passes this.Fill to HistogramData on every call.
            Histogram histogram = (Histogram)d;
            histogram._fill = (Brush)eventArgs.NewValue;
        }

        #endregion

        /// <summary>
        /// Reads return the mirror field; writes go through SetValue so the change callback marks
        /// the color settings dirty.
        /// </summary>
        public bool ColorEventEnabled
        {
            get
            {
                return _colorEventEnabled;
            }

            set
            {
                SetValue(ColorEventProperty, value);
            }
        }
        /// <summary>
        /// Sets the dirty flag so the next UpdateComputeEngineDefinitions sends the new setting,
        /// and repaints because the metadata carries no render flag.
        /// </summary>
        private static void ColorEventPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Histogram histogram = (Histogram)d;
            histogram._colorEventEnabled = (bool)eventArgs.NewValue;
            histogram._hasChanged = true;
            histogram.InvalidateVisual();
        }

        /// <summary>
        /// Assigning the same list instance again does not count as a change, so adding or removing
        /// gates in the current list does not mark the settings dirty; assign a different list
        /// instead.
        /// </summary>
        public List<Gate> DisabledGatesList
        {
            get
            {
                return _disabledGatesList;
            }

            set
            {

                SetValue(DisabledGatesListProperty, value);
            }
        }       
       
        /// <summary>
        /// Fires only when a different value is assigned, then marks the color settings dirty and
        /// repaints.
        /// </summary>
        private static void DisabledGatesListPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Histogram histogram = (Histogram)d;
            histogram._disabledGatesList = (List<Gate>)eventArgs.NewValue;
            histogram._hasChanged = true;
            histogram.InvalidateVisual();
        }


        #region Static Internal Methods

        /// <summary>
        /// Chooses between the count and percent default maxima; used by DefaultScaleMaximum.
        /// </summary>
        internal static double GetDefaultValueAxisMaximum(bool isPercentScale)
        {
            if (!isPercentScale)
            {
                return PlotConstants.DefaultCountScaleMaximum;
            }

            return PlotConstants.DefaultPercentScaleMaximum;
        }
        /// <summary>
        /// Sets the value-axis label and, if the axis has a line, its world range for count or
        /// percent; a null axis makes this a no-op. The world range is reset to defaults on every
        /// scale change.
        /// </summary>
        internal static void UpdateValueAxis(LinearAxis valueAxis, bool isPercentScale)
        {
            if (valueAxis == null)
            {
                return;
            }

            // The assert only runs in debug builds; in release an axis with no labels fails at the
            // Labels[0] access instead.
            Debug.Assert(valueAxis.Labels.Count == 1);
            valueAxis.Labels[0].Text = isPercentScale ? PlotConstants.DefaultPercentScaleLabel : PlotConstants.DefaultCountScaleLabel;
            valueAxis.Invalidate();
           
            // The label is updated even when there is no line; only the world range needs one.
            if (valueAxis.Line == null)
            {
                return;
            }

            if (isPercentScale)
            {
                // We'll set both the min and max. The ScaleMaximum property will not be updated and so will reflect the value set by the user.
                valueAxis.Line.WorldMin = PlotConstants.DefaultPercentScaleMinimum;
                valueAxis.Line.WorldMax = PlotConstants.DefaultPercentScaleMaximum;
            }
            else
            {
                valueAxis.Line.WorldMin = PlotConstants.DefaultCountScaleMinimum;
                valueAxis.Line.WorldMax = PlotConstants.DefaultCountScaleMaximum;
            }
        }

        /// <summary>
        /// Overlay variant with three scales: Count, Percent and PercentMax each get their own
        /// label, while PercentMax shares the percent world range. For example, PercentMax yields
        /// DefaultPercentMaxScaleLabel with DefaultPercentScaleMinimum to
        /// DefaultPercentScaleMaximum. Any other value leaves the label and range unchanged but
        /// still invalidates the axis.
        /// </summary>
        internal static void UpdateOverlayValueAxis(LinearAxis valueAxis, BinScale binScale)
        {
            if (valueAxis == null)
            {
                return;
            }

            if (binScale == BinScale.Count)
            {
                valueAxis.Labels[0].Text = PlotConstants.DefaultCountScaleLabel;
            }
            else if (binScale == BinScale.Percent)
            {
                valueAxis.Labels[0].Text = PlotConstants.DefaultPercentScaleLabel;
            }
            else if (binScale == BinScale.PercentMax)
            {
                valueAxis.Labels[0].Text = PlotConstants.DefaultPercentMaxScaleLabel;
            }

            valueAxis.Invalidate();

            if (valueAxis.Line == null)
            {
                return;
            }

            if ((binScale == BinScale.Percent) || (binScale == BinScale.PercentMax))
            {
                // We'll set both the min and max. The ScaleMaximum property will not be updated and so will reflect the value set by the user.
                valueAxis.Line.WorldMin = PlotConstants.DefaultPercentScaleMinimum;
                valueAxis.Line.WorldMax = PlotConstants.DefaultPercentScaleMaximum;
            }
            else if (binScale == BinScale.Count)
            {
                valueAxis.Line.WorldMin = PlotConstants.DefaultCountScaleMinimum;
                valueAxis.Line.WorldMax = PlotConstants.DefaultCountScaleMaximum;
            }
        }

        #endregion

        #region Public Instance Overriden Methods

        /// <summary>
        /// Accepts a given plot layer visitor.
        /// </summary>
        /// <param name="visitor">The <see cref="IPlotLayerVisitor"/> object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="visitor"/> is null.</exception>
        public override void Accept(IPlotLayerVisitor visitor)
        {
            // Visitor dispatch: the visitor receives this instance through its Histogram overload.
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Draws the histogram, its gates and the auto gate outline.
        /// </summary>
        protected override void Draw(DrawingContext dc)
        {
            // The base plot is drawn first; the histogram needs the scaled axis at parameter index
            // 1 and data, and returns early without either.
            base.Draw(dc);
            ScaledAxis scaledAxis = base.GetScaledParameterAxis(1);
            if (scaledAxis == null)
            {
                return;
            }

            HistogramData histogramData = this.HistogramData;
            if (histogramData == null)
            {
                return;
            }
              
            // The current layer's gate list is rebuilt on every draw from the gate layer; only
            // LinearPlotGate instances are passed, and other gate types are skipped.
            histogramData.ClearCurLayerGateList();           
            foreach (PlotGate g in GateLayer.Gates)
            {
                if (g is LinearPlotGate)
                {
                    LinearPlotGate linearGate = g as LinearPlotGate;
                    histogramData.AddCurLayerGate(linearGate);
                }
            }
           
            // The histogram body is drawn only when InputGateId is -1, while the gates are drawn
            // in every case.
            if(this.InputGateId == -1)
            {
                histogramData.Draw(dc, this.Fill, this.Pen, scaledAxis, MeasuredSize.Width, MeasuredSize.Height);
            }
            histogramData.DrawGates(dc, this.Fill, this.Pen, scaledAxis, MeasuredSize.Width, MeasuredSize.Height);


            // Draws a blue line of thickness 3 between the first two outline points, plus a 6-unit
            // vertical tick at each end. For example, pt1 at (10,50) gives a tick from (10,47) to
            // (10,53).
            if (AutoGateMode && (ClusterOutline != null))
            {
               
                // Draw the outline with a standard line
                Brush brush = new SolidColorBrush(Colors.Blue);
                Pen pen = new Pen(brush, 3);
          
                StreamGeometry sg = new StreamGeometry();
                using (StreamGeometryContext ctx = sg.Open())
                {
                    Point pt1 = ClusterOutline[0];
                    Point pt2 = ClusterOutline[1];
                    // Figures are unfilled and open, so only the strokes are drawn.
                    ctx.BeginFigure(pt1, false, false);
                    ctx.LineTo(pt2, true, true);

                    // Left Boundary
                    Point lpt1 = new Point(pt1.X, pt1.Y - 3);
                    Point lpt2 = new Point(pt1.X, pt1.Y + 3);
                    ctx.BeginFigure(lpt1, false, false);
                    ctx.LineTo(lpt2, true, true);

                    // Right Boundary
                    Point rpt1 = new Point(pt2.X, pt2.Y - 3);
                    Point rpt2 = new Point(pt2.X, pt2.Y + 3);
                    ctx.BeginFigure(rpt1, false, false);
                    ctx.LineTo(rpt2, true, true);
                }
                
                // The geometry is complete at this point, so freezing it lets WPF skip change
                // tracking when it is drawn.
                if (sg.CanFreeze)
                {
                    sg.Freeze();
                }
                
                dc.DrawGeometry(null, pen, sg);
            }
        }

        #endregion

        #region Internal Instance Methodss

        /// <summary>
        /// Runs AdjustScaleMaximum, which may rebuild the histogram cache, only while the user
        /// interface is visible, and does so before the base measure.
        /// </summary>
        internal override Size MeasureOverrideInternal(Size constraint)
        {
            if (this.IsUserInterfaceVisible)
            {
                this.AdjustScaleMaximum();
            }

            return base.MeasureOverrideInternal(constraint);
        }

        #region Overriden Internal Instance Methods

        /// <summary>
        /// Requests a histogram-type engine plot with the default bin count.
        /// </summary>
        internal override void CreateComputeEnginePlotDefinition()
        {
            this.CreateComputeEnginePlotDefinition(ComputeEnginePlotType.Histogram, PlotConstants.DefaultHistogramBinCount);
        }

        #endregion

        #region Public Instance Overriden Methods

        /// <summary>
        /// Clears the counts and the cache after the base removes the engine definitions, so Draw
        /// and Data have nothing to work from until new data arrives.
        /// </summary>
        public override void DeleteComputeEngineDefinitions()
        {
            base.DeleteComputeEngineDefinitions();
            _Data = null;
            _histogramData = null;
        }

        /// <summary>
        /// Stores the new counts and gate data and drops the cache so the next read rebuilds it.
        /// The auto-gate update runs last because it passes _Data on.
        /// </summary>
        public override void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            _Data = e.GetData();
            _histogramData = null;
            _rawGateData = e.GetRawGateData();

            base.OnComputeEngineGetDataCompleted(e);

            UpdateAutoGatePointInPlot();
        }

        /// <summary>
        /// Forwards the counts to UpdateFunction when the protocol reports a changed dataset,
        /// unless the model is in QC mode. It requires axis parameter 0 to have a measurement with
        /// a protocol; otherwise it does nothing.
        /// </summary>
        protected void UpdateAutoGatePointInPlot()
        {
            if (this.AxisParameters[0] != null &&
                this.AxisParameters[0].Measurement != null &&
                this.AxisParameters[0].Measurement.Protocol != null)
            {
                var ownProtocol = this.AxisParameters[0].Measurement.Protocol;

                if (ownProtocol.Analysis != null && ownProtocol.Analysis.Model != null && ownProtocol.Analysis.Model.IsQCMode)
                    return;

                if (ownProtocol.IsDatasetChanged)
                {
                    if (this.UpdateFunction != null)
                    {
                        // The dataset index defaults to 0. When the protocol has a third-level
                        // owner, the index comes from that owner's DataSetRefs entry whose DataSet
                        // equals this protocol's default DataSet, and stays 0 if none match.
                        // Otherwise it is the protocol's own default index.
                        int datasetIndex = 0;
                        if (ownProtocol.Owner.Owner.Owner != null)
                        {
                            foreach (var ds in ownProtocol.Owner.Owner.Owner.Protocol.DataSetRefs)
                            {
                                if (ds.DataSet.Equals(this.AxisParameters[0].Measurement.Protocol.DataSetRefs.Default.DataSet))
                                {
                                    datasetIndex = ds.Index;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            datasetIndex = ownProtocol.DataSetRefs.Default.Index;
                        }
                        // Passes the dataset index, the constant 1024 and the shared counts array.
                        this.UpdateFunction(datasetIndex, 1024, this._Data);
                    }
                }


            }
        }
        
        /// <summary>
        /// Returns false only when the base update fails. When there is no engine plot or the color
        /// settings are unchanged, it returns true without doing work. Otherwise it sends the
        /// settings once and clears the flag only after the switch completes, so a thrown exception
        /// leaves them pending.
        /// </summary>
        public override bool UpdateComputeEngineDefinitions()
        {
            if (!base.UpdateComputeEngineDefinitions())
            {
                return false;
            }
             
            IComputeEnginePlot histogramPlot = this.Plot;
            if (histogramPlot == null)
            {
                return true;
            }

            if (!_hasChanged) {
                return true;
            }

            Debug.WriteLine("colorEvent => " + _colorEventEnabled);
            Debug.WriteLine("disabledGatesList => " + _disabledGatesList);
            // Solid mode sends nothing and any other ColorMode throws, so a new ColorMode
            // value needs a case here before it reaches this switch.
            switch (this.ColorMode) {
                case ColorMode.Event:
                    // Gates without an EngineID are skipped here, yet the count passed below is
                    // the full list length. For example, three gates with one unassigned give a
                    // count of 3 and a two-element list.
                    List<int> disabledGateList = new List<int>();
                    foreach(Gate g in _disabledGatesList)
                    {
                        if(g.EngineID != null)
                        {
                            disabledGateList.Add((int)g.EngineID);
                        }
                        
                    }
                    histogramPlot.ColorAlgorithm.SetColorEvent(_colorEventEnabled,_disabledGatesList.Count, disabledGateList); 
                    break;
                    
                case ColorMode.Solid:
                    // Do nothing for the moment
                    break;
                default:
                    throw new NotSupportedException();
            }            
            
            _hasChanged = false;
            return true;
        }
       
        #endregion
        #endregion

        #region instance Method

        /// <summary>
        /// With AutoScale off, the axis maximum is copied from ScaleMaximum. With it on, the axis
        /// is set only for export or when both the engine and UI are visible, because &amp;&amp;
        /// binds tighter than ||. Without data it falls back to the default maximum; otherwise
        /// HistogramData sets the scale.
        /// </summary>
        private void AdjustScaleMaximum()
        {
            ScaledAxis scaledAxis = this.GetScaledParameterAxis(1);
            if (scaledAxis == null)
            {
                return;
            }

            if (!this.AutoScale)
            {
                scaledAxis.Line.WorldMax = this.ScaleMaximum;
                return;
            }

            if (this.IsExport || this.IsComputeEngineVisible && this.IsUserInterfaceVisible)
            {
                HistogramData histogramData = this.HistogramData;
                if (histogramData == null)
                {
                    scaledAxis.Line.WorldMax = this.DefaultScaleMaximum;
                    return;
                }

                histogramData.SetAxisScale(scaledAxis);
            }
        }

        /// <summary>
        /// If YAxis is not a LinearAxis, the cast yields null and the static overload returns
        /// without doing anything.
        /// </summary>
        private void UpdateValueAxis()
        {
            UpdateValueAxis(this.YAxis as LinearAxis, this.AxisScale == BinScale.Percent);
        }

        /// <summary>
        /// Replaces the parent's axes after the base setup: simple labeled secondary axes and a
        /// linear primary Y axis. The Y axis is assigned before UpdateValueAxis runs, and the
        /// legend is removed.
        /// </summary>
        internal override void InitializeAxes()
        {
            base.InitializeAxes();
            this.Parent.XAxis2 = new SimpleLabeledAxis();
            this.Parent.YAxis2 = new SimpleLabeledAxis();
            this.Parent.YAxis1 = new LinearAxis();
            this.UpdateParameterAxis(0);
            this.UpdateValueAxis();
            this.Legend = null;
        }

        /// <summary>
        /// Returns null and drops any cache while there are no counts. Otherwise it builds the
        /// cache once from the current settings, loading the counts before the raw gate data.
        /// IsPercentScale is true only for BinScale.Percent.
        /// </summary>
        private HistogramData HistogramData
        {
            get
            {
                if (_Data == null)
                {
                    _histogramData = null;
                }
                else if (_histogramData == null)
                {
                    HistogramData histogramData = new HistogramData
                    {
                        ClipChannels = this.ClipChannels,
                        FilterWidth = this.FilterWidth,
                        IsPercentScale = this.AxisScale == BinScale.Percent,
                        Smooth = this.Smooth,
                        AxisScaleMargin = this.ScaleMargin,
                        ColorMode = this.ColorMode,
                        Opacity = this.Opacity,
                    };
                    histogramData.Load(_Data);
                    histogramData.LoadGatesData(_rawGateData);

                    _histogramData = histogramData;
                }

                return _histogramData;
            }
        }        

        /// <summary>
        /// Converts through the parent's gate layer, so both conversions need Parent and its
        /// GateLayer to be set.
        /// </summary>
        public Point DisplayToLogical(Point pt)
        {
           return Parent.GateLayer.DisplayToLogical(pt);
        }

        public Point LogicalToDisplay(Point pt)
        {
            return Parent.GateLayer.LogicalToDisplay(pt);
        }


        #endregion
    }
}
