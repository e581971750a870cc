/*
 * Lays out a plot title on a Canvas from three text parts (a data-set label, a gate label and a
 * value) and an optional border box drawn around them. Each bool and scale dependency property
 * keeps a private field copy that its change callback refreshes, and the getters read that copy
 * rather than the property store. The constructor seeds those copies, copies font, highlight,
 * visibility and foreground settings onto each text part, and then binds the parts to the title's
 * own properties. MeasureOverride caps the size of each shown part, measures the children and
 * sizes the border to the panel. The mouse handlers drive one rollover state shared by all parts,
 * and turn a left-button release over a part into a bubbling HitTitle event that names the part
 * hit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Windows.Input;

namespace SELRODEX.Kaluza.Plot
{
    public partial class PlotTitle : Canvas
    {
        #region Fields

        /// <summary>
        /// Logical parent cast to PlotSurface and refreshed in OnVisualParentChanged; it is null
        /// while the title sits under any other kind of parent.
        /// </summary>
        private PlotSurface _Parent;
        /// <summary>
        /// Cached copies of the dependency properties of the same names. Each is written only by
        /// the constructor and by that property's change callback, so a getter never reads the
        /// property store.
        /// </summary>
        private bool _ShowDataSet;
        private bool _ShowGate;
        private bool _Highlight;
        private bool _IsRolloverEnabled;
        private bool _IsGateValid;
        private double _Scale;
        private bool _ShowBorder;

        #endregion

        #region Constructors

        public PlotTitle()
        {

            // Seeds the caches with the metadata defaults, because the change callbacks fire only
            // on later changes and not for the default value. ShowGate and IsGateValid start true,
            // the other flags start false, and Scale starts at PlotConstants.DefaultScale.
            this._ShowDataSet = (bool)this.GetValue(PlotTitle.ShowDataSetProperty);
            this._ShowGate = (bool)this.GetValue(PlotTitle.ShowGateProperty);
            this._Highlight = (bool)this.GetValue(PlotTitle.HighlightProperty);
            this._IsRolloverEnabled = (bool)this.GetValue(PlotTitle.IsRolloverEnabledProperty);
            this._IsGateValid = (bool)this.GetValue(PlotTitle.IsGateValidProperty);
            this._Scale = (double)this.GetValue(PlotTitle.ScaleProperty);
            this._ShowBorder = (bool)this.GetValue(PlotTitle.ShowBorderProperty);
            // Must run before the lines below, which use the named text parts, BoundingBox and
            // later PlotTitlePanel.
            this.InitializeComponent();

            // Stores the part through the read-only key, while the getter keeps returning the
            // field. Its initial values are copied by hand here as well as bound further down.
            this.DataSet = this._DataSet;
            // Starts Collapsed while ShowDataSet holds its default of false, so the label takes no
            // layout space until it is turned on.
            this.DataSet.Visibility = this.ShowDataSet ? Visibility.Visible : Visibility.Collapsed;
            this.DataSet.Highlight = this.Highlight;
            this.DataSet.FontFamily = this.FontFamily;
            this.DataSet.FontSize = this.FontSize;
            this.DataSet.FontStretch = this.FontStretch;
            this.DataSet.FontStyle = this.FontStyle;
            this.DataSet.FontWeight = this.FontWeight;
            this.DataSet.SetForegroundColor(this.Foreground);
            // Visibility goes through BooleanToVisibilityConverter, which maps true to Visible and
            // false to Collapsed. Highlight uses the two-way helper and the font settings use the
            // one-way helper.
            PlotUtilities.BindTwoWay(this.DataSet, UIElement.VisibilityProperty, this, ShowDataSetProperty.Name, new System.Windows.Controls.BooleanToVisibilityConverter());
            PlotUtilities.BindTwoWay(this.DataSet, PlotText.HighlightProperty, this, HighlightProperty.Name);
            PlotUtilities.BindOneWay(this.DataSet, TextBlock.FontFamilyProperty, this, FontFamilyProperty.Name);
            PlotUtilities.BindOneWay(this.DataSet, TextBlock.FontSizeProperty, this, FontSizeProperty.Name);
            PlotUtilities.BindOneWay(this.DataSet, TextBlock.FontStretchProperty, this, FontStretchProperty.Name);
            PlotUtilities.BindOneWay(this.DataSet, TextBlock.FontStyleProperty, this, FontStyleProperty.Name);
            PlotUtilities.BindOneWay(this.DataSet, TextBlock.FontWeightProperty, this, FontWeightProperty.Name);

            // The gate part gets the same treatment, keyed on ShowGate instead of ShowDataSet, so
            // it starts Visible.
            this.Gate = this._Gate;
            this.Gate.Visibility = this.ShowGate ? Visibility.Visible : Visibility.Collapsed;
            this.Gate.Highlight = this.Highlight;
            this.Gate.FontFamily = this.FontFamily;
            this.Gate.FontSize = this.FontSize;
            this.Gate.FontStretch = this.FontStretch;
            this.Gate.FontStyle = this.FontStyle;
            this.Gate.FontWeight = this.FontWeight;
            this.Gate.SetForegroundColor(this.Foreground);
            PlotUtilities.BindTwoWay(this.Gate, UIElement.VisibilityProperty, this, ShowGateProperty.Name, new System.Windows.Controls.BooleanToVisibilityConverter());
            PlotUtilities.BindTwoWay(this.Gate, PlotText.HighlightProperty, this, HighlightProperty.Name);
            PlotUtilities.BindOneWay(this.Gate, TextBlock.FontFamilyProperty, this, FontFamilyProperty.Name);
            PlotUtilities.BindOneWay(this.Gate, TextBlock.FontSizeProperty, this, FontSizeProperty.Name);
            PlotUtilities.BindOneWay(this.Gate, TextBlock.FontStretchProperty, this, FontStretchProperty.Name);
            PlotUtilities.BindOneWay(this.Gate, TextBlock.FontStyleProperty, this, FontStyleProperty.Name);
            PlotUtilities.BindOneWay(this.Gate, TextBlock.FontWeightProperty, this, FontWeightProperty.Name);

            // The value part has no show flag and stays visible. Setting Value also subscribes
            // Value_TextChanged, so a change to its text remeasures the title.
            this.Value = this._Value;
            this.Value.Highlight = this.Highlight;
            this.Value.FontFamily = this.FontFamily;
            this.Value.FontSize = this.FontSize;
            this.Value.FontStretch = this.FontStretch;
            this.Value.FontStyle = this.FontStyle;
            this.Value.FontWeight = this.FontWeight;
            this.Value.SetForegroundColor(this.Foreground);
            PlotUtilities.BindTwoWay(this.Value, PlotText.HighlightProperty, this, HighlightProperty.Name);
            PlotUtilities.BindOneWay(this.Value, TextBlock.FontFamilyProperty, this, FontFamilyProperty.Name);
            PlotUtilities.BindOneWay(this.Value, TextBlock.FontSizeProperty, this, FontSizeProperty.Name);
            PlotUtilities.BindOneWay(this.Value, TextBlock.FontStretchProperty, this, FontStretchProperty.Name);
            PlotUtilities.BindOneWay(this.Value, TextBlock.FontStyleProperty, this, FontStyleProperty.Name);
            PlotUtilities.BindOneWay(this.Value, TextBlock.FontWeightProperty, this, FontWeightProperty.Name);

            // The border box's visibility follows ShowBorder through the same converter, so it
            // starts Collapsed.
            PlotUtilities.BindTwoWay(this.BoundingBox, UIElement.VisibilityProperty, this, ShowBorderProperty.Name, new System.Windows.Controls.BooleanToVisibilityConverter());
        }

        #endregion

        // Public Properties
        #region Properties

        public PlotSurface Parent
        {
            // Hides FrameworkElement.Parent with a typed view of the cached field, and returns
            // null when the title is not under a PlotSurface.
            get
            {
                return this._Parent;
            }
        }

        internal PlotType PlotType
        {
            get
            {
                // Falls back to PlotType.Undefined while there is no PlotSurface parent, so
                // callers need not check the parent for null.
                return this.Parent == null ? PlotType.Undefined : this.Parent.PlotType;
            }
        }

        // DataSet
        private static readonly DependencyPropertyKey DataSetPropertyKey = DependencyProperty.RegisterReadOnly(
            "Analysis",
            typeof(PlotText),
            typeof(PlotTitle),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public PlotText DataSet
        {
            get
            {
                // Returns the field rather than the property value; the two refer to the same
                // object only because the constructor stores the field through the private setter.
                return this._DataSet;
            }
            private set
            {
                this.SetValue(PlotTitle.DataSetPropertyKey, value);
            }
        }

        /// <summary>
        /// Defaults to false. It affects both this title's measure and the parent's, so toggling it
        /// reruns MeasureOverride and lets the surrounding layout adjust.
        /// </summary>
        public static readonly DependencyProperty ShowDataSetProperty = DependencyProperty.Register(
            "ShowDataSet",
            typeof(bool),
            typeof(PlotTitle),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                PlotTitle.ShowDataSetPropertyChangedCallback));

        public bool ShowDataSet
        {
            get
            {
                return this._ShowDataSet;
            }

            set
            {
                this.SetValue(PlotTitle.ShowDataSetProperty, value);
            }
        }

        private static void ShowDataSetPropertyChangedCallback(DependencyObject d,
                                                                DependencyPropertyChangedEventArgs eventArgs)
        {

            PlotTitle control = (PlotTitle)d;

            // Keeps the cached field in step, since the ShowDataSet getter returns this copy.
            control._ShowDataSet = (bool)eventArgs.NewValue;
        }

        // Gate
        private static readonly DependencyPropertyKey GatePropertyKey = DependencyProperty.RegisterReadOnly(
            "Gate",
            typeof(PlotText),
            typeof(PlotTitle),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public PlotText Gate
        {
            get
            {
                return this._Gate;
            }
            private set
            {
                this.SetValue(PlotTitle.GatePropertyKey, value);
            }
        }

        /// <summary>
        /// Works like ShowDataSet but defaults to true, so the gate part is shown unless it is
        /// turned off.
        /// </summary>
        public static readonly DependencyProperty ShowGateProperty = DependencyProperty.Register(
            "ShowGate",
            typeof(bool),
            typeof(PlotTitle),
            new FrameworkPropertyMetadata(
                true,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                PlotTitle.ShowGatePropertyChangedCallback));

        public bool ShowGate
        {
            get
            {
                return this._ShowGate;
            }

            set
            {
                this.SetValue(PlotTitle.ShowGateProperty, value);
            }
        }

        private static void ShowGatePropertyChangedCallback(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs eventArgs)
        {

            PlotTitle control = (PlotTitle)d;

            control._ShowGate = (bool)eventArgs.NewValue;
        }

        // Value
        private static readonly DependencyPropertyKey ValuePropertyKey = DependencyProperty.RegisterReadOnly(
            "Value",
            typeof(PlotText),
            typeof(PlotTitle),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public PlotText Value
        {
            get
            {
                return this._Value;
            }
            private set
            {
                // The key lets only this class set the value, so outside code sees Value as
                // read-only.
                this.SetValue(PlotTitle.ValuePropertyKey, value);

                // Register an event observer
                this.Value.TextChanged += this.Value_TextChanged;
            }
        }

        // Highlight
        public static readonly DependencyProperty HighlightProperty = PlotControl.HighlightProperty.AddOwner(
                typeof(PlotTitle),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    PlotTitle.HighlightPropertyChangedCallback));

        /// <summary>
        /// AddOwner shares the one PlotControl identifier, so PlotTitle.HighlightProperty and
        /// PlotControl.HighlightProperty are the same property. Here it defaults to false and only
        /// affects render.
        /// </summary>
        public bool Highlight
        {
            get
            {
                return this._Highlight;
            }

            set
            {
                this.SetValue(PlotTitle.HighlightProperty, value);
            }
        }

        private static void HighlightPropertyChangedCallback(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs eventArgs)
        {

            PlotTitle control = (PlotTitle)d;

            control._Highlight = (bool)eventArgs.NewValue;
        }

        // IsRolloverEnabled
        public static readonly DependencyProperty IsRolloverEnabledProperty = PlotControl.IsRolloverEnabledProperty.AddOwner(
                typeof(PlotTitle),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    PlotTitle.IsRolloverEnabledPropertyChangedCallback));

        /// <summary>
        /// Also shared with PlotControl. While it is false, UpdateRollover always computes a
        /// rollover state of false.
        /// </summary>
        public bool IsRolloverEnabled
        {
            get
            {
                return this._IsRolloverEnabled;
            }

            set
            {
                this.SetValue(PlotTitle.IsRolloverEnabledProperty, value);
            }
        }

        private static void IsRolloverEnabledPropertyChangedCallback(DependencyObject d,
                                                                    DependencyPropertyChangedEventArgs eventArgs)
        {

            PlotTitle control = (PlotTitle)d;

            control._IsRolloverEnabled = (bool)eventArgs.NewValue;
            // UpdateRollover is queued on the dispatcher at Normal priority instead of being
            // called directly, so it runs after this callback returns and reads the cached value
            // set just above.
            control.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)control.UpdateRollover);
        }

        // IsGateValid
        public static readonly DependencyProperty IsGateValidProperty = DependencyProperty.Register(
            "IsGateValid",
            typeof(bool),
            typeof(PlotTitle),
            new FrameworkPropertyMetadata(
                true,
                PlotTitle.IsGateValidPropertyChangedCallback));

        /// <summary>
        /// Unlike the other flags, this one carries no layout or render options; its callback
        /// applies the effect directly.
        /// </summary>
        public bool IsGateValid
        {
            get
            {
                return this._IsGateValid;
            }

            set
            {
                this.SetValue(PlotTitle.IsGateValidProperty, value);
            }
        }

        private static void IsGateValidPropertyChangedCallback(DependencyObject d,
                                                                DependencyPropertyChangedEventArgs eventArgs)
        {

            PlotTitle control = (PlotTitle)d;

            control._IsGateValid = (bool)eventArgs.NewValue;
            // Flags the gate part as an error and repaints the plot layer; see UpdateIsGateValid.
            control.UpdateIsGateValid();
        }

        // Scale
        public static readonly DependencyProperty ScaleProperty = PlotControl.ScaleProperty.AddOwner(
                typeof(PlotTitle),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultScale,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                    PlotTitle.ScalePropertyChangedCallback));

        /// <summary>
        /// Shared with PlotControl through AddOwner; a change affects measure, arrange and render.
        /// </summary>
        public double Scale
        {
            get
            {
                return this._Scale;
            }

            set
            {
                this.SetValue(PlotTitle.ScaleProperty, value);
            }
        }

        private static void ScalePropertyChangedCallback(DependencyObject d,
                                                        DependencyPropertyChangedEventArgs eventArgs)
        {

            PlotTitle control = (PlotTitle)d;
            control._Scale = (double)eventArgs.NewValue;

            // Applies the factor to both axes through LayoutTransform, so layout sees the scaled
            // size. With Scale 1.5, a title that measures 100 by 20 takes 150 by 30 in its parent.
            control.LayoutTransform = new ScaleTransform(control.Scale, control.Scale);
        }

        // ShowBorder
        public static readonly DependencyProperty ShowBorderProperty = PlotControl.ShowBorderProperty.AddOwner(
                typeof(PlotTitle),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    PlotTitle.ShowBorderPropertyChangedCallback));

        public bool ShowBorder
        {
            get
            {
                return this._ShowBorder;
            }

            set
            {
                this.SetValue(PlotTitle.ShowBorderProperty, value);
            }
        }

        private static void ShowBorderPropertyChangedCallback(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs eventArgs)
        {

            PlotTitle control = (PlotTitle)d;
            // Only the cache is updated here; the border box follows the property through the
            // binding made in the constructor.
            control._ShowBorder = (bool)eventArgs.NewValue;
        }

        // Font properties
        public static readonly DependencyProperty FontFamilyProperty = TextBlock.FontFamilyProperty.AddOwner(typeof(PlotTitle));

        /// <summary>
        /// The font properties keep no cached field, so their getters read the property store each
        /// time. The text parts follow them through the one-way bindings made in the constructor.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                return (FontFamily)this.GetValue(PlotTitle.FontFamilyProperty);
            }

            set
            {
                this.SetValue(PlotTitle.FontFamilyProperty, value);
            }
        }

        public static readonly DependencyProperty FontStyleProperty = TextBlock.FontStyleProperty.AddOwner(typeof(PlotTitle));

        public FontStyle FontStyle
        {
            get
            {
                return (FontStyle)this.GetValue(PlotTitle.FontStyleProperty);
            }
            set
            {
                this.SetValue(PlotTitle.FontStyleProperty, value);
            }
        }

        public static readonly DependencyProperty FontWeightProperty = TextBlock.FontWeightProperty.AddOwner(typeof(PlotTitle));

        public FontWeight FontWeight
        {
            get
            {
                return (FontWeight)this.GetValue(PlotTitle.FontWeightProperty);
            }
            set
            {
                this.SetValue(PlotTitle.FontWeightProperty, value);
            }
        }

        public static readonly DependencyProperty FontStretchProperty = TextBlock.FontStretchProperty.AddOwner(typeof(PlotTitle));

        public FontStretch FontStretch
        {
            get
            {
                return (FontStretch)this.GetValue(PlotTitle.FontStretchProperty);
            }
            set
            {
                this.SetValue(PlotTitle.FontStretchProperty, value);
            }
        }

        public static readonly DependencyProperty FontSizeProperty = TextBlock.FontSizeProperty.AddOwner(typeof(PlotTitle));

        public double FontSize
        {
            get
            {
                return (double)this.GetValue(PlotTitle.FontSizeProperty);
            }
            set
            {
                this.SetValue(PlotTitle.FontSizeProperty, value);
            }
        }

        /// <summary>
        /// Foreground is not bound to the parts, so this change callback is the only path that
        /// carries a later brush to them.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = System.Windows.Documents.TextElement.ForegroundProperty.AddOwner(
                typeof(PlotTitle),
                new FrameworkPropertyMetadata(PlotTitle.ForegroundPropertyChangedCallback));

        public Brush Foreground
        {
            get
            {
                return (Brush)this.GetValue(PlotTitle.ForegroundProperty);
            }
            set
            {
                this.SetValue(PlotTitle.ForegroundProperty, value);
            }
        }

        private static void ForegroundPropertyChangedCallback(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotTitle control = (PlotTitle)d;

            // The same brush object is handed to all three parts.
            var brush = control.Foreground;
            control.DataSet.SetForegroundColor(brush);
            control.Gate.SetForegroundColor(brush);
            control.Value.SetForegroundColor(brush);
        }

        #endregion

        // Overridden Methods
        #region Control Overrides

        protected override Size MeasureOverride(Size constraint)
        {
            // Caps only the parts that are shown. The gate is held to a single line, while the
            // data-set label and the value may take up to PlotConstants.MaximumLabelRows lines.
            if (this.ShowDataSet)
            {
                PlotTitle.SetMeasureLimits(this.DataSet, constraint, PlotConstants.MaximumLabelRows);
            }

            if (this.ShowGate)
            {
                PlotTitle.SetMeasureLimits(this.Gate, constraint, 1);
            }

            // Value has no show flag, so it is always capped.
            PlotTitle.SetMeasureLimits(this.Value, constraint, PlotConstants.MaximumLabelRows);

            // Every child except the border box is measured against the full constraint. The box
            // is measured last, once the title's own size is known.
            foreach (UIElement child in this.Children)
            {
                if (!object.ReferenceEquals(child, this.BoundingBox))
                {
                    child.Measure(constraint);
                }
            }

            // Measure the canvas.
            Size size = this.PlotTitlePanel.DesiredSize;
            // Rounds the panel's desired size up to whole units and then clamps it to the
            // constraint. A desired size of 120.3 by 18.6 under a 100 by 50 constraint gives 121
            // by 19, then 100 by 19.
            Size canvasSize = new Size(Math.Ceiling(size.Width), Math.Ceiling(this.PlotTitlePanel.DesiredSize.Height));

            if (canvasSize.Width > constraint.Width)
            {
                canvasSize.Width = constraint.Width;
            }

            if (canvasSize.Height > constraint.Height)
            {
                canvasSize.Height = constraint.Height;
            }

            // The border box is sized to exactly the returned size, so the border outlines the
            // title as measured.
            this.BoundingBox.Width = canvasSize.Width;
            this.BoundingBox.Height = canvasSize.Height;
            this.BoundingBox.Measure(canvasSize);

            return canvasSize;
        }

        /// <summary>
        /// While rollover is on, entering the title sets the hand cursor even when the mouse is not
        /// yet over a part, overriding the clear that UpdateRollover just made. The next mouse move
        /// lets UpdateRollover correct it.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            this.UpdateRollover();

            if (this.IsRolloverEnabled)
            {
                PlotControl.CursorProvider.SetCursor(this, PlotConstants.HandCursor);
            }
        }

        /// <summary>
        /// Rollover is recomputed on every move, because the mouse can pass between the parts and
        /// the gaps around them without leaving the title.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            this.UpdateRollover();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // On leaving, UpdateRollover finds no part under the mouse and clears the cursor; the
            // next line makes sure the cursor stays cleared.
            this.UpdateRollover();

            PlotControl.CursorProvider.ClearCursor(this);
        }

        /// <summary>
        /// Only a release that no handler has already claimed is turned into a HitTitle event.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (!e.Handled)
            {
                this.OnHitTitle(e);
            }
        }

        /// <summary>
        /// base.Parent is the logical parent, and the as-cast leaves the cache null when that
        /// parent is not a PlotSurface. The cache is updated before the base call runs.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            this._Parent = base.Parent as PlotSurface;

            base.OnVisualParentChanged(oldParent);
        }

        #endregion

        #region Methods

        // Rollover
        private void UpdateRollover()
        {
            // All three parts share one state: hovering any part rolls over the whole title, and
            // nothing rolls over while IsRolloverEnabled is false. A collapsed part never reports
            // the mouse over it.
            bool rolloverState = this.IsRolloverEnabled &&
                                 (this.DataSet.IsMouseOver || this.Gate.IsMouseOver || this.Value.IsMouseOver);

            this.DataSet.Rollover = rolloverState;
            this.Gate.Rollover = rolloverState;
            this.Value.Rollover = rolloverState;

            // The cursor follows the same state, so leaving every part clears the cursor even
            // while the mouse stays on the title.
            if (rolloverState)
            {
                PlotControl.CursorProvider.SetCursor(this, PlotConstants.HandCursor);
            }
            else
            {
                PlotControl.CursorProvider.ClearCursor(this);
            }
        }

        // UpdateIsGateValid
        private void UpdateIsGateValid()
        {
            // The error state is the inverse of IsGateValid. The plot layer is repainted only when
            // a PlotSurface parent and its layer both exist.
            this.Gate.IsError = !this.IsGateValid;

            if (this.Parent != null && this.Parent.PlotLayer != null)
            {
                this.Parent.PlotLayer.InvalidateVisual();
            }
        }

        // SetMeasureLimits
        private static void SetMeasureLimits(PlotText control, Size constraint, int lines)
        {
            // Builds a FormattedText from the part's current text, font settings and brush to
            // learn the height its text needs.
            Typeface face = new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch);
            double size = control.FontSize;
            Brush brush = control.Foreground;
            FormattedText text = new FormattedText(
                                    control.Text,
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    FlowDirection.LeftToRight,
                                    face,
                                    size,
                                    brush);

            control.MaxWidth = constraint.Width;
            // The height cap is the line count times that height, and the width cap is the full
            // constraint width. A text 16 units high with lines set to 3 gives a MaxHeight of 48.
            control.MaxHeight = lines * text.Height;
        }

        #endregion

        // Events
        #region Events

        public event EventHandler<HitTitleRoutedEventArgs> HitTitle
        {
            // Handlers are stored with AddHandler as routed-event handlers, so because the event
            // bubbles they can also be attached on ancestors of the title.
            add
            {
                this.AddHandler(PlotTitle.HitTitleEvent, value);
            }
            remove
            {
                this.RemoveHandler(PlotTitle.HitTitleEvent, value);
            }
        }

        /// <summary>
        /// Bubbles up from the title through its ancestors until a handler marks it handled.
        /// </summary>
        public static readonly System.Windows.RoutedEvent HitTitleEvent = EventManager.RegisterRoutedEvent(
                "HitTitle",
                RoutingStrategy.Bubble,
                typeof(EventHandler<HitTitleRoutedEventArgs>),
                typeof(PlotTitle));

        /// <summary>
        /// The single point where HitTitle is raised; the overload below builds its arguments.
        /// </summary>
        internal virtual void OnHitTitle(HitTitleRoutedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        internal void OnHitTitle(System.Windows.Input.MouseButtonEventArgs e)
        {
            // A null argument throws ArgumentNullException before any part is checked.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Parts are checked in the order DataSet, Gate, Value, and only the first one under
            // the mouse is reported. The mouse event is marked handled only when a part was hit,
            // so a release over empty title space stays unhandled.
            if (this.DataSet.IsMouseOver)
            {
                e.Handled = true;
                this.OnHitTitle(new HitTitleRoutedEventArgs(this.DataSet, e, HitTitleLocation.DataSet));
            }
            else if (this.Gate.IsMouseOver)
            {
                e.Handled = true;
                this.OnHitTitle(new HitTitleRoutedEventArgs(this.Gate, e, HitTitleLocation.Gate));
            }
            else if (this.Value.IsMouseOver)
            {
                e.Handled = true;
                this.OnHitTitle(new HitTitleRoutedEventArgs(this.Value, e, HitTitleLocation.Value));
            }
        }

        #endregion

        // Non Public Methods
        #region Callbacks

        // Value_TextChanged
        private void Value_TextChanged(object sender, EventArgs e)
        {
            // New value text changes the room the part needs and the height SetMeasureLimits
            // computes from it, so measure is invalidated along with the visual.
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        #endregion

    }

    /// <summary>
    /// Carries which part of a title was hit. The base constructor ties every instance to
    /// HitTitleEvent, so the instance needs no separate event assignment before RaiseEvent.
    /// </summary>
    public class HitTitleRoutedEventArgs : RoutedEventArgs
    {
        public HitTitleRoutedEventArgs(PlotText element, MouseButtonEventArgs buttonEventArgs, HitTitleLocation location) :
            base(PlotTitle.HitTitleEvent)
        {
            this.Element = element;
            // The mouse arguments are kept as passed in, so handlers can still read their button
            // and position details.
            this.ButtonEventArgs = buttonEventArgs;
            this.Location = location;
        }

        /// <summary>
        /// The same PlotText instance that the title holds for the part that was hit.
        /// </summary>
        public PlotText Element 
        { 
            get; 
            private set; 
        }

        public MouseButtonEventArgs ButtonEventArgs 
        { 
            get; 
            private set; 
        }

        public MouseButton Button 
        { 
            get 
            { 
                // Read from the stored mouse arguments on each access rather than copied at
                // construction.
                return this.ButtonEventArgs.ChangedButton; 
            } 
        }

        /// <summary>
        /// Names the part that was hit, matching Element: DataSet, Gate or Value.
        /// </summary>
        public HitTitleLocation Location { get; private set; }
    }
}
