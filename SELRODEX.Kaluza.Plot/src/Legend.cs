/*
 * Lays out a plot legend on a Canvas: an optional title label plus one coloured swatch and text
 * label per entry, arranged in a single column (Right) or wrapped into columns (Bottom). Entries
 * and their LegendVisual objects live in two lists kept in step by index, so insert and remove
 * always touch both at the same position. Measuring runs label, column size, column count, row
 * layout and an optional shrink-to-fit pass, and stores the results in Layout for ArrangeLegend to
 * place children from. Any entry change or list edit goes through InvalidateAllMeasures, which
 * asks the parent PlotSurface to remeasure when there is one. Clicks on entries or the title
 * bubble out as the HitLegend routed event.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using SELRODEX.Kaluza.Core;

    public partial class Legend : Canvas
    {
        #region Constructor

        /// <summary>
        /// The cached backing fields are seeded from the dependency property defaults here because
        /// WPF runs no changed callback for a default value; afterwards each callback keeps its
        /// field in step and the getters read the field.
        /// </summary>
        public Legend()
        {
            _LabelMargin = (double)GetValue(LabelMarginProperty);
            _ShowLabels = (bool)GetValue(ShowLabelsProperty);
            _LabelOrientation = (LabelOrientation)GetValue(LabelOrientationProperty);
            _Orientation = (LegendOrientation)GetValue(OrientationProperty);
            _Highlight = (bool)GetValue(HighlightProperty);
            _IsRolloverEnabled = (bool)GetValue(IsRolloverEnabledProperty);
            _Scale = (double)GetValue(ScaleProperty);
            _ShowBorder = (bool)GetValue(ShowBorderProperty);
            InitializeComponent();
            // Label can be assigned only once (its setter throws otherwise), so the title text
            // object is created here and never replaced.
            Label = new PlotText();
            _Entries = new List<LegendEntry>();
            _Visuals = new List<LegendVisual>();
            Layout = new LegendLayout();
            BoundingBox.Stroke = PlotBrushes.DefaultTitleRowFill;
            // Border visibility follows ShowBorder through a BooleanToVisibilityConverter, so
            // hiding the border collapses BoundingBox rather than removing it.
            PlotUtilities.BindTwoWay(BoundingBox, VisibilityProperty, this, ShowBorderProperty.Name, new BooleanToVisibilityConverter());
            VisualHighlight = new Rectangle() { Fill = PlotBrushes.HighlightBackground, Visibility = Visibility.Hidden };
            Children.Add(VisualHighlight);
            // Z-index -1 keeps the highlight rectangle drawn behind the swatches and labels it is
            // moved under during arrange.
            Panel.SetZIndex(VisualHighlight, -1);
        }

        public Legend(LegendOrientation orientation)
            : this()
        {
            Orientation = orientation;
        }

        #endregion

        #region General public properties

        private static readonly DependencyPropertyKey LabelPropertyKey =
            DependencyProperty.RegisterReadOnly("Label", typeof(PlotText), typeof(Legend),
                new FrameworkPropertyMetadata(default(PlotText)));

        public PlotSurface Parent
        {
            get { return _Parent; }
        }

        internal PlotType PlotType
        {
            // Falls back to PlotType.Undefined while the legend has no PlotSurface parent.
            get { return Parent == null ? PlotType.Undefined : Parent.PlotType; }
        }

        public IList<LegendEntry> Entries
        {
            // Callers get a read-only wrapper; adding or removing must go through the entry
            // methods so _Visuals stays aligned with _Entries.
            get { return _Entries.AsReadOnly(); }
        }

        internal IList<LegendVisual> Visuals
        {
            get { return _Visuals.AsReadOnly(); }
        }

        public PlotText Label
        {
            get { return _Label; }
            internal set
            {
                if (value == null) { throw new ArgumentNullException("value"); }
                // Rejects a second assignment, so the title child is added to Children exactly
                // once.
                if (_Label != null) { throw new InvalidOperationException(); }
                _Label = value;
                SetValue(LabelPropertyKey, _Label);
                Children.Add(_Label);
                // The initial visibility is set directly from ShowLabels; the binding below then
                // keeps it following later changes.
                _Label.Visibility = ShowLabels ? Visibility.Visible : Visibility.Collapsed;
                _Label.TextWrapping = TextWrapping.Wrap;
                _Label.TextTrimming = TextTrimming.CharacterEllipsis;
                _Label.TextAlignment = TextAlignment.Center;
                _Label.Highlight = false;
                _Label.IsRolloverEnabled = false;
                PlotUtilities.BindTwoWay(_Label, VisibilityProperty, this, ShowLabelsProperty.Name, new BooleanToVisibilityConverter());
                // Clicking the title raises HitLegend with location Label and index -1, see
                // LabelMouseLeftButtonUp.
                _Label.MouseLeftButtonUp += LabelMouseLeftButtonUp;
            }
        }

        public Double LabelMargin
        {
            get { return _LabelMargin; }
            set { SetValue(LabelMarginProperty, value); }
        }

        /// <summary>
        /// Shares the axis label margin property; the value is multiplied by Scale in measuring to
        /// get the pixel gap used between title, swatches, labels and rows.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
            LabeledAxis.LabelMarginProperty.AddOwner(
                typeof(Legend),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultLabelMargin,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    LabelMarginPropertyChangedCallback));

        private static void LabelMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._LabelMargin = (double)eventArgs.NewValue;
        }

        public Boolean ShowLabels
        {
            get { return _ShowLabels; }
            set { SetValue(ShowLabelsProperty, value); }
        }

        public static readonly DependencyProperty ShowLabelsProperty =
            LabeledAxis.ShowLabelsProperty.AddOwner(
                typeof(Legend),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    ShowLabelsPropertyChangedCallback));

        private static void ShowLabelsPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._ShowLabels = (bool)eventArgs.NewValue;
        }

        public LabelOrientation LabelOrientation
        {
            get { return _LabelOrientation; }
            set { SetValue(LabelOrientationProperty, value); }
        }

        public static readonly DependencyProperty LabelOrientationProperty =
            DependencyProperty.Register("LabelOrientation", typeof(LabelOrientation), typeof(Legend),
                new FrameworkPropertyMetadata(
                    LabelOrientation.Top,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    LabelOrientationPropertyChangedCallback));

        private static void LabelOrientationPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._LabelOrientation = (LabelOrientation)eventArgs.NewValue;
        }

        public LegendOrientation Orientation
        {
            get { return _Orientation; }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(LegendOrientation), typeof(Legend),
                new FrameworkPropertyMetadata(
                    LegendOrientation.Right,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    OrientationPropertyChangedCallback));

        private static void OrientationPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._Orientation = (LegendOrientation)eventArgs.NewValue;
        }

        public Boolean Highlight
        {
            get { return _Highlight; }
            set { SetValue(HighlightProperty, value); }
        }

        public static readonly DependencyProperty HighlightProperty =
            PlotControl.HighlightProperty.AddOwner(
                typeof(Legend),
                new FrameworkPropertyMetadata(
                    false,
                    HighlightPropertyChangedCallback));

        private static void HighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._Highlight = (bool)eventArgs.NewValue;
        }

        public Boolean IsRolloverEnabled
        {
            get { return _IsRolloverEnabled; }
            set { SetValue(IsRolloverEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsRolloverEnabledProperty =
            PlotControl.IsRolloverEnabledProperty.AddOwner(
                typeof(Legend),
                new FrameworkPropertyMetadata(
                    true,
                    IsRolloverEnabledPropertyChangedCallback));

        private static void IsRolloverEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._IsRolloverEnabled = (bool)eventArgs.NewValue;
        }

        public Double Scale
        {
            get { return _Scale; }
            set { SetValue(ScaleProperty, value); }
        }

        public static readonly DependencyProperty ScaleProperty =
            PlotControl.ScaleProperty.AddOwner(
                typeof(Legend),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultScale,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                    ScalePropertyChangedCallback));

        private static void ScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._Scale = (double)eventArgs.NewValue;
            // One ScaleTransform is shared by the title and every swatch and label, so their
            // DesiredSize already includes the scale; measuring divides by Layout.Scale wherever
            // it sets sizes in untransformed units.
            ScaleTransform scaleTransform = new ScaleTransform(element.Scale, element.Scale);
            // The constructor creates the title before any Scale change can happen, so _Label is
            // set whenever this callback runs.
            element._Label.LayoutTransform = scaleTransform;
            foreach (LegendVisual visual in element._Visuals)
            {
                visual.Label.LayoutTransform = scaleTransform;
                visual.Color.LayoutTransform = scaleTransform;
            }
        }

        public Boolean ShowBorder
        {
            get { return _ShowBorder; }
            set { SetValue(ShowBorderProperty, value); }
        }

        public static readonly DependencyProperty ShowBorderProperty =
            PlotControl.ShowBorderProperty.AddOwner(
                typeof(Legend),
                new FrameworkPropertyMetadata(
                    true,
                    ShowBorderPropertyChangedCallback));

        private static void ShowBorderPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            element._ShowBorder = (bool)eventArgs.NewValue;
        }

        #endregion

        #region Text public properties

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Legend),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultFontFamily,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Legend),
                new FrameworkPropertyMetadata(
                    FontStyles.Normal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Legend),
                new FrameworkPropertyMetadata(
                    FontWeights.Normal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        public static readonly DependencyProperty FontStretchProperty =
            DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(Legend),
                new FrameworkPropertyMetadata(
                    FontStretches.Normal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public Double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(Legend),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultFontSize,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure |FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Legend),
                new FrameworkPropertyMetadata(
                    PlotBrushes.WindowText,
                    ForegroundPropertyChangedCallback));

        private static void ForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            Legend element = (Legend)d;
            // Pushes the new brush to each entry label and then redraws; the brush is read back
            // through the property, which already holds the new value here.
            Brush brush = element.Foreground;
            foreach (LegendVisual visual in element._Visuals)
            {
                visual.Label.SetForegroundColor(brush);
            }
            element.InvalidateVisual();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Prefers a full remeasure of the parent surface, since a legend size change alters the
        /// space left for the plot; without a parent only this legend is invalidated.
        /// </summary>
        public void InvalidateAllMeasures()
        {
            if (Parent != null)
            {
                Parent.InvalidateAllMeasures();
            }
            else
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Invalidates this canvas, the title, every entry visual and the highlight rectangle, so
        /// all cached sizes are recomputed on the next layout pass.
        /// </summary>
        public void Invalidate()
        {
            InvalidateMeasure();
            InvalidateVisual();
            _Label.Invalidate();
            foreach (LegendVisual visual in _Visuals)
            {
                visual.Invalidate();
            }
            VisualHighlight.InvalidateMeasure();
            VisualHighlight.InvalidateVisual();
        }

        public LegendEntry AddEntry()
        {
            // Appending is an insert at the current count, so entries and visuals stay at matching
            // positions.
            return InsertEntry(_Entries.Count);
        }

        public LegendEntry AddEntry(string label, Brush fill)
        {
            return InsertEntry(_Entries.Count, label, fill);
        }

        public LegendEntry InsertEntry(int index)
        {
            return InsertEntry(index, new LegendEntry());
        }

        public LegendEntry InsertEntry(int index, string label, Brush fill)
        {
            return InsertEntry(index, new LegendEntry(label, fill));
        }

        public void RemoveEntry(LegendEntry entry)
        {
            // An entry not in the list gives index -1, which the List indexer below rejects with
            // ArgumentOutOfRangeException.
            RemoveEntry(_Entries.IndexOf(entry));
        }

        public void RemoveEntry(int index)
        {
            LegendEntry entry = _Entries[index];
            _Entries.RemoveAt(index);
            // Unsubscribing stops a removed entry from triggering remeasures of this legend.
            entry.Changed -= LegendEntryChanged;
            LegendVisual visual = _Visuals[index];
            _Visuals.RemoveAt(index);
            // The visual at the same index belongs to the removed entry, because insert and remove
            // always change both lists at one position.
            visual.Clear();
            InvalidateAllMeasures();
        }

        #endregion

        #region Base class overrides

        protected override Size MeasureOverride(Size constraint)
        {
            Size availableSize = MeasureLegend(constraint);
            // MeasureLegend can report more than was offered, for example a column wider than the
            // constraint; the result is clamped so the legend never asks for more than its
            // constraint, and BoundingBox is sized to the clamped area.
            if (availableSize.Width > constraint.Width) { availableSize.Width = constraint.Width; }
            if (availableSize.Height > constraint.Height) { availableSize.Height = constraint.Height; }
            BoundingBox.Width = availableSize.Width;
            BoundingBox.Height = availableSize.Height;
            BoundingBox.Measure(availableSize);
            return availableSize;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            ArrangeLegend();
            return base.ArrangeOverride(arrangeSize);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // FrameworkElement.Parent is cast with as, so any parent that is not a PlotSurface
            // leaves _Parent null and makes InvalidateAllMeasures fall back to local invalidation.
            _Parent = base.Parent as PlotSurface;
            base.OnVisualParentChanged(oldParent);
        }

        #endregion

        #region Measurement

        private Size MeasureLegend(Size constraint)
        {
            // Parent must be set before measuring because its Scale is read here; assigning Scale
            // fires the changed callback that applies the ScaleTransform to all children before
            // they are measured.
            Scale = Parent.Scale;
            Layout.Scale = Scale;
            Layout.Margin = LabelMargin * Layout.Scale;
            // Bottom legends let a label wrap to PlotConstants.MaximumLabelRows lines, while Right
            // legends keep every label to one line.
            Layout.MaxLabelRows = Orientation == LegendOrientation.Bottom ? PlotConstants.MaximumLabelRows : 1;
            MeasureLegendLabel(constraint);
            MeasureLegendVisuals(constraint);
            // Shrinking to fit only makes sense against a finite height; an infinite constraint
            // keeps the natural size.
            if (!double.IsInfinity(constraint.Height))
            {
                AdjustLegendMeasureToFitConstraint(constraint);
            }
            // Width is the wider of the entry grid and the title; height stacks title and grid.
            return new Size(Math.Max(Layout.Width, Layout.LabelSize.Width), Layout.LabelSize.Height + Layout.Height);
        }

        private void MeasureLegendLabel(Size constraint)
        {
            // The title is measured even when hidden, but its size only counts when ShowLabels is
            // on and it has text; otherwise LabelSize stays 0 by 0.
            _Label.Measure(constraint);
            Size labelSize = new Size();
            if (ShowLabels && !string.IsNullOrEmpty(_Label.Text))
            {
                Size size = _Label.DesiredSize;
                // One margin is added to the height and one on each side of the width, matching
                // ArrangeLegend, which places the title one margin from the top.
                labelSize.Height = size.Height + Layout.Margin;
                labelSize.Width = Layout.Margin + _Label.DesiredSize.Width + Layout.Margin;
            }
            Layout.LabelSize = labelSize;
        }

        private void MeasureLegendVisuals(Size constraint)
        {
            if (_Visuals.Count == 0)
            {
                // With no entries the grid collapses to a single margin of height, so
                // Layout.Height is never zero and RowCount needs no division by a zero column
                // count.
                Layout.ColumnSize = new Size();
                Layout.ColumnCount = 0;
                Layout.RowCount = 0;
                Layout.Height = Layout.Margin;
                return;
            }
            MeasureLegendLayoutColumnSize(constraint);
            MeasureLegendColumnLayout(constraint);
            // Integer ceiling division: 5 visuals in 2 columns give (5 + 1) / 2 = 3 rows.
            Layout.RowCount = ((_Visuals.Count + (Layout.ColumnCount - 1)) / Layout.ColumnCount);
            MeasureLegendRowLayout();
        }

        private void MeasureLegendLayoutColumnSize(Size constraint)
        {
            Size columnSize = new Size();
            // Three margins are reserved: before the swatch, between swatch and label, and after
            // the label; a constraint width of 300 with margin 5 leaves 285, never less than 0.
            double maxWidth = Math.Max((constraint.Width - Layout.Margin - Layout.Margin - Layout.Margin), 0);
            foreach (LegendVisual visual in _Visuals)
            {
                // The first label is measured without limits to get one text line's height, which
                // becomes both the swatch side and the row unit; if that height comes out 0, the
                // next visual tries again.
                if (columnSize.Height.IsZero())
                {
                    visual.Label.MaxWidth = double.PositiveInfinity;
                    visual.Label.MaxHeight = double.PositiveInfinity;
                    visual.Label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    Size size1 = visual.Label.DesiredSize;
                    columnSize.Height = size1.Height;
                }
                // The swatch width (equal to the line height) is taken out of the space left for
                // text, then divided by Scale because MaxWidth applies before the LayoutTransform:
                // 285 minus a 20 line height at scale 1 leaves 265.
                visual.Label.MaxWidth = Math.Max((maxWidth - columnSize.Height) / Layout.Scale, 0);
                // Caps wrapping at MaxLabelRows lines, again in untransformed units.
                visual.Label.MaxHeight = Layout.MaxLabelRows * columnSize.Height / Layout.Scale;

                visual.Label.Measure(constraint);
                double size = columnSize.Height / Layout.Scale;
                visual.Color.Width = size;
                visual.Color.Height = size;
                visual.Color.Measure(constraint);
                // Column width is the widest swatch + margin + label over all entries, so every
                // column in the grid has the same width.
                columnSize.Width = Math.Max(columnSize.Width, columnSize.Height + Layout.Margin + visual.Label.DesiredSize.Width);
            }
            Layout.ColumnSize = columnSize;
            // The highlight covers the label plus half a margin before and a full margin after:
            // line height 20, margin 4 and label 60 give a column of 84 and a highlight width of
            // 84 + 2 - 20 = 66.
            VisualHighlight.Width = (columnSize.Width + (0.5 * Layout.Margin)) - columnSize.Height;
            VisualHighlight.Height = columnSize.Height + Layout.Margin;
            VisualHighlight.Measure(constraint);
        }

        private void MeasureLegendColumnLayout(Size constraint)
        {
            switch (Orientation)
            {
                case LegendOrientation.Bottom:
                    // Each column takes its width plus one margin; width 400, margin 5 and column
                    // width 95 give d = 100 and floor(395 / 100) = 3 columns, capped by the entry
                    // count.
                    double d = Layout.ColumnSize.Width + Layout.Margin;
                    // Taking the max with d before dividing means a constraint narrower than one
                    // column still yields one column, not zero.
                    Layout.ColumnCount = Math.Min((int)Math.Floor(Math.Max(constraint.Width - Layout.Margin, d) / d), _Visuals.Count);
                    break;
                case LegendOrientation.Right:
                    Layout.ColumnCount = 1;
                    break;
                default:
                    // Only Bottom and Right orientations have a layout; any other value fails
                    // measuring.
                    throw new NotSupportedException();
            }
        }

        private void MeasureLegendRowLayout()
        {
            double height = 0;
            // Each row is as tall as its tallest label plus one margin; rows of 20 and 30 with
            // margin 5 give 20 + 5 + 30 + 5, and the extra leading margin makes 65.
            for (int i = 0, row = 0; row < Layout.RowCount && i < _Visuals.Count; row++)
            {
                double rowHeight = 0;
                for (int column = 0; column < Layout.ColumnCount && i < _Visuals.Count; column++)
                {
                    rowHeight = Math.Max(rowHeight, _Visuals[i++].Label.DesiredSize.Height);
                }
                height += rowHeight + Layout.Margin;
            }
            Layout.Height = height + Layout.Margin;
        }

        private void AdjustLegendMeasureToFitConstraint(Size constraint)
        {
            // A zero height constraint is left alone rather than scaled to nothing.
            if (constraint.Height.IsZero()) { return; }
            int labelRow = Layout.MaxLabelRows;
            // First tries trading wrapped lines for height: each pass lowers the allowed line
            // count by one and caps only labels taller than that.
            while (Layout.LabelSize.Height + Layout.Height > constraint.Height && labelRow > 1)
            {
                // The cap is in untransformed units, like MaxHeight in
                // MeasureLegendLayoutColumnSize.
                double labelHeight = (--labelRow * Layout.ColumnSize.Height / Layout.Scale);
                int visualIndex = _Visuals.Count;
                // Labels are shortened from the last entry backwards, and the pass stops as soon
                // as the recomputed rows fit, so earlier entries keep more of their text.
                while (visualIndex-- > 0)
                {
                    LegendVisual visual = _Visuals[visualIndex];
                    Size size = visual.Label.DesiredSize;
                    if (size.Height > labelHeight)
                    {
                        visual.Label.MaxHeight = labelHeight;
                        visual.Label.Measure(constraint);
                        MeasureLegendRowLayout();
                        Size size1 = Layout.LabelSize;
                        if ((size1.Height + Layout.Height) <= constraint.Height) { break; }
                    }
                }
            }
            // If line trimming is not enough, everything is scaled down by the ratio needed:
            // content of 200 against a height of 150 multiplies Scale by 0.75, and the legend is
            // remeasured with single-line labels.
            if ((Layout.LabelSize.Height + Layout.Height) > constraint.Height)
            {
                // Setting Scale fires its changed callback, so the new ScaleTransform is on all
                // children before they are remeasured.
                Scale *= constraint.Height / (Layout.LabelSize.Height + Layout.Height);
                Layout.Scale = Scale;
                Layout.Margin = LabelMargin * Layout.Scale;
                Layout.MaxLabelRows = 1;
                MeasureLegendLabel(constraint);
                MeasureLegendVisuals(constraint);
            }
        }

        #endregion

        #region Arrangement

        private void ArrangeLegend()
        {
            double top = 0;
            if (ShowLabels && !String.IsNullOrEmpty(_Label.Text))
            {
                // The title is centred horizontally within the legend's desired width.
                Canvas.SetLeft(_Label, 0.5 * (DesiredSize.Width - _Label.DesiredSize.Width));
                switch (LabelOrientation)
                {
                    case LabelOrientation.Top:
                        Canvas.SetTop(_Label, Layout.Margin);
                        Size size = Layout.LabelSize;
                        // A top title pushes the grid down by the title's height plus its margin.
                        top = size.Height;
                        break;
                    case LabelOrientation.Bottom:
                        // A bottom title sits right under the grid, whose Layout.Height already
                        // ends with a margin.
                        Canvas.SetTop(_Label, Layout.Height);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            bool didHighlight = false;
            if (_Visuals.Count > 0)
            {
                int visualIndex = 0;
                top += Layout.Margin;
                for (int row = 0; row < Layout.RowCount && visualIndex < _Visuals.Count; row++)
                {
                    int visualBase = visualIndex;
                    double rowHeight = 0;
                    // A first pass over the row finds its tallest label so the second pass can
                    // centre each label vertically in that height.
                    for (int column = 0; column < Layout.ColumnCount && visualIndex < _Visuals.Count; column++)
                    {
                        rowHeight = Math.Max(rowHeight, _Visuals[visualIndex++].Label.DesiredSize.Height);
                    }
                    double left = Layout.Margin;
                    for (int column = 0; column < Layout.ColumnCount && visualBase < _Visuals.Count; visualBase++, column++)
                    {
                        LegendVisual visual = _Visuals[visualBase];
                        // Swatches are pinned to the row top while labels are centred, so a
                        // wrapped label grows around the swatch's row line.
                        double colorLeft = left, colorTop = top;
                        Canvas.SetLeft(visual.Color, colorLeft);
                        Canvas.SetTop(visual.Color, colorTop);
                        double labelLeft = left + visual.Color.DesiredSize.Width + Layout.Margin;
                        double labelTop = top + (0.5 * (rowHeight - visual.Label.DesiredSize.Height));
                        Canvas.SetLeft(visual.Label, labelLeft);
                        Canvas.SetTop(visual.Label, labelTop);
                        // There is a single highlight rectangle, so when several entries have
                        // Highlight set, the last one arranged wins.
                        if (_Entries[visualBase].Highlight)
                        {
                            Canvas.SetLeft(VisualHighlight, labelLeft - (0.5 * Layout.Margin));
                            Canvas.SetTop(VisualHighlight, top - (0.5 * Layout.Margin));
                            VisualHighlight.Visibility = Visibility.Visible;
                            didHighlight = true;
                        }
                        // Columns advance by the shared column width plus a margin, the same step
                        // used to count columns in MeasureLegendColumnLayout.
                        left += Layout.ColumnSize.Width + Layout.Margin;
                    }
                    top += rowHeight + Layout.Margin;
                }
            }
            // With no highlighted entry the rectangle is hidden, not collapsed, so its measured
            // size stays in place for the next highlight.
            if (!didHighlight)
            {
                VisualHighlight.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Entry methods

        private LegendEntry InsertEntry(int index, LegendEntry entry)
        {
            // List.Insert validates the index first, so an out-of-range index throws before the
            // entry is subscribed or a visual is created.
            _Entries.Insert(index, entry);
            entry.Changed += LegendEntryChanged;
            // The visual is created with this legend and the entry and inserted at the same index,
            // keeping the two lists aligned.
            LegendVisual visual = new LegendVisual(this, entry);
            _Visuals.Insert(index, visual);
            InvalidateAllMeasures();
            return entry;
        }

        #endregion

        #region Events

        public event EventHandler<HitLegendRoutedEventArgs> HitLegend
        {
            add { AddHandler(HitLegendEvent, value); }
            remove { RemoveHandler(HitLegendEvent, value); }
        }

        /// <summary>
        /// Bubbling lets a PlotSurface or any ancestor handle clicks on legend entries and the
        /// title.
        /// </summary>
        public static readonly RoutedEvent HitLegendEvent = EventManager.RegisterRoutedEvent(
            name: "HitLegend",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(EventHandler<HitLegendRoutedEventArgs>),
            ownerType: typeof(Legend));

        protected virtual void OnHitLegend(HitLegendRoutedEventArgs e)
        {
            RaiseEvent(e);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Turns a mouse event from an entry visual into HitLegend with the visual's position; a
        /// visual no longer in the list is ignored and the mouse event is left unhandled.
        /// </summary>
        internal void OnHitLegend(object sender, MouseButtonEventArgs e, LegendVisual visual, HitLegendLocation location)
        {
            if (e == null) { throw new ArgumentNullException("e"); }
            int index = _Visuals.IndexOf(visual);
            if (index < 0) { return; }
            // The mouse event is marked handled before raising HitLegend, so it does not also
            // bubble as a plain click.
            e.Handled = true;
            OnHitLegend(new HitLegendRoutedEventArgs(sender, e, location, index));
        }

        private void LegendEntryChanged(object sender, EventArgs e)
        {
            // Any entry change, such as new text or fill, can alter sizes, so the whole plot is
            // remeasured.
            InvalidateAllMeasures();
        }

        private void LabelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Index -1 marks a title click, as opposed to an entry position.
            OnHitLegend(new HitLegendRoutedEventArgs(sender, e, HitLegendLocation.Label, -1));
        }

        #endregion

        #region Fields

        private PlotSurface _Parent;
        private PlotText _Label;
        /// <summary>
        /// _Entries and _Visuals are parallel lists: position i in one always belongs to position i
        /// in the other.
        /// </summary>
        private readonly List<LegendEntry> _Entries;
        private readonly List<LegendVisual> _Visuals;

        /// <summary>
        /// Holds the sizes, counts, scale and margin from the last measure pass; ArrangeLegend
        /// reads them, so arrange relies on measure having run first.
        /// </summary>
        private readonly LegendLayout Layout;

        /// <summary>
        /// Each cached field below mirrors a dependency property and is written only by the
        /// constructor and that property's changed callback.
        /// </summary>
        private Double _LabelMargin;

        private Boolean _ShowLabels;
        private LabelOrientation _LabelOrientation;
        private LegendOrientation _Orientation;
        private Boolean _Highlight;
        private Boolean _IsRolloverEnabled;
        private Double _Scale;
        private bool _ShowBorder;

        /// <summary>
        /// One rectangle shared by all entries, moved under whichever highlighted entry is
        /// arranged.
        /// </summary>
        private readonly Rectangle VisualHighlight;

        #endregion
    }
}
