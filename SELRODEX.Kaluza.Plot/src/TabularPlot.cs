/*
 * Base plot that lays out and draws a table of text rows, and keeps most of its styling dependency
 * properties in plain fields. Change callbacks refresh those fields; typeface, size, foreground
 * and error-highlight changes also clear formatting, which by default invalidates all measures.
 * Measuring passes scaled font size and margins to a TabularLayout, sets the row height from a
 * sample string and lets subclasses measure. It then widens MeasuredSize, or marks the axis ragged
 * when content is taller than a finite constraint. Drawing paints alternating row bands and then
 * subclass content, and DrawContentValue trims overlong text and records tooltip spots.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>表格類型圖基底類別。</summary>
    public class TabularPlot : ComputedPlot {
        #region Construction
        /// <summary>
        /// Builds the plot on a Grid with a gate layer, and resets the parent control's scale to
        /// the default when that control auto-scales.
        /// </summary>
        protected static void ConstructTabularPlot(PlotSurface plotSurface, TabularPlot plotLayer) {
            plotSurface.ConstructPlot(new Grid(), plotLayer, new GateLayer());
            PlotControl parent = plotSurface.Parent;
            if (parent != null && parent.AutoScale)
                parent.Scale = PlotConstants.DefaultScale;
        }

        /// <summary>初始化表格類型圖的座標軸。</summary>
        internal override void InitializeAxes() {
            base.InitializeAxes();
            // The XAxis setter writes Parent.XAxis1, so Parent must already be set when this runs.
            XAxis = new RaggedAxis();
            // The other three axes are plain labeled axes set on the parent directly.
            Parent.YAxis1 = new SimpleLabeledAxis();
            Parent.XAxis2 = new SimpleLabeledAxis();
            Parent.YAxis2 = new SimpleLabeledAxis();
            Panel.SetZIndex(XAxis, PlotConstants.RaggedAxisZIndex);
            // The table shows no legend.
            Parent.Legend = null;
        }

        protected TabularPlot() {
            // Fields are seeded from the property defaults because change callbacks run only on
            // later changes; the getters read these fields, not GetValue.
            _EvenRowBackground = (Brush)GetValue(EvenRowBackgroundProperty);
            _OddRowBackground = (Brush)GetValue(OddRowBackgroundProperty);
            _Foreground = (Brush)GetValue(ForegroundProperty);
            _FontSize = (double)GetValue(FontSizeProperty);
            _ErrorHighlight = (Brush)GetValue(ErrorHighlightProperty);
            _ColumnMargin = (double)GetValue(ColumnMarginProperty);
            _MinColumnWidth = (double)GetValue(MinColumnWidthProperty);
            _RowMargin = (double)GetValue(RowMarginProperty);
            // Both helpers are built with this plot; Layout is used by every measure and draw step
            // below.
            Layout = new TabularLayout(this);
            ToolTipMonitor = new ToolTipMonitor(this);
        }
        #endregion

        #region Properties
        internal RaggedAxis XAxis {
            get {
                // Null when there is no parent or when the parent's first X axis is not a
                // RaggedAxis.
                return Parent == null ? null : (Parent.XAxis1 as RaggedAxis);
            }
            set {
                Parent.XAxis1 = value;
            }
        }

        public bool IsRagged {
            get {
                RaggedAxis xAxis = XAxis;
                // The flag lives on the axis line, so it reads false when there is no ragged axis,
                // and a set is dropped in that case.
                return xAxis == null ? false : xAxis.Line.Ragged;
            }
            private set {
                RaggedAxis xAxis = XAxis;
                if (xAxis != null)
                    xAxis.Line.Ragged = value;
            }
        }

        internal TabularLayout Layout { get; private set; }

        internal Typeface DataTypeface {
            get {
                // Built on first read from the four font properties and cached until
                // TypefacePropertyChangedCallback clears it.
                return _DataTypeface ?? (_DataTypeface = new Typeface(FontFamily,
                                                                      FontStyle,
                                                                      FontWeight,
                                                                      FontStretch));
            }
        }

        internal Typeface HeaderTypeface {
            get {
                // Same as DataTypeface except the weight is always bold.
                return _HeaderTypeface ?? (_HeaderTypeface = new Typeface(FontFamily,
                                                                          FontStyle,
                                                                          FontWeights.Bold,
                                                                          FontStretch));
            }
        }

        internal ToolTipMonitor ToolTipMonitor { get; private set; }
        #endregion

        #region Backgrounds
        /// <summary>偶數表格列的背景色刷。</summary>
        public static readonly DependencyProperty EvenRowBackgroundProperty =
            DependencyProperty.Register("EvenRowBackground",
                                        typeof(Brush),
                                        typeof(TabularPlot),
                                        new FrameworkPropertyMetadata(PlotBrushes.WindowBackground,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      EvenRowBackgroundPropertyChangedCallback));
        public Brush EvenRowBackground {
            get {
                // The getter returns the field kept current by the change callback, not GetValue.
                return _EvenRowBackground;
            }
            set {
                SetValue(EvenRowBackgroundProperty, value);
            }
        }
        private Brush _EvenRowBackground;

        private static void EvenRowBackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            // Only the cached brush is refreshed; row colours do not change any size, so
            // formatting is not cleared.
            tabularPlot._EvenRowBackground = (Brush)eventArgs.NewValue;
        }

        /// <summary>奇數表格列的背景色刷。</summary>
        public static readonly DependencyProperty OddRowBackgroundProperty =
            DependencyProperty.Register("OddRowBackground",
                                        typeof(Brush),
                                        typeof(TabularPlot),
                                        new FrameworkPropertyMetadata(PlotBrushes.DefaultOddRowBackground,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OddRowBackgroundPropertyChangedCallback));
        public Brush OddRowBackground {
            get {
                return _OddRowBackground;
            }
            set {
                SetValue(OddRowBackgroundProperty, value);
            }
        }
        private Brush _OddRowBackground;

        private static void OddRowBackgroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            tabularPlot._OddRowBackground = (Brush)eventArgs.NewValue;
        }
        #endregion

        #region Font-Related
        /// <summary>展示文字的字型名稱。</summary>
        public static readonly DependencyProperty FontFamilyProperty =
            TextElement.FontFamilyProperty.AddOwner(typeof(TabularPlot),
                                                    new FrameworkPropertyMetadata(TypefacePropertyChangedCallback));
        /// <summary>
        /// Unlike the other styling properties, the four typeface properties have no field of their
        /// own and are read through GetValue; the cache built from them is the pair of typefaces.
        /// </summary>
        public FontFamily FontFamily {
            get {
                return (FontFamily)GetValue(FontFamilyProperty);
            }
            set {
                SetValue(FontFamilyProperty, value);
            }
        }

        /// <summary>展示文字的字體樣式資料。</summary>
        public static readonly DependencyProperty FontStyleProperty =
            TextElement.FontStyleProperty.AddOwner(typeof(TabularPlot),
                                                   new FrameworkPropertyMetadata(TypefacePropertyChangedCallback));
        public FontStyle FontStyle {
            get {
                return (FontStyle)GetValue(FontStyleProperty);
            }
            set {
                SetValue(FontStyleProperty, value);
            }
        }

        /// <summary>展示文字的粗細資料。</summary>
        public static readonly DependencyProperty FontWeightProperty =
            TextElement.FontWeightProperty.AddOwner(typeof(TabularPlot),
                                                    new FrameworkPropertyMetadata(TypefacePropertyChangedCallback));
        public FontWeight FontWeight {
            get {
                return (FontWeight)GetValue(FontWeightProperty);
            }
            set {
                SetValue(FontWeightProperty, value);
            }
        }

        /// <summary>展示文字的寬度資料。</summary>
        public static readonly DependencyProperty FontStretchProperty =
            TextElement.FontStretchProperty.AddOwner(typeof(TabularPlot),
                                                     new FrameworkPropertyMetadata(TypefacePropertyChangedCallback));
        public FontStretch FontStretch {
            get {
                return (FontStretch)GetValue(FontStretchProperty);
            }
            set {
                SetValue(FontStretchProperty, value);
            }
        }

        private static void TypefacePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            // Dropping both typefaces makes the next DataTypeface or HeaderTypeface read rebuild
            // them from the new font values; ClearFormatting then requests a remeasure.
            tabularPlot._DataTypeface = null;
            tabularPlot._HeaderTypeface = null;
            tabularPlot.ClearFormatting();
        }

        /// <summary>展示文字的字號。</summary>
        public static readonly DependencyProperty FontSizeProperty =
            TextElement.FontSizeProperty.AddOwner(typeof(TabularPlot),
                                                  new FrameworkPropertyMetadata(FontSizePropertyChangedCallback));
        public double FontSize {
            get {
                // The size is cached in _FontSize and kept current by its callback.
                return _FontSize;
            }
            set {
                SetValue(FontSizeProperty, value);
            }
        }

        private static void FontSizePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            tabularPlot._FontSize = (double)eventArgs.NewValue;
            // A size change alters row height and text widths, so formatting is cleared as well as
            // the cache updated.
            tabularPlot.ClearFormatting();
        }

        /// <summary>展示文字的前景刷。</summary>
        public static readonly DependencyProperty ForegroundProperty =
            TextElement.ForegroundProperty.AddOwner(typeof(TabularPlot),
                                                    new FrameworkPropertyMetadata(PlotBrushes.WindowText,
                                                                                  ForegroundPropertyChangedCallback));
        public Brush Foreground {
            get {
                return _Foreground;
            }
            set {
                SetValue(ForegroundProperty, value);
            }
        }
        private Brush _Foreground;

        private static void ForegroundPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            tabularPlot._Foreground = (Brush)eventArgs.NewValue;
            tabularPlot.ClearFormatting();
        }

        /// <summary>強調錯誤字串所使用的前景刷。</summary>
        public static readonly DependencyProperty ErrorHighlightProperty =
            PlotText.ErrorHighlightProperty.AddOwner(typeof(TabularPlot),
                                                     new FrameworkPropertyMetadata(PlotBrushes.DefaultErrorHighlight,
                                                                                   FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                   ErrorHighlightPropertyChangedCallback));
        public Brush ErrorHighlight {
            get {
                return _ErrorHighlight;
            }
            set {
                SetValue(ErrorHighlightProperty, value);
            }
        }

        private static void ErrorHighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            tabularPlot._ErrorHighlight = (Brush)eventArgs.NewValue;
            // ClearFormatting is virtual, so a subclass override can drop anything it built with
            // the old brush.
            tabularPlot.ClearFormatting();
        }

        /// <summary>每一個表格欄位的預設外框寬度。</summary>
        public static readonly DependencyProperty ColumnMarginProperty =
            StatisticsPlot.ColumnMarginProperty.AddOwner(typeof(TabularPlot),
                                                         new FrameworkPropertyMetadata(PlotConstants.DefaultColumnMargin,
                                                                                       ColumnMarginPropertyChangedCallback));
        public double ColumnMargin {
            get {
                return _ColumnMargin;
            }
            set {
                SetValue(ColumnMarginProperty, value);
            }
        }
        private double _ColumnMargin;

        private static void ColumnMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            // Margin and minimum-width changes only refresh the cache; this callback requests no
            // remeasure.
            tabularPlot._ColumnMargin = (double)eventArgs.NewValue;
        }

        /// <summary>表格欄位的最小寬度。</summary>
        public static readonly DependencyProperty MinColumnWidthProperty =
            StatisticsPlot.MinColumnWidthProperty.AddOwner(typeof(TabularPlot),
                                                           new FrameworkPropertyMetadata(PlotConstants.DefaultMinColumnWidth,
                                                                                         MinColumnWidthPropertyChangedCallback));
        public double MinColumnWidth {
            get {
                return _MinColumnWidth;
            }
            set {
                SetValue(MinColumnWidthProperty, value);
            }
        }
        private double _MinColumnWidth;

        private static void MinColumnWidthPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            tabularPlot._MinColumnWidth = (double)eventArgs.NewValue;
        }

        /// <summary>表格列的外部空白寬度。</summary>
        public static readonly DependencyProperty RowMarginProperty =
            StatisticsPlot.RowMarginProperty.AddOwner(typeof(TabularPlot),
                                                      new FrameworkPropertyMetadata(PlotConstants.DefaultRowMargin,
                                                                                    RowMarginPropertyChangedCallback));
        public double RowMargin {
            get {
                return _RowMargin;
            }
            set {
                SetValue(RowMarginProperty, value);
            }
        }
        private double _RowMargin;

        private static void RowMarginPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
            TabularPlot tabularPlot = (TabularPlot)d;
            tabularPlot._RowMargin = (double)eventArgs.NewValue;
        }
        #endregion

        #region Drawing and Size
        private Typeface _DataTypeface;
        private Typeface _HeaderTypeface;
        private double _FontSize;
        private Brush _ErrorHighlight;

        /// <summary>
        /// Subclass hook, called during measuring after Layout's scaled sizes and RowHeight are
        /// set; Layout.MeasureSize is read right after it returns.
        /// </summary>
        protected virtual void MeasureLayout(Size availableSize) {
        }

        protected virtual void DrawContent(DrawingContext dc) {
            // Clears the previous draw's tooltip spots; an override that skips this base call
            // keeps stale spots, because DrawContentValue adds to the same list.
            ToolTipMonitor.Locations.Clear();
        }

        protected virtual void ClearFormatting() {
            // The default response to any formatting change is a full remeasure.
            InvalidateAllMeasures();
        }

        internal override bool IsContentSizeVariable {
            get {
                return true;
            }
        }

        internal override Size MeasureOverrideInternal(Size constraint) {
            // Runs the base class's measure first; the constraint itself is passed on unchanged.
            constraint = PlotLayerOverrideInternal(constraint);
            // Layout works in scaled units: for example, FontSize 12 at Scale 1.5 gives a layout
            // font size of 18; the margins below scale the same way.
            Layout.FontSize = FontSize * Scale;
            Layout.ColumnMargin = ColumnMargin * Scale;
            Layout.MinColumnWidth = MinColumnWidth * Scale;
            Layout.RowMargin = RowMargin * Scale;
            // AxisMargin is not scaled; it is the stroke-thickness constant, used as the top and
            // left inset in DrawBackground.
            Layout.AxisMargin = PlotConstants.DefaultStrokeThickness;
            // RowHeight is set before the subclass hook runs, so MeasureLayout can rely on it.
            MeasureLayoutRowHeight();
            MeasureLayout(constraint);
            double measureWidth = Layout.MeasureSize.Width;
            // Width grows only when unconstrained: a base width of 200, content of 350 and an
            // infinite constraint give 350, while a finite constraint keeps 200.
            if (MeasuredSize.Width < measureWidth && Double.IsInfinity(constraint.Width))
                MeasuredSize = new Size(measureWidth, MeasuredSize.Height);

            double measureHeight = Layout.MeasureSize.Height;
            // A measured height of 300, content of 500 and a constraint of 300 make the table
            // ragged, and the height stays 300; with an infinite constraint it is not ragged and
            // the height grows to 500.
            IsRagged = measureHeight > MeasuredSize.Height && !Double.IsInfinity(constraint.Height);
            if (!IsRagged && MeasuredSize.Height < measureHeight)
                MeasuredSize = new Size(MeasuredSize.Width, measureHeight);

            return MeasuredSize;
        }

        /// <summary>
        /// Lets subclasses reach the base class's measure without this class's table measuring,
        /// while keeping the constraint.
        /// </summary>
        protected Size PlotLayerOverrideInternal(Size constraint) {
            base.MeasureOverrideInternal(constraint);
            return constraint;
        }

        protected override void Draw(DrawingContext dc) {
            // Order matters: background bands first, then content drawn over them.
            base.Draw(dc);
            DrawBackground(dc);
            DrawContent(dc);
        }

        protected void MeasureLayoutRowHeight() {
            // The row height is the measured height of a fixed sample string plus RowMargin, so it
            // follows whatever font Layout measures text with.
            Layout.RowHeight = Layout.MeasureString("TestingPattern", false).Height + RowMargin;
        }

        private void DrawBackground(DrawingContext dc) {
            // Measured sizes are turned into the area the row bands may cover.
            double width = Layout.LayoutWidthFromMeasureWidth(MeasuredSize.Width);
            double height = Layout.LayoutHeightFromMeasureHeight(MeasuredSize.Height);
            Rect rect = new Rect(Layout.AxisMargin,
                                 Layout.AxisMargin,
                                 width,
                                 Layout.RowHeight);
            // Counting starts at 1, so the first row uses OddRowBackground and the colours
            // alternate from there.
            int rowIndex = 1;
            while (rect.Y < height) {
                // Clips the last band: with height 50, RowHeight 20 and AxisMargin 1, bands start
                // at 1, 21 and 41, and the last is cut to 50 - 41 = 9.
                if (rect.Y + Layout.RowHeight > Layout.AxisMargin + height)
                    rect.Height = height - rect.Y;
                Brush brush = (rowIndex & 1) == 0 ? EvenRowBackground : OddRowBackground;
                dc.DrawRectangle(brush, null, rect);
                rect.Y += Layout.RowHeight;
                ++rowIndex;
            }
        }

        /// <summary>在指定格子中繪製表格文字。</summary>
        protected void DrawContentValue(DrawingContext dc, Point point, string value, double width, Brush brush) {
            // Null or empty text draws nothing and records no tooltip.
            if (String.IsNullOrEmpty(value))
                return;
            FormattedText formattedText = new FormattedText(value,
                                                            System.Globalization.CultureInfo.CurrentCulture,
                                                            FlowDirection.LeftToRight,
                                                            DataTypeface,
                                                            Layout.FontSize,
                                                            brush);
            // Centres the text vertically in the row: RowHeight 20 and a text height of 14 move
            // the point down by 3.
            point.Y += 0.5 * (Layout.RowHeight - formattedText.Height);
            // Text wider than the cell is cut to the cell width and a single line with an
            // ellipsis, and its full text is recorded for a tooltip at this spot.
            if (formattedText.Width > width) {
                formattedText.Trimming = TextTrimming.CharacterEllipsis;
                formattedText.MaxTextHeight = formattedText.Height;
                formattedText.MaxTextWidth = width;
                ToolTipMonitor.Locations.Add(new ToolTipLocation(point, width, formattedText.Height, value));
            }
            dc.DrawText(formattedText, point);
        }
        #endregion
    }
}
