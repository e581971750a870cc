using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Provides the ability to draw an overlay of 2 or more histograms
    /// </summary>
    public sealed class OverlaySheetItem : SheetItem, IDefinesAnnotations, IDisplaysStatistics, IScalesYAxis, IDefinesLines, IEquatable<OverlaySheetItem>
    {
        /// <summary>
        /// Flag values are distinct powers of two so each one selects a single bit in _BitField; a
        /// new flag must take the next free power, and SHOW_LEGENDINPLOT below already holds 2048.
        /// </summary>
        private const int IS_SELECTED = 1;
        private const int COMPUTE_Y_AXIS_MAXIMUM = 2;
        private const int SHOW_GRID = 4;
        private const int SHOW_LEGEND = 8;
        private const int SHOW_STATISTICS = 16;
        private const int SHOW_TICK_MARKS = 32;
        private const int SHOW_Y_AXIS_LABEL = 64;
        private const int USE_CUSTOM_X_AXIS_LABEL = 128;
        private const int IS_HIGH_CONTRAST = 256;
        private const int HIDE_THE_ALL_ITEM = 512;
        private const int IS_ALIGN_FOCUS = 1024;
        private OverlayHistogramType _OverlayHistogramType;
        private OverlayGraphicType _OverlayGraphicType;
        private byte _Alpha;
        private AnnotationList _Annotations;
        private LineItemList _Lines;
        private readonly TextFormat _AxisFormat;
        private readonly BitField _BitField;
        private Geometry _Geometry;
        private OverlayMarkerCollection _Markers;
        private OverlayLayerCollection _OverlayLayers;
        private PopulationStatistics _Statistics;
        private readonly TextFormat _TextFormat;
        private string _Title;
        private readonly TextFormat _TitleFormat;
        private readonly TextFormat _StatisticsFormat;
        private ScaleStatistics _ScaleStatistics;
        private ScaleStatistics _ScaleStatisticsY;
        private string _XAxisLabel;
        private string _YAxisLabel;
        private ImageSize _ImageSize;
        private double _YAxisMaximum;
        private double _YAxisMinimum;
        private BinScale _YAxisScale;
        private PointM _AngledThumbOffsetRatio;
        /// <summary>
        /// Declared apart from the other flags but part of the same set; 4096 is the next free
        /// value for any new flag.
        /// </summary>
        private const int SHOW_LEGENDINPLOT = 2048;

        /// <summary>
        /// Default, maximum and minimum sizes are read once from application settings when the type
        /// is first used, so later changes to those settings do not affect this class until the
        /// process restarts.
        /// </summary>
        private readonly static Geometry _DefaultGeometry = new Geometry(new SizeM(Properties.Settings.Default.DefaultOverlaySheetItemWidth, Properties.Settings.Default.DefaultOverlaySheetItemHeight));
        private readonly static SizeM _MaximumSize = new SizeM(Properties.Settings.Default.MaximumOverlaySheetItemWidth, Properties.Settings.Default.MaximumOverlaySheetItemHeight);
        private readonly static SizeM _MinimumSize = new SizeM(Properties.Settings.Default.MinimumOverlaySheetItemWidth, Properties.Settings.Default.MinimumOverlaySheetItemHeight);

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlaySheetItem"/> class.
        /// </summary>
        public OverlaySheetItem()
            : this(null)
        {
        }

        /// <summary>
        /// Gets or sets the type of current overlay histogram
        /// </summary>
        /// <value>
        /// The type of the overlay histogram.
        /// </value>
        public OverlayHistogramType OverlayHistogramType
        {
            get { return _OverlayHistogramType; }
            set
            {
                // Changes to drawing options go through Constrained, which lets the base class
                // apply its rules around the change instead of writing the field directly; setters
                // that assign directly bypass those rules.
                Constrained(this, a => a._OverlayHistogramType = value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the overlay graphic
        /// </summary>
        /// <value>
        /// The type of the overlay graphic.
        /// </value>
        public OverlayGraphicType OverlayGraphicType
        {
            get { return _OverlayGraphicType; }
            set
            {
                Constrained(this, a => a._OverlayGraphicType = value);
            }
        }

        public PointM AngledThumbOffsetRatio
        {
            get { return _AngledThumbOffsetRatio; }
            set
            {
                Constrained(this, a => a._AngledThumbOffsetRatio = value);
            }
        }

        /// <summary>
        /// Gets or sets the image size.
        /// </summary>
        /// <value>
        /// The image size.
        /// </value>
        public ImageSize ImageSize
        {
            get { return _ImageSize; }
            // ImageSize is set directly without Constrained, and it is left out of both Equals and
            // GetHashCode, so two items that differ only in image size compare equal.
            set { _ImageSize = value; }
        }

        /// <summary>
        /// Gets or sets the alpha.
        /// </summary>
        /// <value>
        /// The alpha.
        /// </value>
        public byte Alpha
        {
            get { return _Alpha; }
            set
            {
                Constrained(this, a => a._Alpha = value);
            }
        }

        /// <summary>
        /// Gets the annotations.
        /// </summary>
        /// <value>
        /// The annotations.
        /// </value>
        public AnnotationList Annotations
        {
            get { return _Annotations; }
        }

        /// <summary>
        /// Gets the lines collection.
        /// </summary>
        /// <value>
        /// The lines collection.
        /// </value>
        public LineItemList Lines
        {
            get { return _Lines; }
        }

        /// <summary>
        /// Gets the format of the axes.
        /// </summary>
        /// <value>
        /// The format of the axes.
        /// </value>
        public override TextFormat AxisFormat
        {
            get { return _AxisFormat; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to compute y axis maximum.
        /// </summary>
        /// <value>
        ///   <c>true</c> if compute y axis maximum; otherwise, <c>false</c>.
        /// </value>
        public bool ComputeYAxisMaximum
        {
            get { return _BitField.Get(COMPUTE_Y_AXIS_MAXIMUM); }
            set
            {
                Constrained(this, a => a._BitField.Set(COMPUTE_Y_AXIS_MAXIMUM, value));
            }
        }

        /// <summary>
        /// Gets the default size.
        /// </summary>
        /// <value>
        /// The default size.
        /// </value>
        public static SizeM DefaultSize
        {
            get { return _DefaultGeometry.Size; }
        }

        /// <summary>
        /// Gets the elements.
        /// </summary>
        /// <value>
        /// The elements.
        /// </value>
        public override IEnumerable<ISelectable> Elements
        {
            // Union removes duplicates, so an element that appears in more than one of the
            // annotation, marker and line lists is listed only once; annotations come first, then
            // markers, then lines.
            get { return _Annotations.Cast<ISelectable>().Union(_Markers.Cast<ISelectable>()).Union(_Lines.Cast<ISelectable>()); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is high contrast.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is high contrast; otherwise, <c>false</c>.
        /// </value>
        public bool IsHighContrast
        {
            get { return _BitField.Get(IS_HIGH_CONTRAST); }
            set { _BitField.Set(IS_HIGH_CONTRAST, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public override bool IsSelected
        {
            get { return _BitField.Get(IS_SELECTED); }
            set { _BitField.Set(IS_SELECTED, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data should remain centered in plot
        /// </summary>
        /// <value>
        /// 	<c>true</c> if data should remain centered in plot; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAlignFocus
        {
            get { return _BitField.Get(IS_ALIGN_FOCUS); }
            set { _BitField.Set(IS_ALIGN_FOCUS, value); }
        }

        /// <summary>
        /// Gets or sets the layer.
        /// </summary>
        /// <value>
        /// The layer.
        /// </value>
        public override int Layer
        {
            get { return _Geometry.Layer; }
            // Geometry is replaced, not mutated: each CopySet call returns a new value, so the
            // layer, location, page and size setters never change a geometry another item shares.
            set { _Geometry = _Geometry.CopySetLayer(value); }
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public override PointM Location
        {
            get { return _Geometry.Location; }
            set { _Geometry = _Geometry.CopySetLocation(value); }
        }

        /// <summary>
        /// Gets the markers.
        /// </summary>
        /// <value>
        /// The markers.
        /// </value>
        public OverlayMarkerCollection Markers
        {
            get { return _Markers; }
        }

        /// <summary>
        /// Gets the maximum height.
        /// </summary>
        /// <value>
        /// The maximum height.
        /// </value>
        public static double MaximumHeight
        {
            get { return _MaximumSize.Height; }
        }

        /// <summary>
        /// Gets the maximum width.
        /// </summary>
        /// <value>
        /// The maximum width.
        /// </value>
        public static double MaximumWidth
        {
            get { return _MaximumSize.Width; }
        }

        /// <summary>
        /// Gets the minimum height.
        /// </summary>
        /// <value>
        /// The minimum height.
        /// </value>
        public static double MinimumHeight
        {
            get { return _MinimumSize.Height; }
        }

        /// <summary>
        /// Gets the minimum width.
        /// </summary>
        /// <value>
        /// The minimum width.
        /// </value>
        public static double MinimumWidth
        {
            get { return _MinimumSize.Width; }
        }

        /// <summary>
        /// Gets the overlay layers.
        /// </summary>
        /// <value>
        /// The overlay layers.
        /// </value>
        public OverlayLayerCollection OverlayLayers
        {
            get { return _OverlayLayers; }
        }

        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value>
        /// The page.
        /// </value>
        public override int Page
        {
            get { return _Geometry.Page; }
            set { _Geometry = _Geometry.CopySetPage(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the plot grid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show the plot grid; otherwise, <c>false</c>.
        /// </value>
        public bool ShowGrid
        {
            get { return _BitField.Get(SHOW_GRID); }
            set
            {
                Constrained(this, a => a._BitField.Set(SHOW_GRID, value));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the legend.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show legend; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLegend
        {
            get { return _BitField.Get(SHOW_LEGEND); }
            set { _BitField.Set(SHOW_LEGEND, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show legend in plot].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show legend in plot]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLegendInPlot
        {
            get { return _BitField.Get(SHOW_LEGENDINPLOT); }
            set { _BitField.Set(SHOW_LEGENDINPLOT, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the statistics.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show statistics; otherwise, <c>false</c>.
        /// </value>
        public bool ShowStatistics
        {
            get { return _BitField.Get(SHOW_STATISTICS); }
            set { _BitField.Set(SHOW_STATISTICS, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the histogram of all events should not be displayed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the all events histogram should be displayed; otherwise, <c>false</c>.
        /// </value>
        public bool ShowTheAllItem
        {
            // The stored bit is inverted, so a cleared bit means the all-events histogram is
            // shown; this lets a new bit field, with every bit clear, default to showing it.
            get { return !_BitField.Get(HIDE_THE_ALL_ITEM); }
            set { _BitField.Set(HIDE_THE_ALL_ITEM, !value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the tick marks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show tick marks; otherwise, <c>false</c>.
        /// </value>
        public bool ShowTickMarks
        {
            get { return _BitField.Get(SHOW_TICK_MARKS); }
            set { _BitField.Set(SHOW_TICK_MARKS, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the y axis label.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show y axis label; otherwise, <c>false</c>.
        /// </value>
        public bool ShowYAxisLabel
        {
            get { return _BitField.Get(SHOW_Y_AXIS_LABEL); }
            set { _BitField.Set(SHOW_Y_AXIS_LABEL, value); }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">value;</exception>
        public override SizeM Size
        {
            get { return _Geometry.Size; }
            set
            {
                // Both bounds are inclusive; a size exactly equal to the minimum or maximum is
                // accepted.
                if (!CheckSize(value))
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                _Geometry = _Geometry.CopySetSize(value);
            }
        }

        /// <summary>
        /// Gets the statistics.
        /// </summary>
        /// <value>
        /// The statistics.
        /// </value>
        public PopulationStatistics Statistics
        {
            get { return _Statistics; }
        }

        /// <summary>
        /// Gets the text format.
        /// </summary>
        /// <value>
        /// The format of the text.
        /// </value>
        public override TextFormat TextFormat
        {
            get { return _TextFormat; }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        /// <exception cref="ArgumentNullException">value</exception>
        /// <exception cref="ArgumentException">value too large</exception>
        public override string Title
        {
            get { return _Title; }
            set
            {
#pragma warning disable 612, 618
                // Validation runs before Constrained, so an invalid title throws and leaves the
                // current title unchanged.
                Exception ex = SheetItem.IsValidTitle(value);
#pragma warning restore 612, 618
                if (ex != null)
                {
                    throw ex;
                }
                Constrained(this, a => a._Title = value);
            }
        }

        /// <summary>
        /// Gets the format of the title.
        /// </summary>
        /// <value>
        /// The format of the title.
        /// </value>
        public override TextFormat TitleFormat
        {
            get { return _TitleFormat; }
        }

        /// <summary>
        /// Gets the format for the statistics.
        /// </summary>
        /// <value>
        /// The format of the statistics.
        /// </value>
        public override TextFormat StatisticsFormat
        {
            get { return _StatisticsFormat; }
        }

        /// <summary>
        /// Gets the x-axis statistic.
        /// </summary>
        /// <value>
        /// The x-axis statistic.
        /// </value>
        public ScaleStatistics ScaleStatistics
        {
            get { return _ScaleStatistics; }
        }

        /// <summary>
        /// Gets the y-axis statistic.
        /// </summary>
        /// <value>
        /// The y-axis statistic.
        /// </value>
        public ScaleStatistics ScaleStatisticsY
        {
            get { return _ScaleStatisticsY; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use custom x axis label.
        /// </summary>
        /// <value>
        ///   <c>true</c> if use custom x axis label; otherwise, <c>false</c>.
        /// </value>
        public bool UseCustomXAxisLabel
        {
            get { return _BitField.Get(USE_CUSTOM_X_AXIS_LABEL); }
            set { _BitField.Set(USE_CUSTOM_X_AXIS_LABEL, value); }
        }

        /// <summary>
        /// Gets or sets the x axis label.
        /// </summary>
        /// <value>
        /// The x axis label.
        /// </value>
        /// <exception cref="ArgumentNullException">value</exception>
        /// <exception cref="ArgumentException">value too large</exception>
        public string XAxisLabel
        {
            get { return _XAxisLabel; }
            set
            {
                // Labels are checked here but assigned directly, without Constrained, unlike the
                // title.
                Exception ex = IsValidLabel(value);
                if (ex != null)
                {
                    throw ex;
                }
                _XAxisLabel = value;
            }
        }

        /// <summary>
        /// Gets or sets the y axis label.
        /// </summary>
        /// <value>
        /// The y axis label.
        /// </value>
        /// <exception cref="ArgumentNullException">value</exception>
        /// <exception cref="ArgumentException">value too large</exception>
        public string YAxisLabel
        {
            get { return _YAxisLabel; }
            set
            {
                Exception ex = IsValidLabel(value);
                if (ex != null)
                {
                    throw ex;
                }
                _YAxisLabel = value;
            }
        }

        /// <summary>
        /// Gets or sets the y axis maximum.
        /// </summary>
        /// <value>
        /// The y axis maximum.
        /// </value>
        public double YAxisMaximum
        {
            get { return _YAxisMaximum; }
            set
            {
                Constrained(this, a => a._YAxisMaximum = value);
            }
        }

        /// <summary>
        /// Gets or sets the y axis minimum.
        /// </summary>
        /// <value>
        /// The y axis minimum.
        /// </value>
        public double YAxisMinimum
        {
            get { return _YAxisMinimum; }
            set
            {
                Constrained(this, a => a._YAxisMinimum = value);
            }
        }

        /// <summary>
        /// Gets or sets the y axis scale.
        /// </summary>
        /// <value>
        /// The y axis scale.
        /// </value>
        public BinScale YAxisScale
        {
            get { return _YAxisScale; }
            set
            {
                Constrained(this, a => a._YAxisScale = value);
            }
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(ISheetItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Determines the usability of the specified size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns><c>true</c> if the specified size is usable; otherwise, <c>false</c>.</returns>
        public override bool CheckSize(SizeM size)
        {
            return IsValidSize(size);
        }

        /// <summary>
        /// Copies the object to <paramref name="other"/>.
        /// </summary>
        /// <param name="other">The item to receive the copy.</param>
        /// <param name="layerDataSets">If null, keeps existing <see cref="DataSetRef"/>; otherwise, uses these.</param>
        /// <exception cref="ArgumentNullException">other</exception>
        public void CopyTo(OverlaySheetItem other, IList<DataSetRef> layerDataSets)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Collections and formats owned by this item are copied into the target's existing
            // instances, so the target keeps its own objects and its owner references; only values
            // and the immutable geometry are assigned.
            other._Alpha = _Alpha;
            _Annotations.CopyTo(other._Annotations);
            _Lines.CopyTo(other._Lines);
            _AxisFormat.CopyTo(other._AxisFormat);
            _BitField.CopyTo(other._BitField);
            other._Geometry = _Geometry;
            _Markers.CopyTo(other._Markers);
            // A null list keeps the data sets already referenced by the layers; a non-null list
            // rebinds the copied layers to the given data sets.
            if (layerDataSets != null)
            {
                _OverlayLayers.CopyTo(other._OverlayLayers, layerDataSets);
            }
            else
            {
                _OverlayLayers.CopyTo(other._OverlayLayers);
            }
            _Statistics.CopyTo(other._Statistics);
            _TextFormat.CopyTo(other._TextFormat);
            other._Title = _Title;
            _TitleFormat.CopyTo(other._TitleFormat);
            _StatisticsFormat.CopyTo(other._StatisticsFormat);
            _ScaleStatistics.CopyTo(other._ScaleStatistics);
            _ScaleStatisticsY.CopyTo(other._ScaleStatisticsY);
            other._XAxisLabel = _XAxisLabel;
            other._YAxisMaximum = _YAxisMaximum;
            other._YAxisMinimum = _YAxisMinimum;
            other._YAxisScale = _YAxisScale;
            other._YAxisLabel = _YAxisLabel;
            other._OverlayGraphicType = _OverlayGraphicType;
            other._ImageSize = _ImageSize;
            other._OverlayHistogramType = _OverlayHistogramType;
            other._AngledThumbOffsetRatio = _AngledThumbOffsetRatio;
        }

        /// <summary>
        /// Determines whether the specified <see cref="SheetItem" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="SheetItem" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="SheetItem" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(SheetItem other)
        {
            return Equals(other as OverlaySheetItem);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as OverlaySheetItem);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(OverlaySheetItem other)
        {
            // Equality compares content field by field but does not include base class state or
            // _ImageSize.
            return other != null &&
                object.Equals(_Alpha, other._Alpha) &&
                object.Equals(_Annotations, other._Annotations) &&
                object.Equals(_AxisFormat, other._AxisFormat) &&
                object.Equals(_BitField, other._BitField) &&
                object.Equals(_Geometry, other._Geometry) &&
                object.Equals(_Markers, other._Markers) &&
                object.Equals(_OverlayLayers, other._OverlayLayers) &&
                object.Equals(_Statistics, other._Statistics) &&
                object.Equals(_TextFormat, other._TextFormat) &&
                object.Equals(_Title, other._Title) &&
                object.Equals(_TitleFormat, other._TitleFormat) &&
                object.Equals(_ScaleStatistics, other._ScaleStatistics) &&
                object.Equals(_ScaleStatisticsY, other._ScaleStatisticsY) &&
                object.Equals(_XAxisLabel, other._XAxisLabel) &&
                object.Equals(_YAxisMaximum, other._YAxisMaximum) &&
                object.Equals(_YAxisMinimum, other._YAxisMinimum) &&
                object.Equals(_YAxisScale, other._YAxisScale) &&
                object.Equals(_YAxisLabel, other._YAxisLabel) &&
                object.Equals(_StatisticsFormat, other._StatisticsFormat) &&
                object.Equals(_OverlayGraphicType, other._OverlayGraphicType) &&
                object.Equals(_OverlayHistogramType, other._OverlayHistogramType) &&
                object.Equals(_AngledThumbOffsetRatio, other._AngledThumbOffsetRatio) &&
                object.Equals(_Lines, other._Lines);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Uses XOR over all fields; any two fields with equal hash codes cancel each other
            // out, for example two empty labels. Calls GetHashCode on the title and labels
            // directly, so they must never be null; their setters reject null to keep this true.
            return base.GetHashCode() ^
                _Alpha.GetHashCode() ^
                _Annotations.GetHashCode() ^
                _AxisFormat.GetHashCode() ^
                _BitField.GetHashCode() ^
                _Geometry.GetHashCode() ^
                _Markers.GetHashCode() ^
                _OverlayLayers.GetHashCode() ^
                _Statistics.GetHashCode() ^
                _TextFormat.GetHashCode() ^
                _Title.GetHashCode() ^
                _TitleFormat.GetHashCode() ^
                _ScaleStatistics.GetHashCode() ^
                _ScaleStatisticsY.GetHashCode() ^
                _XAxisLabel.GetHashCode() ^
                _YAxisMaximum.GetHashCode() ^
                _YAxisMinimum.GetHashCode() ^
                _YAxisScale.GetHashCode() ^
                _YAxisLabel.GetHashCode() ^
                _StatisticsFormat.GetHashCode() ^
                _OverlayGraphicType.GetHashCode() ^
                _OverlayHistogramType.GetHashCode() ^
                _AngledThumbOffsetRatio.GetHashCode() ^
                _Lines.GetHashCode();
        }

        /// <summary>
        /// Gets the maximum height.
        /// </summary>
        /// <returns>The maximum height.</returns>
        public override double GetMaximumHeight()
        {
            return _MaximumSize.Height;
        }

        /// <summary>
        /// Gets the maximum width.
        /// </summary>
        /// <returns>The maximum width.</returns>
        public override double GetMaximumWidth()
        {
            return _MaximumSize.Width;
        }

        /// <summary>
        /// Gets the minimum height.
        /// </summary>
        /// <returns>The minimum height.</returns>
        public override double GetMinimumHeight()
        {
            return _MinimumSize.Height;
        }

        /// <summary>
        /// Gets the minimum width.
        /// </summary>
        /// <returns>The minimum width.</returns>
        public override double GetMinimumWidth()
        {
            return _MinimumSize.Width;
        }

        /// <summary>
        /// Determines whether the specified size is usable.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>
        ///   <c>true</c> if the specified size is usable; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidSize(SizeM size)
        {
            // All four bounds must hold; a size too wide but within height limits is still
            // rejected.
            return size.Height <= _MaximumSize.Height &&
                size.Width <= _MaximumSize.Width &&
                size.Height >= _MinimumSize.Height &&
                size.Width >= _MinimumSize.Width;
        }

        internal OverlaySheetItem(SheetItemNode owner)
            : base(owner)
        {
            // Fields are set directly here, not through the properties, so Constrained and the
            // label checks do not run while the item is under construction.
            _OverlayHistogramType = OverlayHistogramType.Overlaid;
            _AngledThumbOffsetRatio = new PointM(0.0, 0.0);
            // Default opacity of 0xA6, which is 166 out of 255, or about 65 percent.
            _Alpha = 0xA6;
            _Annotations = new AnnotationList(this);
            _Lines = new LineItemList(this);
            _AxisFormat = new TextFormat();
            // Each array entry is a flag to turn on; a zero entry adds no bit, which is how high
            // contrast is switched off when DefaultIsHighContrast is false.
            _BitField = new BitField(new int[] { COMPUTE_Y_AXIS_MAXIMUM, DefaultIsHighContrast ? IS_HIGH_CONTRAST : 0, SHOW_LEGEND, SHOW_TICK_MARKS, SHOW_Y_AXIS_LABEL, SHOW_STATISTICS });
            _Geometry = _DefaultGeometry;
            _Markers = new OverlayMarkerCollection(this);
            _OverlayLayers = new OverlayLayerCollection(this);
            _Statistics = new PopulationStatistics();
            _TextFormat = new TextFormat();
            _Title = String.Empty;
            _TitleFormat = new TextFormat();
            _StatisticsFormat = new TextFormat();
            _ScaleStatistics = new ScaleStatistics();
            _ScaleStatisticsY = new ScaleStatistics();
            _XAxisLabel = String.Empty;
            _YAxisLabel = String.Empty;
            _ImageSize = ImageSize.Size256;
            // SHOW_LEGENDINPLOT is not in the initial flag set, so this assignment keeps the bit
            // clear.
            ShowLegendInPlot = false;
            // Default formats are copied in, not shared, so editing this item's formats does not
            // change the defaults.
            DefaultAxisFormat.CopyTo(_AxisFormat);
            DefaultTextFormat.CopyTo(_TextFormat);
            DefaultTitleFormat.CopyTo(_TitleFormat);
            DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
        }

        internal BitField BitField
        {
            get { return _BitField; }
        }

        internal string CanonicalGeometry
        {
            get { return _Geometry.Canonical; }
            // Parsing a canonical geometry string falls back to the default geometry's size for
            // any part the string leaves out.
            set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
        }

        private static int MaximumLabelLength
        {
            // 0x4000 is 16384 characters.
            get { return 0x4000; }
        }

        internal override SheetItem Clone(SheetItemNode owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            // The clone is built with the new owner first, then takes every value from this item;
            // a null data set list keeps the layers' existing data sets.
            OverlaySheetItem ret = new OverlaySheetItem(owner);
            CopyTo(ret, null);
            return ret;
        }

        private static Exception IsValidLabel(string value)
        {
            if (value == null)
            {
                return new ArgumentNullException("value");
            }
            if (value.Length > MaximumLabelLength)
            {
                return new ArgumentException("value too large");
            }
            return null;
        }
    }
}
