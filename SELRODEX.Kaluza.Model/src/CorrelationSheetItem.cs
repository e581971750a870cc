/*
 * Models one correlation chart placed on a sheet: its data sets and series, statistic,
 * normalization, axis and title settings, text formats, annotations and lines. On/off options
 * share one BitField of bit flags. Position, size, layer and page live in an immutable Geometry
 * that each setter replaces with an updated copy. Several setters pass their assignment as a
 * lambda to the inherited Constrained helper, while the rest write the field directly. CopyTo and
 * Clone copy every field declared here, and Equals and GetHashCode combine the same fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model
{
	public sealed class CorrelationSheetItem : SheetItem, IDefinesAnnotations, IScalesYAxis, IDefinesLines, IEquatable<CorrelationSheetItem>
	{
		/// <summary>
		/// Each flag is a distinct single bit, from 1 up to 1024, so any mix of the eleven options
		/// fits in the one BitField without overlap.
		/// </summary>
		private const int IS_SELECTED = 1<<0;
		private const int COMPUTE_Y_AXIS_MAXIMUM = 1<<1;
		private const int SHOW_GRID = 1<<2;
		private const int SHOW_LEGEND = 1<<3;
		private const int SHOW_STATISTICS = 1<<4;
		private const int SHOW_TICK_MARKS = 1<<5;
		private const int SHOW_Y_AXIS_LABEL = 1<<6;
		private const int USE_CUSTOM_TITLE = 1<<7;
		private const int USE_CUSTOM_X_AXIS_LABEL = 1<<8;
		private const int IS_HIGH_CONTRAST = 1<<9;
		private const int IS_ALIGN_FOCUS = 1<<10;

		/// <summary>
		/// Read from application settings once, when the type is first used, and shared by every
		/// instance. New items start from this geometry and its size.
		/// </summary>
		private static readonly Geometry _DefaultGeometry = new Geometry(new SizeM(Properties.Settings.Default.DefaultCorrelationSheetItemWidth, Properties.Settings.Default.DefaultCorrelationSheetItemHeight));
		private static readonly SizeM _MaximumSize = new SizeM(Properties.Settings.Default.MaximumCorrelationSheetItemWidth, Properties.Settings.Default.MaximumCorrelationSheetItemHeight);
		private static readonly SizeM _MinimumSize = new SizeM(Properties.Settings.Default.MinimumCorrelationSheetItemWidth, Properties.Settings.Default.MinimumCorrelationSheetItemHeight);

		private AnnotationList _Annotations;
		private LineItemList _Lines;
		/// <summary>
		/// The format objects are readonly, so each item keeps the same instances for its whole
		/// life; copying changes their contents rather than replacing them.
		/// </summary>
		private readonly TextFormat _AxisFormat;
		private readonly BitField _BitField;
		private ChartType _ChartType;
		private CorrelationDataSetCollection _CorrelationDataSets;
		private CorrelationSeriesCollection _CorrelationSeries;
		private CorrelationStatistic _CorrelationStatistic;
		private Geometry _Geometry;
		private CorrelationNormalizationMethod _NormalizationMethod;
		private Int32 _NormalizationReferenceIndex;
		private readonly TextFormat _TextFormat;
		private String _Title;
		private readonly TextFormat _TitleFormat;
		private readonly TextFormat _StatisticsFormat;
		private String _XAxisLabel;
		/// <summary>
		/// The Y-axis bounds, scale and NormalizationReferenceIndex are not set in the constructor,
		/// so they start at the type's default: 0 for the numbers and the zero value of each enum.
		/// </summary>
		private Double _YAxisMaximum;
		private Double _YAxisMinimum;
		private BinScale _YAxisScale;

		internal BitField BitField
		{
			get
			{
				return _BitField;
			}
		}

		internal String CanonicalGeometry
		{
			get
			{
				return _Geometry.Canonical;
			}
			// Replaces the whole geometry by parsing the canonical string, passing the default
			// geometry's DefaultSize alongside it.
			set
			{
				_Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value);
			}
		}

		/// <summary>
		/// 1 &lt;&lt; 14 is 16384 characters, the longest XAxisLabel that IsValidLabel accepts.
		/// </summary>
		private static Int32 MaximumLabelLength
		{
			get
			{
				return 1 << 14;
			}
		}

		public AnnotationList Annotations
		{
			get
			{
				return _Annotations;
			}
		}
		
		public LineItemList Lines
		{
			get
			{
				return _Lines;
			}
		}

		public override TextFormat AxisFormat
		{
			get
			{
				return _AxisFormat;
			}
		}
		
		public ChartType ChartType
		{
			get
			{
				return _ChartType;
			}
			set
			{
				Constrained(this, item => item._ChartType = value);
			}
		}
		
		public Boolean ComputeYAxisMaximum
		{
			get
			{
				return _BitField.Get(COMPUTE_Y_AXIS_MAXIMUM);
			}
			set
			{
				Constrained(this, item => item._BitField.Set(COMPUTE_Y_AXIS_MAXIMUM, value));
			}
		}

		public CorrelationDataSetCollection CorrelationDataSets
		{
			get
			{
				return _CorrelationDataSets;
			}
		}

		public CorrelationSeriesCollection CorrelationSeries
		{
			get
			{
				return _CorrelationSeries;
			}
		}

		public CorrelationStatistic CorrelationStatistic
		{
			get
			{
				return _CorrelationStatistic;
			}
			set
			{
				Constrained(this, item => item._CorrelationStatistic = value);
			}
		}

		public static SizeM DefaultSize
		{
			get
			{
				return _DefaultGeometry.Size;
			}
		}

		/// <summary>
		/// Union yields the annotations first, then the lines, and drops any line that compares
		/// equal to an element already yielded.
		/// </summary>
		public override IEnumerable<ISelectable> Elements
		{
			get
			{
				return _Annotations.Cast<ISelectable>().Union(_Lines.Cast<ISelectable>());
			}
		}
		
		public Boolean IsHighContrast
		{
			get
			{
				return _BitField.Get(IS_HIGH_CONTRAST);
			}
			// Unlike ShowGrid and ComputeYAxisMaximum, this flag and the other display flags below
			// are set directly, without going through Constrained.
			set
			{
				_BitField.Set(IS_HIGH_CONTRAST, value);
			}
		}
	
		public override Boolean IsSelected
		{
			get
			{
				return _BitField.Get(IS_SELECTED);
			}
			set
			{
				_BitField.Set(IS_SELECTED, value);
			}
		}

		public override Boolean IsAlignFocus
		{
			get
			{
				return _BitField.Get(IS_ALIGN_FOCUS);
			}
			set
			{
				_BitField.Set(IS_ALIGN_FOCUS, value);
			}
		}

		public override Int32 Layer
		{
			get
			{
				return _Geometry.Layer;
			}
			// Geometry is replaced with an updated copy rather than changed in place, so an
			// instance that CopyTo or Clone shared with another item is never affected.
			set
			{
				_Geometry = _Geometry.CopySetLayer(value);
			}
		}
		
		public override PointM Location
		{
			get
			{
				return _Geometry.Location;
			}
			set
			{
				_Geometry=_Geometry.CopySetLocation(value);
			}
		}

		public CorrelationNormalizationMethod NormalizationMethod
		{
			get
			{
				return _NormalizationMethod;
			}
			set
			{
				Constrained(this, item => item._NormalizationMethod = value);
			}
		}

		public Int32 NormalizationReferenceIndex
		{
			get
			{
				return _NormalizationReferenceIndex;
			}
			set
			{
				Constrained(this, item => item._NormalizationReferenceIndex = value);
			}
		}

		public static Double MaximumHeight
		{
			get
			{
				return _MaximumSize.Height;
			}
		}
		
		public static Double MaximumWidth
		{
			get
			{
				return _MaximumSize.Width;
			}
		}
		
		public static Double MinimumHeight
		{
			get
			{
				return _MinimumSize.Height;
			}
		}
		
		public static Double MinimumWidth
		{
			get
			{
				return _MinimumSize.Width;
			}
		}

		public override Int32 Page
		{
			get
			{
				return _Geometry.Page;
			}
			set
			{
				_Geometry = _Geometry.CopySetPage(value);
			}
		}

		public Boolean ShowGrid
		{
			get
			{
				return _BitField.Get(SHOW_GRID);
			}
			set
			{
				Constrained(this, item => item._BitField.Set(SHOW_GRID, value));
			}
		}
		
		public Boolean ShowLegend
		{
			get
			{
				return _BitField.Get(SHOW_LEGEND);
			}
			set
			{
				_BitField.Set(SHOW_LEGEND, value);
			}
		}
		
		public Boolean ShowStatistics
		{
			get
			{
				return _BitField.Get(SHOW_STATISTICS);
			}
			set
			{
				_BitField.Set(SHOW_STATISTICS, value);
			}
		}

		public Boolean ShowTickMarks
		{
			get
			{
				return _BitField.Get(SHOW_TICK_MARKS);
			}
			set
			{
				_BitField.Set(SHOW_TICK_MARKS, value);
			}
		}
		
		public Boolean ShowYAxisLabel
		{
			get
			{
				return _BitField.Get(SHOW_Y_AXIS_LABEL);
			}
			set
			{
				_BitField.Set(SHOW_Y_AXIS_LABEL, value);
			}
		}
		
		public override SizeM Size
		{
			get
			{
				return _Geometry.Size;
			}
			set
			{
				// Out-of-range sizes throw before the geometry changes, so a rejected size leaves
				// the item as it was.
				if (!CheckSize(value)) throw new ArgumentOutOfRangeException("value");
				_Geometry=_Geometry.CopySetSize(value);
			} 
		}
		
		public override TextFormat TextFormat
		{
			get
			{
				return _TextFormat;
			}
		}

		public override String Title
		{
			get
			{
				return _Title;
			}
			set
			{
				// IsValidTitle returns an exception instead of throwing it; null means the title
				// passed, and only then is the assignment handed to Constrained.
				var exception = IsValidTitle(value);
				if (exception != null) throw exception;
				
				Constrained(this, item => item._Title = value);
			}
		}

		public override TextFormat TitleFormat
		{
			get
			{
				return _TitleFormat;
			}
		}

		public override TextFormat StatisticsFormat
		{
			get
			{
				return _StatisticsFormat;
			}
		}

		public Boolean UseCustomTitle
		{
			get
			{
				return _BitField.Get(USE_CUSTOM_TITLE);
			}
			set
			{
				_BitField.Set(USE_CUSTOM_TITLE, value);
			}
		}
		
		public Boolean UseCustomXAxisLabel
		{
			get
			{
				return _BitField.Get(USE_CUSTOM_X_AXIS_LABEL);
			}
			set
			{
				_BitField.Set(USE_CUSTOM_X_AXIS_LABEL, value);
			}
		}
		
		public String XAxisLabel
		{
			get
			{
				return _XAxisLabel;
			}
			set
			{
				// Null throws ArgumentNullException and anything over 16384 characters throws
				// ArgumentException. A valid label is stored directly, not through Constrained.
				Exception exception = IsValidLabel(value);
				if (exception != null) throw exception;
			
				_XAxisLabel = value;
			}
		}

		public Double YAxisMaximum
		{
			get
			{
				return _YAxisMaximum;
			}
			set
			{
				Constrained(this, item => item._YAxisMaximum = value);
			}
		}

		public Double YAxisMinimum
		{
			get
			{
				return _YAxisMinimum;
			}
			set
			{
				Constrained(this, item => item._YAxisMinimum = value);
			}
		}

		public BinScale YAxisScale
		{
			get
			{
				return _YAxisScale;
			}
			set
			{
				Constrained(this, item => item._YAxisScale = value);
			}
		}

		/// <summary>
		/// Double dispatch: the visitor's overload for CorrelationSheetItem is chosen because this
		/// is statically typed as this class.
		/// </summary>
		public override void Accept(ISheetItemVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		public override Boolean CheckSize(SizeM size)
		{
			return IsValidSize(size);
		}

		/// <summary>
		/// Creates an item with no owner; Clone, by contrast, refuses a null owner.
		/// </summary>
		public CorrelationSheetItem() : this(null)
		{
		}
		
		/// <summary>
		/// Lists, formats, bit field and collections are copied into the target's own instances, so
		/// the two items do not share mutable parts. Enums, numbers, strings and the Geometry are
		/// assigned. Only fields declared in this class are copied.
		/// </summary>
		public void CopyTo(CorrelationSheetItem other)
		{
			if (other == null) throw new ArgumentNullException("other");
			
			_Annotations.CopyTo(other._Annotations);
			_Lines.CopyTo(other._Lines);
			_AxisFormat.CopyTo(other._AxisFormat);
			_BitField.CopyTo(other._BitField);
			other._ChartType = _ChartType;
			_CorrelationDataSets.CopyTo(other._CorrelationDataSets);
			_CorrelationSeries.CopyTo(other._CorrelationSeries);
			other._CorrelationStatistic = _CorrelationStatistic;
			other._Geometry = _Geometry;
			other._NormalizationMethod = _NormalizationMethod;
			other._NormalizationReferenceIndex = _NormalizationReferenceIndex;
			_TextFormat.CopyTo(other._TextFormat);
			other._Title = _Title;
			_TitleFormat.CopyTo(other._TitleFormat);
			_StatisticsFormat.CopyTo(other._StatisticsFormat);
			other._XAxisLabel = _XAxisLabel;
			other._YAxisMaximum = _YAxisMaximum;
			other._YAxisMinimum = _YAxisMinimum;
			other._YAxisScale = _YAxisScale;
		}
		
		/// <summary>
		/// Both untyped overloads funnel into the typed Equals; anything that is not a
		/// CorrelationSheetItem becomes null there and compares unequal.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			return Equals(obj as CorrelationSheetItem);
		}
		
		public override Boolean Equals(SheetItem other)
		{
			return Equals(other as CorrelationSheetItem);
		}
		
		public Boolean Equals(CorrelationSheetItem other)
		{
			// Object.Equals is used so that a null field equals only null on the other side. State
			// held by the base class is not compared.
			return other != null &&
			Object.Equals(_Annotations, other._Annotations) &&
			Object.Equals(_AxisFormat, other._AxisFormat) &&
			Object.Equals(_BitField, other._BitField) &&
			Object.Equals(_ChartType, other._ChartType) &&
			Object.Equals(_CorrelationDataSets, other._CorrelationDataSets) &&
			Object.Equals(_CorrelationSeries, other._CorrelationSeries) &&
			Object.Equals(_CorrelationStatistic, other._CorrelationStatistic) &&
			Object.Equals(_Geometry, other._Geometry) &&
			Object.Equals(_NormalizationMethod, other._NormalizationMethod) &&
			Object.Equals(_NormalizationReferenceIndex, other._NormalizationReferenceIndex) &&
			Object.Equals(_TextFormat, other._TextFormat) &&
			Object.Equals(_Title, other._Title) &&
			Object.Equals(_TitleFormat, other._TitleFormat) &&
			Object.Equals(_XAxisLabel, other._XAxisLabel) &&
			Object.Equals(_YAxisMaximum, other._YAxisMaximum) &&
			Object.Equals(_YAxisMinimum, other._YAxisMinimum) &&
			Object.Equals(_YAxisScale, other._YAxisScale) &&
			Object.Equals(_StatisticsFormat, other._StatisticsFormat) &&
			Object.Equals(_Lines, other._Lines);
		}
		
		public override Int32 GetHashCode()
		{
			// XOR of every field's hash plus the base hash. A null _Title or _XAxisLabel would
			// throw here, and XAxisLabel's setter rejects null.
			return base.GetHashCode() ^
				_Annotations.GetHashCode() ^
				_AxisFormat.GetHashCode() ^
				_BitField.GetHashCode() ^
				_ChartType.GetHashCode() ^
				_CorrelationDataSets.GetHashCode() ^
				_CorrelationSeries.GetHashCode() ^
				_CorrelationStatistic.GetHashCode() ^
				_Geometry.GetHashCode() ^
				_NormalizationMethod.GetHashCode() ^
				_NormalizationReferenceIndex.GetHashCode() ^
				_TextFormat.GetHashCode() ^
				_Title.GetHashCode() ^
				_TitleFormat.GetHashCode() ^
				_XAxisLabel.GetHashCode() ^
				_YAxisMaximum.GetHashCode() ^
				_YAxisMinimum.GetHashCode() ^
				_YAxisScale.GetHashCode() ^
				_StatisticsFormat.GetHashCode() ^
				_Lines.GetHashCode();
		}
		
		public override Double GetMaximumHeight()
		{
			return _MaximumSize.Height;
		}
	
		public override Double GetMaximumWidth()
		{
			return _MaximumSize.Width;
		}

		public override Double GetMinimumHeight()
		{
			return _MinimumSize.Height;
		}
		
		public override Double GetMinimumWidth()
		{
			return _MinimumSize.Width;
		}

		/// <summary>
		/// Bounds are inclusive on both ends, so a size exactly at the minimum or maximum passes. A
		/// NaN height or width fails, because every comparison with NaN is false.
		/// </summary>
		public static Boolean IsValidSize(SizeM size)
		{
			return 
				size.Height <= _MaximumSize.Height &&
				size.Width <= _MaximumSize.Width &&
				size.Height >= _MinimumSize.Height &&
				size.Width >= _MinimumSize.Width;
		}

		/// <summary>
		/// Builds a new item attached to owner, then copies the same fields as CopyTo into the
		/// clone's freshly created parts.
		/// </summary>
		internal override SheetItem Clone(SheetItemNode owner)
		{
			if (owner == null) throw new ArgumentNullException("owner");
		
			var clone = new CorrelationSheetItem(owner);

			_Annotations.CopyTo(clone._Annotations);
			_Lines.CopyTo(clone._Lines);
			_AxisFormat.CopyTo(clone._AxisFormat);
			_BitField.CopyTo(clone._BitField);
			clone._ChartType = _ChartType;
			_CorrelationDataSets.CopyTo(clone._CorrelationDataSets);
			_CorrelationSeries.CopyTo(clone._CorrelationSeries);
			clone._CorrelationStatistic = _CorrelationStatistic; 	
			clone._Geometry = _Geometry;
			clone._NormalizationMethod = _NormalizationMethod;
			clone._NormalizationReferenceIndex = _NormalizationReferenceIndex;
			_TextFormat.CopyTo(clone._TextFormat);			
			clone._Title = _Title;
			_TitleFormat.CopyTo(clone._TitleFormat);
			_StatisticsFormat.CopyTo(clone._StatisticsFormat);
			clone._XAxisLabel = _XAxisLabel;
			clone._YAxisMaximum = _YAxisMaximum;
			clone._YAxisMinimum = _YAxisMinimum;
			clone._YAxisScale = _YAxisScale;
	
			return clone;
		}
	
		/// <summary>
		/// Each list and collection is created with this item as its parent, so items never share
		/// them.
		/// </summary>
		internal CorrelationSheetItem(SheetItemNode owner) : base(owner)
		{
			_Annotations = new AnnotationList(this);
			_Lines = new LineItemList(this);
			_AxisFormat = new TextFormat();
			// The constants passed in make up the initial flags. When DefaultIsHighContrast is
			// false a 0 is passed instead, which adds no bit, so selection, grid, statistics,
			// align focus and the custom title and label flags stay off.
			_BitField = new BitField(
				COMPUTE_Y_AXIS_MAXIMUM,
				DefaultIsHighContrast ? IS_HIGH_CONTRAST : 0,
				SHOW_LEGEND,
				SHOW_TICK_MARKS,
				SHOW_Y_AXIS_LABEL
			);
			_ChartType = ChartType.Line;
			_CorrelationDataSets = new CorrelationDataSetCollection(this);
			_CorrelationSeries = new CorrelationSeriesCollection(this);
			_CorrelationStatistic = CorrelationStatistic.ArithmeticMean;
			_Geometry = _DefaultGeometry;
			_NormalizationMethod = CorrelationNormalizationMethod.None;
			_TextFormat = new TextFormat();
			// Title and label start empty rather than null, so the hash computation never meets a
			// null string unless one is assigned later.
			_Title = String.Empty;
			_TitleFormat = new TextFormat();
			_XAxisLabel = String.Empty;
			_StatisticsFormat = new TextFormat();
			// The formats are created empty above, then filled from the shared defaults, so later
			// edits to one item's formats do not touch the defaults or other items.
			DefaultAxisFormat.CopyTo(_AxisFormat);
			DefaultTextFormat.CopyTo(_TextFormat);
			DefaultTitleFormat.CopyTo(_TitleFormat);
			DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
		}
		
		/// <summary>
		/// Returns the exception rather than throwing it, leaving the caller to throw. A result of
		/// null means the label is acceptable.
		/// </summary>
		private static Exception IsValidLabel(String value)
		{
			if (value == null) return new ArgumentNullException("value");
			if (value.Length > MaximumLabelLength) return new ArgumentException("value too large");
			
			return null;
		}
	}
}
