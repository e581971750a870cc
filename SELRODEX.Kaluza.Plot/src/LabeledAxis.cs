namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    using SELRODEX.Kaluza.Core;

    /// <summary>
    ///     Represents an axis in a plot.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Plot axes are line-like elements that resemble conventional Cartesian axes.
    ///         Axis elements may be horizontal or vertical.
    ///     </para>
    ///     <para>
    ///         Plot axes are similar to rulers, with labels that place values along
    ///         the axis.  The length of an axis corresponds directly to a range of
    ///         values represented by that axis.  Each pixel along an axis corresponds
    ///         to a portion of the represented range of values.
    ///     </para>
    /// </remarks>
    public class LabeledAxis : Axis
    {
        /// <summary>
        ///     The axis labels.
        /// </summary>
        private readonly List<PlotText> _AxisLabels;

        /// <summary>
        ///     Read only view of the underlying axis label list.
        /// </summary>
        private readonly IList<PlotText> _Labels;

        /// <summary>
        ///     The actual value of the <see cref="LabelMargin"/> property.
        /// </summary>
        private double _LabelMargin;

        /// <summary>
        ///     The actual value of the <see cref="ShowLabels"/> property.
        /// </summary>
        private bool _ShowLabels;

        /// <summary>
        ///     The slider thumb that can be used to zoom in the plot to which
        ///     this axis belongs.
        /// </summary>
        private Slider _Slider;

        /// <summary>
        ///     The actual value of the <see cref="ShowSlider"/> property.
        /// </summary>
        private bool _ShowSlider;

        /// <summary>
        ///     The actual value of the <see cref="SliderOffset"/> property.
        /// </summary>
        private double _SliderOffset;

        /// <summary>
        ///     The property key for the read-only <see cref="Labels"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey LabelsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Labels",
                typeof(IList<PlotText>),
                typeof(LabeledAxis),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        ///     Identifies the <see cref="LabelMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
            DependencyProperty.Register(
                "LabelMargin",
                typeof(double),
                typeof(LabeledAxis),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultLabelMargin,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    LabelMarginPropertyChangedCallback),
                PlotUtilities.ValidateZeroOrPositiveValueCallback);

        /// <summary>
        ///     Identifies the <see cref="ShowLabels"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register(
                "ShowLabels",
                typeof(bool),
                typeof(LabeledAxis),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    ShowLabelsPropertyChangedCallback));

        /// <summary>
        ///     The property key for the read-only <see cref="Slider"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey SliderPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Slider",
                typeof(Slider),
                typeof(LabeledAxis),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        ///     Identifies the <see cref="ShowSlider"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowSliderProperty =
            DependencyProperty.Register(
                "ShowSlider",
                typeof(bool),
                typeof(LabeledAxis),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    ShowSliderPropertyChangedCallback));

        /// <summary>
        ///     Identifies the <see cref="SliderOffset"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SliderOffsetProperty =
            DependencyProperty.Register(
                "SliderOffset",
                typeof(double),
                typeof(LabeledAxis),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultAxisSliderOffset,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    SliderOffsetPropertyChangedCallback),
                PlotUtilities.ValidateZeroOrPositiveValueCallback);

        /// <summary>
        ///     Initializes a new instance of the <see cref="LabeledAxis"/> class.
        /// </summary>
        /// <param name="value">
        ///     The initial value of the first axis label.
        /// </param>
        public LabeledAxis(string value)
            : base()
        {
            // The backing fields cache the dependency property defaults because the change
            // callbacks only run on later changes; the getters read these fields, not GetValue.
            _LabelMargin = (double)GetValue(LabelMarginProperty);
            _ShowLabels = (bool)GetValue(ShowLabelsProperty);
            _ShowSlider = (bool)GetValue(ShowSliderProperty);
            _SliderOffset = (double)GetValue(SliderOffsetProperty);

            _AxisLabels = new List<PlotText>();
            // Labels exposes this read-only wrapper over the live list, so callers see labels
            // added later but can only add through AddLabel.
            _Labels = _AxisLabels.AsReadOnly();
            SetValue(LabelsPropertyKey, _Labels);

            // Every axis starts with exactly one label, so the label list is never empty and the
            // count == 1 branches always have an element at index 0.
            AppendLabel(value);

            // The slider setter throws if a slider is already set, so this is the only assignment
            // that can succeed for this instance.
            Slider = new Slider { Minimum = 0, Maximum = 100 };

            // The auto-property has no initializer, so without this line label clicks would raise
            // no scale menu event.
            ShowScaleMenu = true;
        }

        /// <summary>
        ///     Gets the maximum width, in device-independent pixels, required by an axis label.
        /// </summary>
        /// <value>
        ///     The maximum measured width, in device-independent pixels, required by an axis label.
        /// </value>
        internal double MaximumLabelWidth
        {
            get
            {
                IEnumerable<double> widths =
                    from label in _AxisLabels
                    select label.DesiredSize.Width;

                // Concatenating a zero keeps Max from throwing on an empty sequence and keeps the
                // result non-negative; for label widths 41.2 and 37.9 this returns 42.
                return Math.Ceiling(widths.Concat(new[] { 0d }).Max());
            }
        }

        /// <summary>
        ///     Gets the maximum height, in device-independent pixels, required by an axis label.
        /// </summary>
        /// <value>
        ///     The maximum measured height, in device-independent pixels, required by an axis label.
        /// </value>
        internal double MaximumLabelHeight
        {
            get
            {
                IEnumerable<double> heights =
                    from label in _AxisLabels
                    select label.DesiredSize.Height;

                // Same zero guard as the width; for label heights 15.3 and 15.96 this returns 16.
                return Math.Ceiling(heights.Concat(new[] { 0d }).Max());
            }
        }
        
        /// <summary>
        ///     Gets the height, in device-independent pixels, required by the slider.
        /// </summary>
        internal double SliderHeight
        {
            get
            {
                double retval = 0;
                if (ShowSlider)
                {
                    switch (Orientation)
                    {
                        case AxisOrientation.None:
                            break;

                        case AxisOrientation.Top: // falls through
                        case AxisOrientation.Bottom:
                            // Horizontal slider: its thickness plus the scaled offset plus one
                            // pixel, for example ceil(2 + 18.5 + 1) = 22.
                            retval = Math.Ceiling(ScaledSliderOffset + Slider.DesiredSize.Height + 1);
                            break;

                        case AxisOrientation.Left: // falls through
                        case AxisOrientation.Right:
                            // Vertical slider: its length follows the axis line length. The extra
                            // pixel covers the line's end point and is only added when the line
                            // has length, so a collapsed line reports 0.
                            retval = Math.Abs(Line.Y2 - Line.Y1);
                            if (!DoubleUtilities.IsZero(retval))
                            {
                                ++retval;
                            }

                            break;

                        default:
                            throw new NotSupportedException();
                    }
                }

                return retval;
            }
        }

        /// <summary>
        ///     Gets the width, in device-independent pixels, required by the slider.
        /// </summary>
        internal double SliderWidth
        {
            get
            {
                double retval = 0;
                if (ShowSlider)
                {
                    switch (Orientation)
                    {
                        case AxisOrientation.None:
                            break;

                        case AxisOrientation.Top: // falls through
                        case AxisOrientation.Bottom:
                            // Horizontal slider: its length follows the axis line length, plus one
                            // pixel for the end point when the line is not zero length.
                            retval = Math.Abs(Line.X2 - Line.X1);
                            if (!DoubleUtilities.IsZero(retval))
                            {
                                ++retval;
                            }

                            break;

                        case AxisOrientation.Left: // falls through
                        case AxisOrientation.Right:
                            // Vertical slider: its thickness plus the scaled offset plus one
                            // pixel, rounded up.
                            retval = Math.Ceiling(ScaledSliderOffset + Slider.DesiredSize.Width + 1);
                            break;

                        default:
                            throw new NotSupportedException();
                    }
                }

                return retval;
            }
        }

        /// <summary>
        ///     Gets the value of the <see cref="SliderOffset"/> property after being affected by the axis <see cref="Scale"/>.
        /// </summary>
        protected double ScaledSliderOffset
        {
            get
            {
                // For Scale 1.5 and SliderOffset 4, the slider sits 6 pixels from the line.
                return Scale * SliderOffset;
            }
        }

        /// <summary>
        ///     Gets the value of the <see cref="LabelMargin"/> property after being affected by the axis <see cref="Scale"/>.
        /// </summary>
        protected double ScaledLabelMargin
        {
            get
            {
                return Scale * LabelMargin;
            }
        }

        /// <summary>
        /// Non-null only between the first drag delta of a thumb drag and its completion;
        /// OnThumbDragDelta uses null to detect the start of a drag.
        /// </summary>
        internal SliderThumbHandle SliderHandle
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets a collection of axis labels.
        /// </summary>
        /// <value>
        ///     A collection of axis labels.
        /// </value>
        /// <remarks>
        ///     <para>
        ///         The axis labels may be added to the collection via the
        ///         <see cref="AddLabel"/> method.
        ///     </para>
        /// </remarks>
        public IList<PlotText> Labels
        {
            get
            {
                return _Labels;
            }
        }

        /// <summary>
        ///     Gets or sets the margin that separates each axis label, in device-independent pixels.
        /// </summary>
        /// <exception cref="ArgumentException">
        ///     The value assigned to a set operation is less than 0.
        /// </exception>
        public double LabelMargin
        {
            get
            {
                return _LabelMargin;
            }

            set
            {
                SetValue(LabelMarginProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value that determines whether the scale menu will be shown
        ///     when an axis label is clicked.
        /// </summary>
        public bool ShowScaleMenu
        {
            get;
            set;
        }

        /// <summary>
        ///     Called when the value of the <see cref="LabelMargin"/> dependency property is changed.
        /// </summary>
        /// <param name="d">
        ///     The source object for the event.
        /// </param>
        /// <param name="eventArgs">
        ///     Event data.
        /// </param>
        private static void LabelMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var axis = (LabeledAxis)d;

            // Keeps the cached field in step with the property; the LabelMargin getter reads only
            // the field.
            axis._LabelMargin = (double)eventArgs.NewValue;
        }

        /// <summary>
        ///     Gets or sets a value that determines whether axis labels are visible.
        /// </summary>
        public bool ShowLabels
        {
            get
            {
                return _ShowLabels;
            }

            set
            {
                SetValue(ShowLabelsProperty, value);
            }
        }

        /// <summary>
        ///     Called when the value of the <see cref="ShowLabels"/> dependency property is changed.
        /// </summary>
        /// <param name="d">
        ///     The source object for the event.
        /// </param>
        /// <param name="eventArgs">
        ///     Event data.
        /// </param>
        private static void ShowLabelsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var axis = (LabeledAxis)d;

            // The labels' Visibility is bound to ShowLabels, so only the cached field needs
            // updating here.
            axis._ShowLabels = (bool)eventArgs.NewValue;

            // Quickly refreshes the axis line.
            if (axis is LinearAxis)
            {
                var linearAxis = axis as LinearAxis;

                linearAxis.Line.Invalidate();
                linearAxis.Line.UpdateLayout();
            }
        }

        /// <summary>
        ///     Gets the slider thumb that can be used to zoom in the plot to which
        ///     this axis belongs.
        /// </summary>
        public Slider Slider
        {
            get
            {
                return _Slider;
            }

            internal set
            {
                // Rules: null is rejected, setting the same instance again does nothing, and
                // replacing an existing slider throws. Each axis owns exactly one slider for its
                // lifetime.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (object.ReferenceEquals(_Slider, value))
                {
                    return;
                }

                if (_Slider != null)
                {
                    throw new InvalidOperationException();
                }

                _Slider = value;
                SetValue(SliderPropertyKey, _Slider);

                // Adds the slider as a child so it is measured and arranged with the axis;
                // InitializeSlider can then find a style resource through the element tree.
                Children.Add(_Slider);

                UpdateSliderOrientation();

                // Sets the first visibility to match ShowSlider; the two-way binding below then
                // keeps the slider's Visibility and ShowSlider in sync.
                _Slider.Visibility = (ShowSlider ? Visibility.Visible : Visibility.Collapsed);
                // MeasureSlider divides by AxisSliderScale when sizing the slider, so this
                // transform and that division must use the same constant.
                _Slider.LayoutTransform = new ScaleTransform(PlotConstants.AxisSliderScale, PlotConstants.AxisSliderScale);

                InitializeSlider();

                PlotUtilities.BindTwoWay(Slider, UIElement.VisibilityProperty, this, ShowSliderProperty.Name, new BooleanToVisibilityConverter());
            }
        }

        /// <summary>
        ///     Gets or sets a value that determines whether the scaling thumb is visible.
        /// </summary>
        public bool ShowSlider
        {
            get
            {
                return _ShowSlider;
            }

            set
            {
                SetValue(ShowSliderProperty, value);
            }
        }

        /// <summary>
        ///     Called when the value of the <see cref="ShowSlider"/> dependency property is changed.
        /// </summary>
        /// <param name="d">
        ///     The source object for the event.
        /// </param>
        /// <param name="eventArgs">
        ///     Event data.
        /// </param>
        private static void ShowSliderPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var axis = (LabeledAxis)d;

            // Cache the new value and refresh a linear axis line so its size accounts for the
            // slider being shown or hidden.
            axis._ShowSlider = (bool)eventArgs.NewValue;

            if (axis is LinearAxis)
            {
                var linearAxis = axis as LinearAxis;
                linearAxis.Line.Invalidate();
                linearAxis.Line.UpdateLayout();
            }
        }

        /// <summary>
        ///     Gets or sets the distance, in device-independent pixels, between a thumb handle
        ///     and an axis.
        /// </summary>
        /// <exception cref="ArgumentException">
        ///     The value assigned to a set operation is less than 0.
        /// </exception>
        public double SliderOffset
        {
            get
            {
                return _SliderOffset;
            }

            set
            {
                SetValue(SliderOffsetProperty, value);
            }
        }

        /// <summary>
        ///     Called when the value of the <see cref="SliderOffset"/> dependency property is changed.
        /// </summary>
        /// <param name="d">
        ///     The source object for the event.
        /// </param>
        /// <param name="eventArgs">
        ///     Event data.
        /// </param>
        private static void SliderOffsetPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var axis = (LabeledAxis)d;

            // Keeps the cached field in step with the property; ScaledSliderOffset reads it.
            axis._SliderOffset = (double)eventArgs.NewValue;
        }

        /// <summary>
        ///     Adds an axis label.
        /// </summary>
        /// <param name="value">
        ///     The label text.
        /// </param>
        /// <returns>
        ///     The axis label created.
        /// </returns>
        public PlotText AddLabel(string value)
        {
            PlotText label = AppendLabel(value);

            // Gives the new label the current rotation and scale; AppendLabel alone, as used by
            // the constructor, leaves it untransformed.
            UpdateLabelTransform();

            return label;
        }

        /// <summary>
        ///     Measures the size required to represent the axis.
        /// </summary>
        /// <param name="size">
        ///     The size, in device-independent pixels, required to represent the axis.
        /// </param>
        /// <param name="measured">
        ///     A value that indicates whether other elements, other than this element,
        ///     have been measured.
        /// </param>
        /// <remarks>
        ///     <para>
        ///         If the <paramref name="measured"/> parameter is set to <see langword="false"/>, the
        ///         maximum size of each axis label is set from the <paramref name="size"/> value.
        ///     </para>
        ///     <para>
        ///         If the <paramref name="measured"/> parameter is set to <see langword="true"/>, the
        ///         space required by the slider and the axis labels is added to the
        ///         <paramref name="size"/> value.
        ///     </para>
        /// </remarks>
        /// <returns>
        ///     The size, in device-independent pixels, required to represent the axis.
        /// </returns>
        protected virtual Size MeasureAxis(Size size, bool measured)
        {
            // Called twice per measure: first with measured false, before the base measure, to cap
            // label sizes; then with measured true, to add the slider and label space to the base
            // result.
            Size retval = size;

            if (!measured)
            {
                // During the first pass, each axis label will measure itself to determine
                // how much space is required; during this pass, the available space might
                // be infinite.
                SetMaximumLabelHeight();
                SetMaximumLabelWidth(retval);
            }
            else
            {
                // Subclasses will override MeasureAxis(size, measured) to measure additional
                // elements that are part of the layout, such as ticks et cetera.  The order
                // which the measured elements is added is important:
                // 1) other elements,
                // 2) slider, followed by
                // 3) labels.

                Size sliderSize = MeasureSlider();
                Size labelSize = MeasureLabels();

                switch (Orientation)
                {
                    case AxisOrientation.Left: // falls through
                    case AxisOrientation.Right:
                        retval.Width += sliderSize.Width + labelSize.Width;
                        retval.Height += sliderSize.Height + labelSize.Height;
                        // When a slider is shown but there is less than one pixel of label space,
                        // widen the result to a full pixel so the slider does not sit flush
                        // against the edge.
                        if (ShowSlider && labelSize.Width < 1)
                        {
                            retval.Width += 1 - labelSize.Width;
                        }

                        break;

                    case AxisOrientation.Top: // falls through
                    case AxisOrientation.Bottom:
                        retval.Width += sliderSize.Width + labelSize.Width;
                        retval.Height += sliderSize.Height + labelSize.Height;
                        // Same one-pixel minimum as for vertical axes, applied to the height.
                        if (ShowSlider && labelSize.Height < 1)
                        {
                            retval.Height += 1 - labelSize.Height;
                        }

                        break;
                }
            }

            return retval;
        }

        /// <summary>
        ///     Updates the layout transform of the axis labels.
        /// </summary>
        protected virtual void UpdateLabelTransform()
        {
            // A new group is built on every call and shared by all labels; vertical axes rotate
            // the labels by -90 degrees before scaling them.
            var transform = new TransformGroup();
            switch (Orientation)
            {
                case AxisOrientation.Left: // falls through
                case AxisOrientation.Right:
                    transform.Children.Add(new RotateTransform(-90));
                    break;
            }

            // Applied after any rotation so the labels scale along the axis as drawn.
            transform.Children.Add(new ScaleTransform(Scale, Scale));

            // Transform all labels, including labels hidden.
            foreach (PlotText label in _AxisLabels)
            {
                label.LayoutTransform = transform;
            }
        }

        /// <summary>
        ///     Initializes the slider thumb.
        /// </summary>
        protected void InitializeSlider()
        {
            // Applies the style only when the resource can be found, otherwise the slider keeps
            // its default look.
            Style sliderStyle = Slider.TryFindResource("PlotSliderStyle") as Style;
            if (sliderStyle != null)
            {
                Slider.Style = sliderStyle;
            }
        }

        /// <summary>
        ///     Notify the host surface (if exist) that the thumb slider has been dragged.
        /// </summary>
        protected virtual void BeforeStartTracking()
        {
            if (Parent == null)
            {
                return;
            }

            // Creates a new handle for each drag; AfterStopTracking hands the same instance to the
            // parent and then clears it.
            SliderHandle = new SliderThumbHandle();
            Parent.BeforeStartTracking(SliderHandle);
        }

        /// <summary>
        ///     Notify the host surface (if exist) that the thumb slider has been released.
        /// </summary>
        protected virtual void AfterStopTracking()
        {
            if (Parent != null)
            {
                // Cleared even without a parent, so the next drag delta starts a new tracking
                // session.
                Parent.AfterStopTracking(SliderHandle);
            }

            SliderHandle = null;
        }

        /// <summary>
        ///     Measures the size in layout required for this element.
        /// </summary>
        /// <param name="constraint">
        ///     A constraint Size that this element must neither exceed, nor fall below.
        /// </param>
        /// <returns>
        ///     The desired size of this element in layout.
        /// </returns>
        internal override Size MeasureOverrideInternal(Size constraint)
        {
            // The first pass caps each label's MaxWidth and MaxHeight so the base measure below
            // sees labels that are already constrained.
            MeasureAxis(constraint, false);

            Size retval = base.MeasureOverrideInternal(constraint);

            // The second pass adds the slider and label space to what the base measured.
            return MeasureAxis(retval, true);
        }

        /// <summary>
        ///     When implemented in a derived class, arranges the position of axis labels, ticks and
        ///     other elements, as well as the axis line.
        /// </summary>
        /// <param name="arrangeSize">
        ///     The final area within the parent that this element should use to arrange itself and its
        ///     children.
        /// </param>
        protected override void ArrangeAxis(Size arrangeSize)
        {
            double x1 = 0;
            double y1 = 0;
            double left = 0;
            double top = 0;
            // With a zero-width or zero-height arrange area, or with labels hidden, the margin is
            // dropped so nothing is offset.
            double labelMargin = ((!DoubleUtilities.IsZero(arrangeSize.Width) && !DoubleUtilities.IsZero(arrangeSize.Height)) && ShowLabels ?
                ScaledLabelMargin : 0);
            double sliderOffset = ((!DoubleUtilities.IsZero(arrangeSize.Width) && !DoubleUtilities.IsZero(arrangeSize.Height)) && ShowSlider ?
                ScaledSliderOffset : 0);

            switch (Orientation)
            {
                case AxisOrientation.Bottom:
                    {
                        left = Math.Min(Line.X1, Line.X2);

                        Size size = Line.DesiredSize;
                        // Bottom axis: the slider goes under the line, and the labels take the
                        // bottom MaximumLabelHeight pixels.
                        top = size.Height + sliderOffset;

                        // Position the labels.  Labels aligned with this orientation are aligned at the top.
                        ArrangeXAxisLabels(arrangeSize.Height - MaximumLabelHeight);

                        break;
                    }

                case AxisOrientation.Top:
                    {
                        left = Math.Min(Line.X1, Line.X2);
                        // Top axis: the slider starts below the labels and their margin, but at
                        // least one pixel down; the line sits at the bottom.
                        top = Math.Max(MaximumLabelHeight + labelMargin, 1);
                        y1 = arrangeSize.Height - Line.DesiredSize.Height;

                        // Position the labels.  Labels aligned with this orientation are aligned at the bottom.
                        ArrangeXAxisLabels(0);
                        break;
                    }

                case AxisOrientation.Left:
                    {
                        // Left axis: the slider starts right of the labels and their margin, but
                        // at least one pixel in; the line sits at the right edge.
                        left = Math.Max(MaximumLabelWidth + labelMargin, 1);
                        top = Math.Min(Line.Y1, Line.Y2);
                        x1 = arrangeSize.Width - Line.DesiredSize.Width;

                        // Position the labels.  Labels aligned with this orientation are aligned on the right.
                        ArrangeYAxisLabels(0);

                        break;
                    }

                case AxisOrientation.Right:
                    {
                        // Right axis: the slider goes after the line plus its offset, and the
                        // labels take the rightmost MaximumLabelWidth pixels.
                        left = Line.DesiredSize.Width + sliderOffset;
                        top = Math.Min(Line.Y1, Line.Y2);

                        // Position the labels.  Labels aligned with this orientation are aligned on the left.
                        ArrangeYAxisLabels(arrangeSize.Width - MaximumLabelWidth);

                        break;
                    }
            }

            Canvas.SetLeft(Line, x1);
            Canvas.SetTop(Line, y1);

            Canvas.SetLeft(Slider, left);
            Canvas.SetTop(Slider, top);
        }

        /// <summary>
        ///     Called when the value of the <see cref="Orientation"/> property is changed.
        /// </summary>
        protected override void OnOrientationChanged()
        {
            base.OnOrientationChanged();

            UpdateLabelTransform();
            UpdateSliderOrientation();
        }

        /// <summary>
        ///     Called when the scale of an axis is changed.
        /// </summary>
        protected override void OnScaleChanged()
        {
            base.OnScaleChanged();

            UpdateLabelTransform();
        }

        internal override void OnHitAxis(MouseButtonEventArgs e)
        {
            base.OnHitAxis(e);

            // The base handler runs first and can consume the event. Only an unhandled button
            // release with the scale menu enabled is checked against the labels.
            if (e.Handled || e.ButtonState != MouseButtonState.Released || !ShowScaleMenu)
            {
                return;
            }

            // Check to make sure we are clicking one of the axis label.
            for (int index = 0; index < _AxisLabels.Count; ++index)
            {
                // Raises a label hit with the label's index; only the first label under the mouse
                // is reported.
                if (_AxisLabels[index].IsMouseOver)
                {
                    e.Handled = true;

                    this.OnHitAxis(
                        new HitAxisRoutedEventArgs(
                            e,
                            Orientation,
                            HitAxisLocation.Label,
                            index));

                    break;
                }
            }
        }

        /// <summary>
        ///     Invalidates the appearance of the axis.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();

            foreach (PlotText label in _AxisLabels)
            {
                label.Invalidate();
            }

            // The slider is set in the constructor, so this only guards calls made while the
            // constructor is still running.
            if (Slider == null)
            {
                return;
            }

            Slider.InvalidateMeasure();
            Slider.InvalidateVisual();
        }

        internal override void CopySettingsFrom(Axis other)
        {
            base.CopySettingsFrom(other);

            var axis = other as LabeledAxis;
            if (axis == null)
            {
                return;
            }

            this.ShowLabels = axis.ShowLabels;

            // Copies Minimum and Maximum before Value, so Value is coerced into the range just
            // copied and not the old one.
            this.Slider.DataContext = axis.Slider.DataContext;
            this.Slider.Minimum = axis.Slider.Minimum;
            this.Slider.Maximum = axis.Slider.Maximum;
            this.Slider.IsDirectionReversed = axis.Slider.IsDirectionReversed;
            this.Slider.Value = axis.Slider.Value;
            this.Slider.AutoToolTipPrecision = axis.Slider.AutoToolTipPrecision;
            this.Slider.SmallChange = axis.Slider.SmallChange;
            this.Slider.LargeChange = axis.Slider.LargeChange;
            // ShowSlider is set last; the two-way visibility binding follows it.
            this.ShowSlider = axis.ShowSlider;

            // Styles are copied only for labels both axes have; surplus labels on either side are
            // left unchanged.
            for (int index = 0; index < this.Labels.Count && index < axis.Labels.Count; ++index)
            {
                PlotText destination = this.Labels[index];
                PlotText source = axis.Labels[index];

                destination.FontFamily = source.FontFamily;
                destination.FontSize = source.FontSize;
                destination.FontStretch = source.FontStretch;
                destination.FontStyle = source.FontStyle;
                destination.FontWeight = source.FontWeight;
                destination.SetForegroundColor(source.NormalForeground);
            }
        }

        /// <summary>
        ///     Adds an axis label.
        /// </summary>
        /// <param name="value">
        ///     The label text.
        /// </param>
        /// <returns>
        ///     The axis label that was added to the element.
        /// </returns>
        private PlotText AppendLabel(string value)
        {
            // Create the next label in the list of labels within the axis.
            var label = new PlotText
            {
                Text = value,
                Visibility = ShowLabels ? Visibility.Visible : Visibility.Collapsed,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextAlignment = TextAlignment.Center,
                Highlight = Highlight,
                IsRolloverEnabled = IsRolloverEnabled
            };

            // Two-way, so collapsing one label also changes ShowLabels for the whole axis.
            PlotUtilities.BindTwoWay(label, UIElement.VisibilityProperty, this, ShowLabelsProperty.Name, new BooleanToVisibilityConverter());

            PlotUtilities.BindOneWay(label, PlotText.HighlightProperty, this, Axis.HighlightProperty.Name);
            PlotUtilities.BindOneWay(label, PlotText.IsRolloverEnabledProperty, this, Axis.IsRolloverEnabledProperty.Name);

            // Size and text changes force a relayout of a linear axis line, as explained on the
            // handlers below.
            label.SizeChanged += Label_SizeChanged;
            label.TextChanged += Label_TextChanged;

            _AxisLabels.Add(label);

            Children.Add(label);

            return label;
        }

        /// <summary>
        ///     Called when the text of an axis label has changed.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     Event data.
        /// </param>
        /// <remarks>
        ///     For LinearAxis, we need to invalidate the axis line and call its
        ///     UpdateLayout method in order to get correct size of the axis label,
        ///     which only becomes available after some its template part are arranged.
        /// </remarks>
        private void Label_TextChanged(object sender, EventArgs e)
        {
            if (Line is LinearAxisLine)
            {
                Line.Invalidate();
                Line.UpdateLayout();
            }
        }

        /// <summary>
        ///     Called when the size of an axis label has changed.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     Event data.
        /// </param>
        /// <remarks>
        ///     For LinearAxis, we need to invalidate the axis line and call its
        ///     UpdateLayout method in order to get correct size of the axis label,
        ///     which only becomes available after some its template part are arranged.
        /// </remarks>
        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Line is LinearAxisLine)
            {
                Line.Invalidate();
                Line.UpdateLayout();
            }
        }

        /// <summary>
        ///     Sets the height of each axis label.
        /// </summary>
        private void SetMaximumLabelHeight()
        {
            if (!ShowLabels)
            {
                return;
            }

            double maxHeight = 0;
            foreach (PlotText label in _AxisLabels)
            {
                // Measured only once, from the first label, and then used as the height cap for
                // every label; labels with other fonts get the same cap.
                if (DoubleUtilities.IsZero(maxHeight))
                {
                    // We assume that all labels are going to have the same font properties,
                    // and therefore, can only compute the metric once.
                    Typeface typeface = new Typeface(label.FontFamily, label.FontStyle, label.FontWeight, label.FontStretch);

                    FormattedText formattedText = new FormattedText(
                        label.Text,
                        System.Globalization.CultureInfo.CurrentCulture, 
                        FlowDirection.LeftToRight, 
                        typeface, 
                        label.FontSize, 
                        label.Foreground);

                    // Allows up to MaximumLabelRows wrapped lines; for example 3 rows times 15.96
                    // gives ceil(47.88) = 48.
                    maxHeight = Math.Ceiling(PlotConstants.MaximumLabelRows * formattedText.Height);
                }

                label.MaxHeight = maxHeight;
            }
        }

        /// <summary>
        ///     Sets the width of each axis label.
        /// </summary>
        /// <param name="size">
        ///     The size, in device-independent pixels, required to
        ///     represent the axis.
        /// </param>
        private void SetMaximumLabelWidth(Size size)
        {
            if (!ShowLabels)
            {
                return;
            }

            double value;
            switch (Orientation)
            {
                case AxisOrientation.Left: // falls through
                case AxisOrientation.Right:
                    value = size.Height;
                    break;

                case AxisOrientation.Top: // falls through
                case AxisOrientation.Bottom:
                    value = size.Width;
                    break;

                case AxisOrientation.None:
                    return;

                default:
                    throw new NotSupportedException();
            }

            // If the assigned value of the size is infinity, then we treat the maximum
            // label width not to exceed the actual length of the axis.
            double max = double.IsInfinity(value) ? Math.Floor(AxisLength) : Math.Floor(value);

            double scale = Scale;

            int count = _AxisLabels.Count;
            // A single label can use the whole length, converted to unscaled units.
            if (count == 1)
            {
                _AxisLabels[0].MaxWidth = max / scale;
            }
            else
            {
                // The end labels get one share and the inner labels two shares, so the share count
                // is count + 1. For 4 labels on 300 pixels with margin 10 and scale 1: (300 - 30)
                // / 5 = 54, so the ends get 54 and the inner labels 108. Two labels split the
                // space in half. The result is clamped at 0.
                double width = Math.Max(0, (max - (LabelMargin * (count - 1))) / (scale * (count == 2 ? count : count + 1)));
                _AxisLabels[0].MaxWidth = width;
                _AxisLabels[count - 1].MaxWidth = width;

                width *= 2;
                for (int index = 1; index < count - 1; ++index)
                {
                    _AxisLabels[index].MaxWidth = width;
                }
            }
        }

        /// <summary>
        ///     Measures the size required to represent the axis labels.
        /// </summary>
        /// <returns>
        ///     The size, in device-independent pixels, required to represent the axis labels;
        ///     the reported measurement reflects the sum of this element and all of its
        ///     children.
        /// </returns>
        private Size MeasureLabels()
        {
            Size retval = new Size(0, 0);

            if (ShowLabels)
            {
                switch (Orientation)
                {
                    case AxisOrientation.None:
                        break;

                    case AxisOrientation.Left: // falls through
                    case AxisOrientation.Right:
                        // Vertical axes need label width plus margin across the axis; the labels
                        // are already rotated, so DesiredSize.Width is their thickness.
                        retval.Width += Math.Ceiling(MaximumLabelWidth + ScaledLabelMargin);
                        break;

                    case AxisOrientation.Top: // falls through
                    case AxisOrientation.Bottom:
                        retval.Height += Math.Ceiling(MaximumLabelHeight + ScaledLabelMargin);
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            return retval;
        }

        /// <summary>
        ///     Measures the size required to represent the slider and its offset.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         A copy of the slider layout transform is not required for the purpose
        ///         of calculation because VisualTreeHelper already considers this.
        ///     </para>
        /// </remarks>
        /// <returns>
        ///     The size, in device-independent pixels, required to represent the slider.
        /// </returns>
        private Size MeasureSlider()
        {
            Size retval = new Size(0, 0);

            if (ShowSlider)
            {
                double scale = PlotConstants.AxisSliderScale;

                switch (Orientation)
                {
                    case AxisOrientation.None:
                        break;

                    case AxisOrientation.Top: // falls through
                    case AxisOrientation.Bottom:
                        double width = SliderWidth;
                        if (!DoubleUtilities.IsZero(width))
                        {
                            // The slider adds one pixel along the axis for the line's end tick.
                            ++retval.Width; // space for axis line ticks

                            // Basing from net code, the slider width (height in the case of
                            // vertical sliders) is rounded as part of the layout transform
                            // when the element is measured.  We need to avoid this rounding
                            // during the measurement.
                            if (!DoubleUtilities.AreClose(width, Math.Floor(Slider.Width * scale)))
                            {
                                Slider.Width = width / scale;
                                Slider.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                            }

                            retval.Height += SliderHeight;
                        }

                        break;

                    case AxisOrientation.Left: // falls through
                    case AxisOrientation.Right:
                        double height = SliderHeight;
                        if (!DoubleUtilities.IsZero(height))
                        {
                            ++retval.Height; // space for axis line ticks

                            // Basing from net code, the slider height (width in the case of
                            // horizontal sliders) is rounded as part of the layout transform
                            // when the element is measured.  We need to avoid this rounding
                            // during the measurement.
                            if (!DoubleUtilities.AreClose(height, Math.Floor(Slider.Height * scale)))
                            {
                                Slider.Height = height / scale;
                                Slider.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                            }

                            retval.Width += SliderWidth;
                        }

                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            return retval;
        }

        /// <summary>
        ///     Positions the axis labels.
        /// </summary>
        /// <param name="y">
        ///     The vertical coordinates of the axis labels.
        /// </param>
        private void ArrangeXAxisLabels(double y)
        {
            int count = _AxisLabels.Count;
            if (count == 1)
            {
                // A single label is centred on the line.
                Canvas.SetLeft(_AxisLabels[0], 0.5 * (Line.DesiredSize.Width - _AxisLabels[0].DesiredSize.Width));
                Canvas.SetTop(_AxisLabels[0], y);
            }
            else
            {
                // Set first label
                Canvas.SetLeft(_AxisLabels[0], 0);
                Canvas.SetTop(_AxisLabels[0], y);

                // Set last label
                Canvas.SetLeft(_AxisLabels[count - 1], Line.DesiredSize.Width - _AxisLabels[count - 1].DesiredSize.Width);
                Canvas.SetTop(_AxisLabels[count - 1], y);

                // Set labels in-between
                double distance = Line.DesiredSize.Width / (count - 1);
                for (int index = 1; index < count - 1; ++index)
                {
                    // For a 300-pixel line with 4 labels the steps are 100, so label 1 is centred
                    // at 100 and label 2 at 200.
                    Canvas.SetLeft(_AxisLabels[index], (index * distance) - (0.5 * _AxisLabels[index].DesiredSize.Width));
                    Canvas.SetTop(_AxisLabels[index], y);
                }
            }
        }

        /// <summary>
        ///     Positions the axis labels.
        /// </summary>
        /// <param name="x">
        ///     The horizontal coordinates of the axis labels.
        /// </param>
        private void ArrangeYAxisLabels(double x)
        {
            int count = _AxisLabels.Count;
            if (count == 1)
            {
                Canvas.SetLeft(_AxisLabels[0], x);
                // A single label is centred on the vertical line.
                Canvas.SetTop(_AxisLabels[0], 0.5 * (Line.DesiredSize.Height - _AxisLabels[0].DesiredSize.Height));
            }
            else
            {
                Canvas.SetLeft(_AxisLabels[0], x);
                Canvas.SetTop(_AxisLabels[0], 0);

                Canvas.SetLeft(_AxisLabels[count - 1], x);
                // The last label is flush with the bottom, and the inner labels are centred at
                // even vertical steps.
                Canvas.SetTop(_AxisLabels[count - 1], Line.DesiredSize.Height - _AxisLabels[count - 1].DesiredSize.Height);

                double distance = Line.DesiredSize.Height / (count - 1);
                for (int index = 1; index < count - 1; ++index)
                {
                    Canvas.SetLeft(_AxisLabels[index], x);
                    Canvas.SetTop(_AxisLabels[index], (index * distance) - (0.5 * _AxisLabels[index].DesiredSize.Height));
                }
            }
        }

        /// <summary>
        ///     Updates the orientation of the slider thumb.
        /// </summary>
        private void UpdateSliderOrientation()
        {
            switch (Orientation)
            {
                case AxisOrientation.Left:
                    Slider.Orientation = System.Windows.Controls.Orientation.Vertical;
                    Slider.AutoToolTipPlacement = AutoToolTipPlacement.TopLeft;
                    break;

                case AxisOrientation.Right:
                    Slider.Orientation = System.Windows.Controls.Orientation.Vertical;
                    Slider.AutoToolTipPlacement = AutoToolTipPlacement.BottomRight;
                    break;

                case AxisOrientation.Bottom:
                    Slider.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    Slider.AutoToolTipPlacement = AutoToolTipPlacement.BottomRight;
                    break;

                // Top and None both use a horizontal slider with its tooltip placed above.
                default:
                    Slider.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    Slider.AutoToolTipPlacement = AutoToolTipPlacement.TopLeft;
                    break;
            }
        }

        #region Events Handlers

        protected static LabeledAxis FindSliderAxis(object sender)
        {
            var thumb = sender as Thumb;
            if (thumb != null)
            {
                // Walks from the thumb's templated parent, the slider, up the logical parents to
                // the first LabeledAxis. Thumbs that do not belong to an axis slider return null.
                for (FrameworkElement element = thumb.TemplatedParent as FrameworkElement; element != null; element = element.Parent as FrameworkElement)
                {
                    LabeledAxis labeledAxis = element as LabeledAxis;
                    if (labeledAxis != null)
                    {
                        return labeledAxis;
                    }
                }
            }

            return null;
        }

        private static void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Zero-length deltas are ignored, so a click without movement does not start tracking.
            if (DoubleUtilities.IsZero(e.HorizontalChange) && DoubleUtilities.IsZero(e.VerticalChange))
            {
                // Nothing has changed.
                return;
            }

            LabeledAxis axis = FindSliderAxis(sender);
            if (axis == null)
            {
                return;
            }

            // The first real delta of a drag starts tracking; later deltas only refresh the
            // layout.
            if (axis.SliderHandle == null)
            {
                axis.BeforeStartTracking();
            }

            axis.UpdateLayout();
        }

        private static void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            LabeledAxis axis = FindSliderAxis(sender);
            // Only drags whose start was reported get a stop report, so the parent always sees the
            // calls in pairs.
            if (axis != null && axis.SliderHandle != null)
            {
                axis.AfterStopTracking();
            }
        }

        #endregion

        #region Class Handlers

        /// <summary>
        ///     Registers the class handlers for thumb drag events.
        /// </summary>
        static LabeledAxis()
        {
            // Class handlers fire for every Thumb in the application; FindSliderAxis filters out
            // thumbs that are not in an axis slider.
            EventManager.RegisterClassHandler(
                typeof(Thumb), Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnThumbDragCompleted));

            EventManager.RegisterClassHandler(
                typeof(Thumb), Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnThumbDragDelta));
        }

        #endregion
    }
}
