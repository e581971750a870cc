/*
 * Holds the gates, annotations, zoom-in markers, lines and a single cell-cycle peak marker drawn
 * over a plot, and converts points between display pixels and a logical coordinate space whose y
 * axis runs upward. Elements are built by factory methods bound to this layer and then registered
 * through the Add methods, which hook each element's Changed event; collection and element changes
 * request a redraw and raise OnChanged. Drawing, error collection and rollover clearing walk all
 * elements in one fixed order. Hit testing checks annotations, then gates, then lines, trying
 * highlighted and later-added items first. Styling values are dependency properties mirrored into
 * private fields by their change callbacks, and the pens and typeface are cached until a source
 * property changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot.Elements;

namespace SELRODEX.Kaluza.Plot
{
    public class GateLayer : PlotLayer
    {
        /// <summary>
        /// Exposed only through read-only wrappers, so gates enter through AddGate, which checks
        /// ownership and hooks GatePropertyChanged.
        /// </summary>
        private readonly PlotParameterCollection<PlotGate> _Gates;
        private readonly PlotParameterCollection<PlotAnnotation> _Annotations;
        private readonly PlotParameterCollection<PlotZoomInMarker> _ZoomInMarkers;
        private readonly PlotParameterCollection<PlotLine> _Lines;
        /// <summary>
        /// Not readonly because CreateCellCyclePeakMarker swaps in a new marker; AllElements skips
        /// it when it is null.
        /// </summary>
        private CellCyclePeakMarker _CellCyclePeakMarker;
        /// <summary>
        /// Lazily built drawing resources: null means the next read of Pen, Typeface or BorderPen
        /// rebuilds them, and the change callbacks reset them to null.
        /// </summary>
        private Pen _Pen;
        private Typeface _Typeface;
        private Pen _BorderPen;

        internal override void InitializeBindings()
        {
            base.InitializeBindings();
            // For any plot type other than Overlay, the layer is forced visible and the parent's
            // ShowGates is set to true; an Overlay plot instead starts from the parent's current
            // ShowGates value.
            if (Parent.PlotType != PlotType.Overlay)
            {
                Visibility = System.Windows.Visibility.Visible;
                Parent.ShowGates = true;
            }
            else
            {
                Visibility = Parent.ShowGates ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }

            // The two-way binding then keeps Visibility and Parent.ShowGates in step: through
            // BooleanToVisibilityConverter, true maps to Visible and false to Collapsed, and a
            // Visibility set on the layer is written back as the matching ShowGates value.
            PlotUtilities.BindTwoWay(
                this,
                UIElement.VisibilityProperty,
                Parent,
                PlotSurface.ShowGatesProperty.Name,
                new BooleanToVisibilityConverter());
        }

        public GateLayer()
        {
            // Change callbacks run only when a value changes, so each default is copied into its
            // backing field here; without this the getters would return 0, false or null until the
            // first set.
            _LogicalWidth = (double)GetValue(LogicalWidthProperty);
            _LogicalHeight = (double)GetValue(LogicalHeightProperty);
            _Stroke = (Brush)GetValue(StrokeProperty);
            _StrokeThickness = (double)GetValue(StrokeThicknessProperty);
            _HandleWidth = (double)GetValue(HandleWidthProperty);
            _HandleHeight = (double)GetValue(HandleHeightProperty);
            _HandleFill = (Brush)GetValue(HandleFillProperty);
            _FontSize = (double)GetValue(FontSizeProperty);
            _Foreground = (Brush)GetValue(ForegroundProperty);
            _LabelBackground = (Brush)GetValue(LabelBackgroundProperty);
            _LabelMargin = (double)GetValue(LabelMarginProperty);
            _Border = (Brush)GetValue(BorderProperty);
            _BorderThickness = (double)GetValue(BorderThicknessProperty);
            _BorderRadius = (double)GetValue(BorderRadiusProperty);
            _IsComputeEngineVisible = (bool)GetValue(IsComputeEngineVisibleProperty);
            _IsExport = (bool)GetValue(IsExportProperty);
            
            _Gates = new PlotParameterCollection<PlotGate>();
            _Gates.Changed += GatesCollectionChanged;
            // Publishes a read-only wrapper as the Gates dependency property value; the Gates CLR
            // getter calls AsReadOnly again rather than reading this value.
            SetValue(GatesPropertyKey, _Gates.AsReadOnly());

            _ZoomInMarkers = new PlotParameterCollection<PlotZoomInMarker>();
            // Zoom-in markers get a collection handler but no dependency property.
            _ZoomInMarkers.Changed += ZoomMakersCollectionChanged;
            
            _Annotations = new PlotParameterCollection<PlotAnnotation>();
            _Annotations.Changed += AnnotationsCollectionChanged;

            _Lines = new PlotParameterCollection<PlotLine>();
            _Lines.Changed += LinesCollectionChanged;

            // A cell-cycle marker exists from construction on, so AllElements includes it unless
            // the field is later set to null.
            _CellCyclePeakMarker = new CellCyclePeakMarker(this);
            _CellCyclePeakMarker.Changed += CellCycleMarkerChanged;

            SetValue(AnnotationsPropertyKey, _Annotations.AsReadOnly());
        }

        /// <summary>
        /// Re-declared with new; both accessors only forward to the base member, which keeps the
        /// value.
        /// </summary>
        public new double ClickSlop
        {
            get
            {
                return base.ClickSlop;
            }

            set
            {
                base.ClickSlop = value;
            }
        }

        /// <summary>
        /// Yields gates, then annotations, zoom-in markers, lines and finally the cell-cycle marker
        /// when it is not null. Draw uses this order, so later groups paint over earlier ones. The
        /// iterator is re-run on each read, so it always reflects the collections' current
        /// contents.
        /// </summary>
        private IEnumerable<PlotElement> AllElements
        {
            get
            {
                foreach (PlotGate gate in _Gates)
                {
                    yield return gate;
                }

                foreach (PlotAnnotation annotation in _Annotations)
                {
                    yield return annotation;
                }

                foreach (PlotZoomInMarker marker in _ZoomInMarkers)
                {
                    yield return marker;
                }

                foreach (PlotLine line in _Lines)
                {
                    yield return line;
                }

                if (_CellCyclePeakMarker != null)
                {
                    yield return _CellCyclePeakMarker;
                }
            }
        }

        /// <summary>
        /// Builds a fresh copy of the lines with non-highlighted lines first and highlighted ones
        /// after, each group keeping insertion order. HitTestLines walks it from the end, so
        /// highlighted lines are tried first. Example: lines A (highlighted), B, C (highlighted)
        /// give [B, A, C], tested in the order C, A, B.
        /// </summary>
        private PlotParameterCollection<PlotLine> HitTestLineList
        {
            get
            {
                var lines = new PlotParameterCollection<PlotLine>();

                // Two passes, false first then true, are what put highlighted items at the end of
                // the list.
                foreach (var value in new[] { false, true })
                {
                    foreach (var line in _Lines)
                    {
                        if (line.Highlight == value)
                        {
                            lines.Add(line);
                        }
                    }
                }

                return lines;
            }
        }

        /// <summary>
        /// Same ordering as HitTestLineList, applied to annotations: non-highlighted first,
        /// highlighted last, so the backward scan in HitTestAnnotations reaches highlighted
        /// annotations first.
        /// </summary>
        private PlotParameterCollection<PlotAnnotation> HitTestAnnotationList
        {
            get
            {
                var annotations = new PlotParameterCollection<PlotAnnotation>();

                foreach (var value in new[] { false, true })
                {
                    foreach (var annotation in _Annotations)
                    {
                        if (annotation.Highlight == value)
                        {
                            annotations.Add(annotation);
                        }
                    }
                }
                return annotations;
            }
        }

        /// <summary>
        /// Same ordering for gates, used by the backward scan in HitTestGates.
        /// </summary>
        private PlotParameterCollection<PlotGate> HitTestGateList
        {
            get
            {
                var gates = new PlotParameterCollection<PlotGate>();

                foreach (var value in new[] { false, true })
                {
                    foreach (var gate in _Gates)
                    {
                        if (gate.Highlight == value)
                        {
                            gates.Add(gate);
                        }
                    }
                }
                return gates;
            }
        }
        
        /// <summary>
        /// Built from Stroke and StrokeThickness on first read and frozen when possible, so the one
        /// instance can be reused across draw calls without change tracking; the Stroke and
        /// StrokeThickness callbacks clear the field so the next read rebuilds it.
        /// </summary>
        internal Pen Pen
        {
            get
            {
                if (_Pen == null)
                {
                    var pen = new Pen(this.Stroke, this.StrokeThickness);
                    if (pen.CanFreeze)
                    {
                        pen.Freeze();
                    }
                    _Pen = pen;
                }
                return _Pen;
            }
        }

        /// <summary>
        /// Combines the four font properties; FontSize is not part of it.
        /// TypefacePropertyChangedCallback clears the field, so the next read picks up the new font
        /// values.
        /// </summary>
        internal Typeface Typeface
        {
            get
            {
                if (_Typeface == null)
                {
                    _Typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                }
                return _Typeface;
            }
        }

        /// <summary>
        /// Built and frozen like Pen, from Border and BorderThickness, and cleared by their change
        /// callbacks.
        /// </summary>
        internal Pen BorderPen
        {
            get
            {
                if (_BorderPen == null)
                {
                    var pen = new Pen(this.Border, this.BorderThickness);
                    if (pen.CanFreeze)
                    {
                        pen.Freeze();
                    }
                    _BorderPen = pen;
                }
                return _BorderPen;
            }
        }

        public override bool HasErrors
        {
            get
            {
                // True when at least one element reports errors; an empty layer reports false.
                return this.AllElements.Any(element => element.HasErrors);
            }
        }

        public override IEnumerable<KaluzaException> Errors
        {
            get
            {
                // The container is created only when the first element with errors is met, so an
                // error-free layer returns the shared PlotErrorContainer.Empty without allocating.
                PlotErrorContainer container = null;
                foreach (var element in this.AllElements)
                {
                    if (element.HasErrors)
                    {
                        if (container == null)
                        {
                            container = new PlotErrorContainer();
                        }
                        container.Add(element.Errors);
                    }
                }
                if (container == null)
                {
                    return PlotErrorContainer.Empty;
                }
                else
                {
                    return container.Errors;
                }
            }
        }

        public IList<PlotGate> Gates
        {
            // Each read returns AsReadOnly of the live collection, so gates are changed through
            // AddGate and the Remove methods.
            get { return this._Gates.AsReadOnly(); }
        }

        public IList<PlotAnnotation> Annotations
        {
            get { return this._Annotations.AsReadOnly(); }
        }

        public IList<PlotZoomInMarker> ZoomInMarkers
        {
            // Returns the collection itself rather than a read-only wrapper as Gates, Annotations
            // and Lines do.
            get { return this._ZoomInMarkers;}
        }

        public IList<PlotLine> Lines
        {
            get { return this._Lines.AsReadOnly(); }
        }

        public CellCyclePeakMarker CellCyclePeakMarker
        {
            get { return _CellCyclePeakMarker;}
        }

        /// <summary>
        /// Read-only dependency properties; only this class holds the keys, and the constructor
        /// sets each value.
        /// </summary>
        private static readonly DependencyPropertyKey GatesPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Gates",
                typeof(IList<PlotGate>),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(null));

        private static readonly DependencyPropertyKey AnnotationsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Annotations",
                typeof(IList<PlotAnnotation>),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Sets the logical span that the conversion methods scale to; AffectsRender redraws on
        /// change, and the validator rejects zero and negative values.
        /// </summary>
        public static readonly DependencyProperty LogicalWidthProperty =
            DependencyProperty.Register(
                "LogicalWidth",
                typeof(double),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultGatingSpaceLogicalWidth,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    LogicalWidthPropertyChangedCallback),
                new ValidateValueCallback(ValidateLogicalWidthOrHeightValueCallback));

        public double LogicalWidth
        {
            get
            {
                return this._LogicalWidth;
            }
            set
            {
                this.SetValue(GateLayer.LogicalWidthProperty, value);
            }
        }

        private double _LogicalWidth;

        /// <summary>
        /// Mirrors the new value into _LogicalWidth, which the getter and the conversion methods
        /// read.
        /// </summary>
        private static void LogicalWidthPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._LogicalWidth = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// Shared by LogicalWidth and LogicalHeight: null, non-double and any value not above zero
        /// fail, so 0.0 is rejected and 0.5 accepted; NaN also fails because the comparison is
        /// false.
        /// </summary>
        internal static bool ValidateLogicalWidthOrHeightValueCallback(object value)
        {
            if (value == null || !(value is double))
            {
                return false;
            }
            double actual = (double)value;
            return actual > 0.0;
        }

        public static readonly DependencyProperty LogicalHeightProperty =
            DependencyProperty.Register(
                "LogicalHeight",
                typeof(double),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultGatingSpaceLogicalHeight,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    LogicalHeightPropertyChangedCallback),
                new ValidateValueCallback(ValidateLogicalWidthOrHeightValueCallback));

        public double LogicalHeight
        {
            get
            {
                return this._LogicalHeight;
            }
            set
            {
                this.SetValue(GateLayer.LogicalHeightProperty, value);
            }
        }

        private double _LogicalHeight;

        private static void LogicalHeightPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._LogicalHeight = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// AddOwner shares AxisLine's Stroke identifier while giving this layer its own default and
        /// callback.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            AxisLine.StrokeProperty.AddOwner(
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotBrushes.DefaultLineStroke,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    StrokePropertyChangedCallback));

        public Brush Stroke
        {
            get
            {
                return this._Stroke;
            }
            set
            {
                this.SetValue(GateLayer.StrokeProperty, value);
            }
        }

        private Brush _Stroke;

        /// <summary>
        /// Besides mirroring the brush, clears _Pen so Pen is rebuilt with the new brush;
        /// AffectsRender requests the redraw.
        /// </summary>
        private static void StrokePropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._Stroke = (Brush)eventArgs.NewValue;
            gatingSpace._Pen = null;
        }

        public static readonly DependencyProperty StrokeThicknessProperty =
            AxisLine.StrokeThicknessProperty.AddOwner(
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultStrokeThickness,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    StrokeThicknessPropertyChangedCallback));

        public double StrokeThickness
        {
            get
            {
                return this._StrokeThickness;
            }
            set
            {
                this.SetValue(GateLayer.StrokeThicknessProperty, value);
            }
        }

        private double _StrokeThickness;

        /// <summary>
        /// Clears _Pen for the same reason as the Stroke callback, since the cached pen bakes in
        /// the thickness.
        /// </summary>
        private static void StrokeThicknessPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._StrokeThickness = (double)eventArgs.NewValue;
            gatingSpace._Pen = null;
        }

        /// <summary>
        /// Unlike the logical size, a handle size may be zero.
        /// </summary>
        public static readonly DependencyProperty HandleWidthProperty =
            DependencyProperty.Register(
                "HandleWidth",
                typeof(double),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultGrabHandleWidth,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    HandleWidthPropertyChangedCallback),
                new ValidateValueCallback(ValidateHandleWidthOrHeightValueCallback));

        public double HandleWidth
        {
            get
            {
                return this._HandleWidth;
            }
            set
            {
                this.SetValue(GateLayer.HandleWidthProperty, value);
            }
        }

        private double _HandleWidth;

        private static void HandleWidthPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._HandleWidth = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// Accepts zero and positive doubles; null, non-double, negative values and NaN fail.
        /// </summary>
        internal static bool ValidateHandleWidthOrHeightValueCallback(object value)
        {
            if (value == null || !(value is double))
            {
                return false;
            }
            double actual = (double)value;
            return actual >= 0.0;
        }

        /// <summary>
        /// Declared with new, so it hides a same-named static member of a base type;
        /// GateLayer.HandleHeightProperty refers to this registration.
        /// </summary>
        public new static readonly DependencyProperty HandleHeightProperty =
            DependencyProperty.Register(
                "HandleHeight",
                typeof(double),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultGrabHandleHeight,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    HandleHeightPropertyChangedCallback),
                new ValidateValueCallback(ValidateHandleWidthOrHeightValueCallback));

        public double HandleHeight
        {
            get
            {
                return this._HandleHeight;
            }
            set
            {
                this.SetValue(GateLayer.HandleHeightProperty, value);
            }
        }

        
        private double _HandleHeight;

        private static void HandleHeightPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._HandleHeight = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// HandleFill only mirrors its value; the redraw comes from AffectsRender.
        /// </summary>
        public static readonly DependencyProperty HandleFillProperty =
            DependencyProperty.Register(
                "HandleFill",
                typeof(Brush),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotBrushes.WindowBackground,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    HandleFillPropertyChangedCallback));

        public Brush HandleFill
        {
            get
            {
                return this._HandleFill;
            }
            set
            {
                this.SetValue(GateLayer.HandleFillProperty, value);
            }
        }

        private Brush _HandleFill;

        private static void HandleFillPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._HandleFill = (Brush)eventArgs.NewValue;
        }

        /// <summary>
        /// The font properties are registered without AffectsRender, so their shared callback asks
        /// for the redraw itself.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register(
                "FontFamily",
                typeof(FontFamily),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultFontFamily,
                    TypefacePropertyChangedCallback));

        public FontFamily FontFamily
        {
            get
            {
                return (FontFamily)this.GetValue(GateLayer.FontFamilyProperty);
            }
            set
            {
                this.SetValue(GateLayer.FontFamilyProperty, value);
            }
        }

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register(
                "FontStyle",
                typeof(FontStyle),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    FontStyles.Normal,
                    TypefacePropertyChangedCallback));

        public FontStyle FontStyle
        {
            get
            {
                return (FontStyle)this.GetValue(GateLayer.FontStyleProperty);
            }
            set
            {
                this.SetValue(GateLayer.FontStyleProperty, value);
            }
        }

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register(
                "FontWeight",
                typeof(FontWeight),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    FontWeights.Normal,
                    TypefacePropertyChangedCallback));

        public FontWeight FontWeight
        {
            get
            {
                return (FontWeight)this.GetValue(GateLayer.FontWeightProperty);
            }
            set
            {
                this.SetValue(GateLayer.FontWeightProperty, value);
            }
        }

        public static readonly DependencyProperty FontStretchProperty =
            DependencyProperty.Register(
                "FontStretch",
                typeof(FontStretch),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    FontStretches.Normal,
                    TypefacePropertyChangedCallback));

        public FontStretch FontStretch
        {
            get
            {
                return (FontStretch)this.GetValue(GateLayer.FontStretchProperty);
            }
            set
            {
                this.SetValue(GateLayer.FontStretchProperty, value);
            }
        }

        /// <summary>
        /// Clears the cached typeface so Typeface rebuilds from the new font values, then calls
        /// InvalidateVisual because these registrations carry no AffectsRender flag.
        /// </summary>
        private static void TypefacePropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._Typeface = null;
            gatingSpace.InvalidateVisual();
        }

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register(
                "FontSize",
                typeof(double),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultFontSize,
                    FontSizePropertyChangedCallback));

        public double FontSize
        {
            get
            {
                return this._FontSize;
            }
            set
            {
                this.SetValue(GateLayer.FontSizeProperty, value);
            }
        }

        private double _FontSize;

        /// <summary>
        /// FontSize is not part of the cached typeface, so only the field is updated before the
        /// explicit redraw.
        /// </summary>
        private static void FontSizePropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._FontSize = (double)eventArgs.NewValue;
            gatingSpace.InvalidateVisual();
        }

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register(
                "Foreground",
                typeof(Brush),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotBrushes.WindowText,
                    ForegroundPropertyChangedCallback));

        public Brush Foreground
        {
            get
            {
                return this._Foreground;
            }
            set
            {
                this.SetValue(GateLayer.ForegroundProperty, value);
            }
        }

        private Brush _Foreground;

        /// <summary>
        /// Foreground is also registered without AffectsRender, hence the explicit
        /// InvalidateVisual.
        /// </summary>
        private static void ForegroundPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._Foreground = (Brush)eventArgs.NewValue;
            gatingSpace.InvalidateVisual();
        }

        public static readonly DependencyProperty LabelBackgroundProperty =
            DependencyProperty.Register(
                "LabelBackground",
                typeof(Brush),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotBrushes.DefaultLabelBackground,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    LabelBackgroundPropertyChangedCallback));

        public Brush LabelBackground
        {
            get
            {
                return this._LabelBackground;
            }
            set
            {
                this.SetValue(GateLayer.LabelBackgroundProperty, value);
            }
        }

        private Brush _LabelBackground;

        private static void LabelBackgroundPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._LabelBackground = (Brush)eventArgs.NewValue;
        }

        /// <summary>
        /// Shares LabeledAxis's LabelMargin identifier with a layer-specific default.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
            LabeledAxis.LabelMarginProperty.AddOwner(
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultLabelMargin,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    LabelMarginPropertyChangedCallback));

        public double LabelMargin
        {
            get
            {
                return this._LabelMargin;
            }
            set
            {
                this.SetValue(GateLayer.LabelMarginProperty, value);
            }
        }

        private double _LabelMargin;

        private static void LabelMarginPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._LabelMargin = (double)eventArgs.NewValue;
        }

        public static readonly DependencyProperty BorderProperty =
            DependencyProperty.Register(
                "Border",
                typeof(Brush),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotBrushes.DefaultBorder,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    BorderPropertyChangedCallback));

        public Brush Border
        {
            get
            {
                return this._Border;
            }
            set
            {
                this.SetValue(GateLayer.BorderProperty, value);
            }
        }

        private Brush _Border;

        private static void BorderPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._Border = (Brush)eventArgs.NewValue;
            gatingSpace._BorderPen = null;
        }

        /// <summary>
        /// Validated as zero or positive; the callback clears _BorderPen because the cached pen
        /// bakes in the thickness.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register(
                "BorderThickness",
                typeof(double),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultBorderThickness,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    BorderThicknessPropertyChangedCallback),
                new ValidateValueCallback(PlotUtilities.ValidateZeroOrPositiveValueCallback));

        public double BorderThickness
        {
            get
            {
                return this._BorderThickness;
            }
            set
            {
                this.SetValue(GateLayer.BorderThicknessProperty, value);
            }
        }

        private double _BorderThickness;

        private static void BorderThicknessPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._BorderThickness = (double)eventArgs.NewValue;
            gatingSpace._BorderPen = null;
        }

        /// <summary>
        /// Validated as zero or positive; BorderPen does not use it, so its callback only mirrors
        /// the value.
        /// </summary>
        public static readonly DependencyProperty BorderRadiusProperty =
            DependencyProperty.Register(
                "BorderRadius",
                typeof(double),
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultBorderRadius,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    BorderRadiusPropertyChangedCallback),
                new ValidateValueCallback(PlotUtilities.ValidateZeroOrPositiveValueCallback));

        public double BorderRadius
        {
            get
            {
                return this._BorderRadius;
            }
            set
            {
                this.SetValue(GateLayer.BorderRadiusProperty, value);
            }
        }

        private double _BorderRadius;

        private static void BorderRadiusPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer gatingSpace = (GateLayer)d;
            gatingSpace._BorderRadius = (double)eventArgs.NewValue;
        }

        /// <summary>
        /// Shares ComputedPlot's identifiers for IsComputeEngineVisible and IsExport, with a
        /// default of false here.
        /// </summary>
        public static readonly DependencyProperty IsComputeEngineVisibleProperty =
            ComputedPlot.IsComputeEngineVisibleProperty.AddOwner(
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    IsComputeEngineVisiblePropertyChangedCallback));

        public bool IsComputeEngineVisible
        {
            get
            {
                return this._IsComputeEngineVisible;
            }
            set
            {
                this.SetValue(GateLayer.IsComputeEngineVisibleProperty, value);
            }
        }

        private bool _IsComputeEngineVisible;

        /// <summary>
        /// The field is updated at once, but OnVisibleChanged is queued on the dispatcher at Normal
        /// priority. The queued check reads IsExport and IsUserInterfaceVisible when it runs, not
        /// when this value changed. It calls OnVisibleChanged only when not exporting and the user
        /// interface is visible.
        /// </summary>
        private static void IsComputeEngineVisiblePropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer layer = (GateLayer)d;
            layer._IsComputeEngineVisible = (bool)eventArgs.NewValue;

            layer.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    () =>
                    {
                        if (!layer.IsExport && layer.IsUserInterfaceVisible)
                        {
                            layer.OnVisibleChanged();
                        }
                    }));
        }

        public static readonly DependencyProperty IsExportProperty =
            ComputedPlot.IsExportProperty.AddOwner(
                typeof(GateLayer),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    IsExportPropertyChangedCallback));

        public bool IsExport
        {
            get
            {
                return this._IsExport;
            }
            set
            {
                this.SetValue(GateLayer.IsExportProperty, value);
            }
        }

        private bool _IsExport;

        /// <summary>
        /// Queued like the compute-engine callback but with its own test: OnVisibleChanged runs
        /// when the compute engine is hidden or the user interface is hidden. Example: with both
        /// IsComputeEngineVisible and IsUserInterfaceVisible true, nothing is called.
        /// </summary>
        private static void IsExportPropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            GateLayer layer = (GateLayer)d;

            layer._IsExport = (bool)eventArgs.NewValue;

            layer.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    () =>
                    {
                        if (!layer.IsComputeEngineVisible || !layer.IsUserInterfaceVisible)
                        {
                            layer.OnVisibleChanged();
                        }
                    }));
        }

        /// <summary>
        /// The factory methods construct an element bound to this layer but do not add it; it must
        /// be passed to the matching Add method, whose layer check rejects elements made by another
        /// layer.
        /// </summary>
        public LinearPlotGate CreateLinearGate()
        {
            return new LinearPlotGate(this);
        }

        public RectanglePlotGate CreateRectangleGate()
        {
            return new RectanglePlotGate(this);
        }

        public EllipsePlotGate CreateEllipseGate()
        {
            return new EllipsePlotGate(this);
        }

        public PolygonPlotGate CreatePolygonGate()
        {
            // Polygon gates also get PolygonGateStrategyNormal as their interaction strategy
            // before being returned.
            var polygon = new PolygonPlotGate(this);
            polygon.InteractionStrategy = new PolygonPlotGate.PolygonGateStrategyNormal(polygon);
            return polygon;
        }

        public MarkerGate CreateMarkerGate()
        {
            return new MarkerGate(this);
        }

        /// <summary>
        /// Pairs with AddLineShape, which requires that the line's Layer is this layer.
        /// </summary>
        public PlotLine CreateLineShape()
        {
            return new PlotLine(this);
        }

        /// <summary>
        /// Replaces the current marker and hooks the new one, so AllElements and the
        /// CellCyclePeakMarker property return it from then on.
        /// </summary>
        public CellCyclePeakMarker CreateCellCyclePeakMarker()
        {
            _CellCyclePeakMarker = new CellCyclePeakMarker(this);
            _CellCyclePeakMarker.Changed += CellCycleMarkerChanged;
            return _CellCyclePeakMarker;
        }

        public void AddGate(PlotGate gate)
        {
            // Checks run in order (null, duplicate, wrong layer) and each throws before anything
            // is changed.
            if (gate == null)
            {
                throw new ArgumentNullException("gate");
            }
            if (_Gates.Contains(gate))
            {
                throw new ArgumentException("Already in collection!", "gate");
            }
            if (!object.ReferenceEquals(gate.Layer, this))
            {
                throw new ArgumentException("Created on wrong layer!", "gate");
            }

            _Gates.Add(gate);
            // The gate's Changed event is hooked after it joins the collection, so later edits to
            // the gate redraw the layer and raise OnChanged.
            gate.Changed += GatePropertyChanged;
        }

        public bool RemoveGate(PlotGate gate)
        {
            // A gate not in the collection returns false without throwing; otherwise removal goes
            // through the index overload.
            int gateIndex = _Gates.IndexOf(gate);
            if (gateIndex < 0)
            {
                return false;
            }
            RemoveGate(gateIndex);
            return true;
        }

        public void RemoveGate(int index)
        {
            PlotGate gate = _Gates[index];
            // The handler is detached before removal and the gate is disposed last, so the layer
            // keeps no handler on a disposed gate; a removed gate should not be reused.
            gate.Changed -= GatePropertyChanged;
            _Gates.RemoveAt(index);
            gate.Dispose();
        }

        public void RemoveAllGates()
        {
            // Each gate is unhooked and disposed inside the loop and the collection is cleared
            // once afterwards, since removing items during the foreach would disturb the
            // enumeration.
            foreach (PlotGate gate in _Gates)
            {
                gate.Changed -= GatePropertyChanged;
                gate.Dispose();
            }
            _Gates.Clear();
        }

        public PlotAnnotation CreateAnnotation()
        {
            return new PlotAnnotation(this);
        }

        public void AddAnnotation(PlotAnnotation annotation)
        {
            if (annotation == null)
            {
                throw new ArgumentNullException("annotation");
            }
            if (_Annotations.Contains(annotation))
            {
                throw new ArgumentException("Already in collection!", "annotation");
            }
            if (!object.ReferenceEquals(annotation.Layer, this))
            {
                throw new ArgumentException("Created on wrong layer!", "annotation");
            }

            _Annotations.Add(annotation);
            annotation.Changed += AnnotationPropertyChanged;
        }

        public bool RemoveAnnotation(PlotAnnotation annotation)
        {
            int index = _Annotations.IndexOf(annotation);
            if (index < 0)
            {
                return false;
            }
            RemoveAnnotation(index);
            return true;
        }

        public void RemoveAnnotation(int index)
        {
            // Unlike RemoveGate(int), this only detaches the handler and removes the item; Dispose
            // is not called on the annotation.
            PlotAnnotation annotation = _Annotations[index];
            annotation.Changed -= AnnotationPropertyChanged;
            _Annotations.RemoveAt(index);
        }

        public void RemoveAllAnnotations()
        {
            // Same pattern as RemoveAllGates without the Dispose call: unhook in the loop, then
            // clear once.
            foreach (PlotAnnotation annotation in _Annotations)
            {
                annotation.Changed -= AnnotationPropertyChanged;
            }
            _Annotations.Clear();
        }

        public PlotZoomInMarker CreateLinearZoomInMarker()
        {
            return new PlotZoomInMarker(this);
        }
        public PlotRectZoomInMarker CreateRecZoomInMarker()
        {
            return new PlotRectZoomInMarker(this);
        }

        public void AddZoomInMarker(PlotZoomInMarker marker)
        {
            // Only null is rejected; there is no duplicate or layer check, and the handler is
            // attached before the marker is added.
            if (marker == null)
            {
                throw new ArgumentNullException("marker");
            }

            marker.Changed += MarkerProperty_Changed;
            _ZoomInMarkers.Add(marker);
        }

        public void RemoveZoomInMarker(int identify)
        {
            // An index outside 0 to Count minus 1 is ignored silently; with two markers, both -1
            // and 2 do nothing. A null entry throws ArgumentException.
            if (identify < 0 || identify >= _ZoomInMarkers.Count)
                return;

            var marker = _ZoomInMarkers[identify];
            if (marker == null)
                throw new ArgumentException("marker is null.");

            // After detaching, the marker is removed by value and then disposed.
            marker.Changed -= MarkerProperty_Changed;
            _ZoomInMarkers.Remove(marker);

            marker.Dispose();
            marker = null;
        }

        public void RemoveAllZoomInMarkers()
        {
            // Unhooks and disposes each marker in the loop, then clears the collection once.
            foreach (var marker in _ZoomInMarkers)
            {
                marker.Changed -= MarkerProperty_Changed;
                marker.Dispose();
            }
            _ZoomInMarkers.Clear();
        }

        public void AddLineShape(PlotLine line)
        {
            // Same three checks as AddGate (null, duplicate, wrong layer) before the line is added
            // and hooked.
            if (line == null)
            {
                throw new ArgumentNullException("annotation");
            }
            if (_Lines.Contains(line))
            {
                throw new ArgumentException("Already in collection!", "annotation");
            }
            if (!object.ReferenceEquals(line.Layer, this))
            {
                throw new ArgumentException("Created on wrong layer!", "annotation");
            }

            _Lines.Add(line);
            line.Changed += LinePropertyChanged;
        }

        public bool RemoveLineShape(PlotLine line)
        {
            int index = _Lines.IndexOf(line);
            if (index < 0)
            {
                return false;
            }
            RemoveLineShape(index);
            return true;
        }

        public void RemoveLineShape(int index)
        {
            // Like RemoveAnnotation(int): the handler is detached and the item removed, without
            // Dispose.
            PlotLine line = _Lines[index];
            line.Changed -= LinePropertyChanged;
            _Lines.RemoveAt(index);
        }

        public void RemoveAllLines()
        {
            foreach (PlotLine line in _Lines)
            {
                line.Changed -= LinePropertyChanged;
            }
            _Lines.Clear();
        }

        internal Rect DisplayToLogical(Rect rect)
        {
            // Uses the display BottomLeft and TopRight because y flips: the display bottom-left
            // becomes the logical minimum corner and the top-right becomes the maximum.
            Point topLeft = this.DisplayToLogical(rect.BottomLeft);
            Point bottomRight = this.DisplayToLogical(rect.TopRight);
            return new Rect(topLeft, bottomRight);
        }

        /// <summary>
        /// Scales each axis by (logical extent minus 1) over (measured extent minus 1), so pixel 0
        /// maps to 0 and the last pixel to the logical extent minus 1, and flips y so the display
        /// top becomes the logical maximum. Example: measured 101 by 101, logical 201 by 201,
        /// display (50, 0) gives x = 50*200/100 = 100 and y = (100-0)*200/100 = 200, then Normalize
        /// rounds both.
        /// </summary>
        public Point DisplayToLogical(Point point)
        {
            Size size = this.MeasuredSize;
            double inputWidth = size.Width - 1.0;
            double inputHeight = this.MeasuredSize.Height - 1.0;
            // When the measured extent minus one is at or below zero by LessThanOrClose, as for an
            // unmeasured or one-pixel layer, the axis yields 0 instead of dividing by it.
            double outputX = (inputWidth.LessThanOrClose(0.0) == true ? 0.0 : (point.X * (this.LogicalWidth - 1.0) / inputWidth));
            double outputY = (inputHeight.LessThanOrClose(0.0) == true ? 0.0 : ((inputHeight - point.Y) * (this.LogicalHeight - 1.0) / inputHeight));
            return new Point(Normalize(outputX), Normalize(outputY));
        }

        /// <summary>
        /// Vectors are offsets, so there is no origin shift: each axis is only scaled and y is
        /// negated. With the scales above, (10, 10) becomes (20, -20).
        /// </summary>
        internal Vector DisplayToLogical(Vector vector)
        {
            Size size = this.MeasuredSize;
            double inputWidth = size.Width - 1.0;
            double inputHeight = this.MeasuredSize.Height - 1.0;
            double outputX = (inputWidth.LessThanOrClose(0.0) == true ? 0.0 : (vector.X * (this.LogicalWidth - 1.0) / inputWidth));
            double outputY = (inputHeight.LessThanOrClose(0.0) == true ? 0.0 : (-vector.Y * (this.LogicalHeight - 1.0) / inputHeight));
            return new Vector(Normalize(outputX), Normalize(outputY));
        }

        /// <summary>
        /// Sizes are scaled on each axis but not negated, so they stay non-negative.
        /// </summary>
        public Size DisplayToLogical(Size size)
        {
            Size measured = this.MeasuredSize;
            double inputWidth = measured.Width - 1.0;
            double inputHeight = this.MeasuredSize.Height - 1.0;
            double outputX = (inputWidth.LessThanOrClose(0.0) == true ? 0.0 : (size.Width * (this.LogicalWidth - 1.0) / inputWidth));
            double outputY = (inputHeight.LessThanOrClose(0.0) == true ? 0.0 : (size.Height * (this.LogicalHeight - 1.0) / inputHeight));
            return new Size(Normalize(outputX), Normalize(outputY));
        }

        internal Rect LogicalToDisplay(Rect rect)
        {
            return this.LogicalToDisplay(rect, false);
        }

        public Point LogicalToDisplay(Point point)
        {
            return this.LogicalToDisplay(point, false);
        }

        internal Vector LogicalToDisplay(Vector vector)
        {
            return this.LogicalToDisplay(vector, false);
        }

        /// <summary>
        /// Maps TopLeft and BottomRight; the y flip swaps them vertically, and the Rect built from
        /// the two points spans whichever corners result.
        /// </summary>
        internal Rect LogicalToDisplay(Rect rect, bool round)
        {
            Point topLeft = this.LogicalToDisplay(rect.TopLeft, round);
            Point bottomRight = this.LogicalToDisplay(rect.BottomRight, round);
            return new Rect(topLeft, bottomRight);
        }

        /// <summary>
        /// Inverse of DisplayToLogical(Point): x = X*(measured width-1)/(LogicalWidth-1) and y =
        /// (measured height-1) - Y*(measured height-1)/(LogicalHeight-1). Example: logical 201 by
        /// 201, measured 101 by 101, (100, 200) gives (50, 0). Results are not passed through
        /// Normalize.
        /// </summary>
        internal Point LogicalToDisplay(Point point, bool isRigid)
        {
            double inputHeight = this.MeasuredSize.Height - 1;
            double inputWidth = this.LogicalWidth - 1;
            double inputLength = this.LogicalHeight - 1;
            // The guards test the logical extents, so a LogicalWidth or LogicalHeight of 1 or less
            // gives 0 on that axis.
            double outputX = (inputWidth.LessThanOrClose(0.0) == false)
                                 ? (point.X * ((MeasuredSize.Width - 1) / inputWidth))
                                 : 0.0;
            double outputY = (inputLength.LessThanOrClose(0.0) == false)
                                 ? (inputHeight - (point.Y * (inputHeight / inputLength)))
                                 : 0.0;
            // When isRigid is true, both coordinates are rounded to whole pixels.
            if (isRigid)
            {
                outputX = Math.Round(outputX);
                outputY = Math.Round(outputY);
            }
            return new Point(outputX, outputY);
        }

        /// <summary>
        /// Vector form of the logical-to-display mapping: same scales, no offset, y negated, with
        /// optional rounding to whole pixels.
        /// </summary>
        internal Vector LogicalToDisplay(Vector vector, bool round)
        {
            double inputWidth = this.LogicalWidth - 1;
            double inputLength = this.LogicalHeight - 1;
            double outputX = (inputWidth.LessThanOrClose(0.0) == false)
                                 ? (vector.X * (MeasuredSize.Width - 1) / inputWidth)
                                 : 0.0;
            double outputY = (inputLength.LessThanOrClose(0.0) == false)
                                 ? (-vector.Y * (MeasuredSize.Height - 1) / inputLength)
                                 : 0.0;
            if (round)
            {
                outputX = Math.Round(outputX);
                outputY = Math.Round(outputY);
            }
            return new Vector(outputX, outputY);
        }

        /// <summary>
        /// Rounds to PlotConstants.DefaultGatingSpaceLogicalPrecision decimal digits using
        /// Math.Round's default to-even midpoint rule; the display-to-logical conversions apply it
        /// to every result.
        /// </summary>
        internal static double Normalize(double value)
        {
            return Math.Round(value, PlotConstants.DefaultGatingSpaceLogicalPrecision);
        }

        internal static Point Normalize(Point value)
        {
            return new Point(Normalize(value.X), Normalize(value.Y));
        }

        internal static Rect Normalize(Rect value)
        {
            return new Rect(
                Normalize(value.TopLeft),
                Normalize(value.BottomRight));
        }

        public override void Accept(IPlotLayerVisitor visitor)
        {
            // Null visitors throw; otherwise the visitor's Visit overload for GateLayer is called.
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.Visit(this);
        }

        protected override void Draw(DrawingContext dc)
        {
            // The base layer draws first, then each element in AllElements order, so the
            // cell-cycle marker paints on top.
            base.Draw(dc);
            foreach (PlotElement element in this.AllElements)
            {
                element.Draw(dc);
            }
        }

        internal override void UpdateRolloverHighlights(PlotElementHandle handle)
        {
            // Clears Rollover on every element other than the one owning the handle; that
            // element's Rollover is left as it is here.
            base.UpdateRolloverHighlights(handle);
            foreach (PlotElement element in this.AllElements)
            {
                if (!object.ReferenceEquals(element, handle.Element))
                {
                    element.Rollover = false;
                }
            }
        }

        public override PlotElementHandle HitTest(Point displayPoint)
        {
            // Annotations win over gates and gates over lines: each later group is tested only
            // when the earlier one returned an empty handle.
            PlotElementHandle handle = this.HitTestAnnotations(displayPoint);
            if (handle.IsEmpty)
            {
                handle = this.HitTestGates(displayPoint);

                if (handle.IsEmpty)
                {
                    handle = this.HitTestLines(displayPoint);
                }
            }
            // The tooltip is reset on every call from the result, so leaving all elements replaces
            // the previous tooltip with the empty handle's content.
            this.ToolTip = handle.ToolTipContent;
            return handle;
        }

        public bool HasGateOutOfPlot()
        {
            // Returns true at the first gate outside the plot and false for an empty collection;
            // unlike GetGatesOutOfPlot it ignores highlighting.
            foreach (var gate in _Gates)
            {
                if (gate.HasGateOutOfPlot())
                {
                    return true;
                }
            }
            return false;
        }

        private List<PlotGate> GetGatesOutOfPlot()
        {
            // Only gates that are both highlighted and outside the plot are collected.
            var list = new List<PlotGate>();
            foreach (var gate in _Gates)
            {
                if (gate.Highlight && gate.HasGateOutOfPlot())
                {
                    list.Add(gate);
                }
            }
            return list;
        }

        public Action DisplayGateOutOfPlotAction { get; set; }

        public void HintGateOutOfPlot()
        {
            // The action is called only when assigned and at least one highlighted gate lies
            // outside the plot; it receives no arguments.
            var gateList = GetGatesOutOfPlot();
            if (DisplayGateOutOfPlotAction != null && gateList.Count > 0)
            {
                DisplayGateOutOfPlotAction();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The collection handlers are unhooked before RemoveAllGates, so clearing the
                // gates during disposal does not redraw or raise OnChanged; each gate is still
                // disposed.
                _Gates.Changed -= GatesCollectionChanged;
                _Annotations.Changed -= AnnotationsCollectionChanged;

                RemoveAllGates();
            }
            base.Dispose(disposing);
        }

        private PlotElementHandle HitTestAnnotations(Point displayPoint)
        {
            // Scans HitTestAnnotationList backwards and returns the first non-empty handle, so
            // highlighted annotations, and later-added ones within a group, take precedence; Empty
            // is returned when nothing is hit.
            var annotations = HitTestAnnotationList;
            int index = annotations.Count;
            while (index-- > 0)
            {
                var annotation = annotations[index];
                var handle = annotation.HitTest(displayPoint);
                if (!handle.IsEmpty)
                {
                    return handle;
                }
            }
            return PlotElementHandle.Empty;
        }

        private PlotElementHandle HitTestLines(Point displayPoint)
        {
            // Same backward scan for lines, returning the first hit or Empty.
            var lines = HitTestLineList;
            int index = lines.Count;
            while (index-- > 0)
            {
                var line = lines[index];
                var handle = line.HitTest(displayPoint);
                if (!handle.IsEmpty)
                {
                    return handle;
                }
            }
            return PlotElementHandle.Empty;
        }

        /// <summary>
        /// Scans gates in the same backward order but ranks handle types: parts of a shape return
        /// at once, while labels and transparent centers are held as a preferred candidate that is
        /// returned, or Empty, after the scan ends.
        /// </summary>
        private PlotElementHandle HitTestGates(Point displayPoint)
        {
            var gates = HitTestGateList;

            PlotElementHandle preferred = PlotElementHandle.Empty;
            int index = gates.Count;
            while (index-- > 0)
            {
                var gate = gates[index];
                PlotElementHandle handle = gate.HitTest(displayPoint);
                if (!handle.IsEmpty)
                {
                    switch (handle.HandleType)
                    {
						// These handle types return immediately, so a vertex or edge on a lower
						// gate beats a label or transparent center already found on a higher one.
						case PlotElementHandleType.Vertex:
						case PlotElementHandleType.Edge:
						case PlotElementHandleType.Intersection:
						case PlotElementHandleType.Bar:
						case PlotElementHandleType.Pivot:
						case PlotElementHandleType.ScaleVertex:
						case PlotElementHandleType.ScaleEdge:
                            return handle;

						// The first label found is kept: later labels do not replace it, but a
						// label does replace a transparent-center candidate.
						case PlotElementHandleType.Label:
                            if (preferred.IsEmpty ||
					            !PlotElementHandleType.Label.Equals(preferred.HandleType))
                            {
                                preferred = handle;
                            }
                            break;

						// An opaque center returns immediately; a transparent center becomes the
						// candidate only when none exists, so a label found before or after it
						// outranks it.
						case PlotElementHandleType.Center:
                            if (!handle.IsTransparent)
                            {
                                return handle;
                            }
                            else
                            {
                                if (preferred.IsEmpty)
                                {
                                    preferred = handle;
                                }
                            }
                            break;

						// Any other handle type throws NotSupportedException, so a new handle type
						// needs its own case here.
						default:
							throw new NotSupportedException();
                    }
                }
            }
            return preferred;
        }
		
        /// <summary>
        /// Collection and element handlers all request a redraw and then raise OnChanged, so
        /// listeners hear of every change to the layer's contents.
        /// </summary>
        private void GatesCollectionChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
            OnChanged();
        }

        private void GatePropertyChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
            OnChanged();
        }

        private void AnnotationsCollectionChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
            OnChanged();
        }

        private void LinesCollectionChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
            OnChanged();
        }
        
        private void CellCycleMarkerChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
            OnChanged();
        }
        
        /// <summary>
        /// The element-level handlers for lines, annotations and zoom-in markers call Invalidate
        /// rather than InvalidateVisual before raising OnChanged.
        /// </summary>
        private void LinePropertyChanged(object sender, EventArgs e)
        {
            this.Invalidate();
            OnChanged();
        }

        private void AnnotationPropertyChanged(object sender, EventArgs e)
        {
            this.Invalidate();
            OnChanged();
        }

        private void ZoomMakersCollectionChanged(object sender, EventArgs e)
        {
            this.InvalidateVisual();
            OnChanged();
        }
        
        private void MarkerProperty_Changed(object sender, EventArgs e)
        {
            this.Invalidate();
            OnChanged();
        }
    }
}
