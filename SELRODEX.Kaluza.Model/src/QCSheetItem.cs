/*
 * A QC sheet item holding selection and align-focus flags in a BitField, a geometry (layer,
 * location, page and size), a title, four text formats, a date-time format, and an optional QC
 * index and QC plot settings. The constructor gives each format its own instance, filled from the
 * SheetItem defaults. Geometry setters replace _Geometry with the value returned by its CopySet
 * methods, and Size is limited by IsValidSize to bounds read from settings. Clone builds a new
 * item under the given owner and fills it through CopyTo. Equals, GetHashCode and CopyTo all treat
 * the index and settings as possibly null.
 */
using System;

namespace SELRODEX.Kaluza.Model
{
	public class QCSheetItem : SheetItem
	{
		#region Constructors

		/// <summary>
		/// Creates an item with no owner node.
		/// </summary>
		public QCSheetItem()
			: this(null)
		{
		}

		internal QCSheetItem(SheetItemNode owner)
			: base(owner)
		{
			this._AxisFormat = new TextFormat();
			this._StatisticsFormat = new TextFormat();
			this._BitField = new BitField();
			this._Geometry = _DefaultGeometry;
			this._TextFormat = new TextFormat();
			this._TitleFormat = new TextFormat();
			this._Title = String.Empty;
			this._DateTimeFormat = DateTimeFormat.ShortDate;

			// The defaults are copied into the item's own format instances, so later edits to this
			// item leave the shared defaults unchanged.
			SheetItem.DefaultAxisFormat.CopyTo(_AxisFormat);
			SheetItem.DefaultTextFormat.CopyTo(_TextFormat);
			SheetItem.DefaultTitleFormat.CopyTo(_TitleFormat);
			SheetItem.DefaultStatisticsFormat.CopyTo(_StatisticsFormat);

		}

		#endregion Constructors

		#region Public

		public override TextFormat AxisFormat
		{
			get
			{
				return this._AxisFormat;
			}
		}

		public override TextFormat StatisticsFormat
		{
			get
			{
				return this._StatisticsFormat;
			}
		}

		internal BitField BitField
		{
			get
			{
				return this._BitField;
			}
		}

		internal string CanonicalGeometry
		{
			get
			{
				return this._Geometry.Canonical;
			}
			set
			{
				// Rebuilds the geometry from its canonical string, passing the default QC item
				// size to CreateFromCanonical.
				this._Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value);
			}
		}

		public override bool IsSelected
		{
			get { return this._BitField.Get(IS_SELECTED); }
			set { this._BitField.Set(IS_SELECTED, value); }
		}

		public override bool IsAlignFocus
		{
			get { return this._BitField.Get(IS_ALIGN_FOCUS); }
			set { this._BitField.Set(IS_ALIGN_FOCUS, value); }
		}

		public override int Layer
		{
			get
			{
				return this._Geometry.Layer;
			}
			set
			{
				this._Geometry = this._Geometry.CopySetLayer(value);
			}
		}

		public override PointM Location
		{
			get
			{
				return this._Geometry.Location;
			}
			set
			{
				this._Geometry = this._Geometry.CopySetLocation(value);
			}
		}

		public override int Page
		{
			get
			{
				return this._Geometry.Page;
			}
			set
			{
				this._Geometry = this._Geometry.CopySetPage(value);
			}
		}

		public override SizeM Size
		{
			get
			{
				return this._Geometry.Size;
			}
			set
			{
				// A size outside the inclusive bounds throws ArgumentOutOfRangeException and
				// leaves the geometry unchanged.
				if (!CheckSize(value))
				{
					throw new ArgumentOutOfRangeException("value");
				}
				this._Geometry = this._Geometry.CopySetSize(value);
			}
		}

		public override TextFormat TextFormat
		{
			get
			{
				return this._TextFormat;
			}
		}

		public override string Title
		{
			get
			{
				return this._Title;
			}
			set
			{
				// IsValidTitle returns an exception instead of throwing it; a non-null result is
				// thrown here before anything is written.
				var reason = SheetItem.IsValidTitle(value);
				if (reason != null)
				{
					throw reason;
				}
				// The new title is written to the item SheetItem.Constrained supplies, not
				// directly to this.
				SheetItem.Constrained(this, a =>
				{
					a._Title = value;
				});
			}
		}

		public override TextFormat TitleFormat
		{
			get
			{
				return this._TitleFormat;
			}
		}

		public override void Accept(ISheetItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override bool CheckSize(SizeM size)
		{
			return IsValidSize(size);
		}

		public DateTimeFormat DateTimeFormat
		{
			get { return this._DateTimeFormat; }
			set { this._DateTimeFormat = value; }
		}
		public override bool Equals(object obj)
		{
			return this.Equals(obj as QCSheetItem);
		}

		public override bool Equals(SheetItem other)
		{
			// Any SheetItem that is not a QCSheetItem becomes null here and compares as unequal.
			return this.Equals(other as QCSheetItem);
		}

		internal override SheetItem Clone(SheetItemNode owner)
		{
			// The new item is created under owner and then receives all of its values through
			// CopyTo.
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}

			var qcsi = new QCSheetItem(owner);
			this.CopyTo(qcsi);
			return qcsi;
		}

		public override int GetHashCode()
		{
			int result = base.GetHashCode()
				^ this._AxisFormat.GetHashCode()
				^ this._BitField.GetHashCode()
				^ this._DateTimeFormat.GetHashCode()
				^ this._Geometry.GetHashCode()
				^ this._TextFormat.GetHashCode()
				^ this._Title.GetHashCode()
				^ this._TitleFormat.GetHashCode()
				^ this._StatisticsFormat.GetHashCode();

			// The index and QC settings are optional; each is mixed into the hash only when
			// present.
			if (_Index != null)
				result ^= _Index.GetHashCode();

			if (QCSettings != null)
				result ^= QCSettings.GetHashCode();

			return result;
		}

		/// <summary>
		/// Compares formats, flags, date format, geometry and title first, then the optional index
		/// and settings: two nulls match, and null against a value does not.
		/// UpdateComputeIsRequired is not compared.
		/// </summary>
		public bool Equals(QCSheetItem other)
		{
			bool result = other != null
				   && object.Equals(this._AxisFormat, other._AxisFormat)
					&& object.Equals(this._BitField, other._BitField)
					&& object.Equals(this._DateTimeFormat, other._DateTimeFormat)
					&& object.Equals(this._Geometry, other._Geometry)
					&& object.Equals(this._TextFormat, other._TextFormat)
					&& object.Equals(this._Title, other._Title)
					&& object.Equals(this._TitleFormat, other._TitleFormat)
					&& object.Equals(this._StatisticsFormat, other._StatisticsFormat);

			if (!result)
				return result;

			if (_Index == null)
			{
				if (other._Index != null)
				{
					return false;
				}
			}
			else
			{
				// result is true at this point, so it simply becomes the index comparison.
				result = _Index.Equals(other._Index);
			}

			if (QCSettings == null)
			{
				if (other.QCSettings != null)
				{
					return false;
				}
			}
			else
			{
				result = result && QCSettings.Equals(other.QCSettings);
			}
			return result;
		}

		public void CopyTo(QCSheetItem other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			// The format fields are read-only, so their values are copied into other's existing
			// instances, while the geometry value is assigned as is.
			this._AxisFormat.CopyTo(other._AxisFormat);
			this._BitField.CopyTo(other._BitField);
			other._DateTimeFormat = this._DateTimeFormat;
			other._Geometry = this._Geometry;
			this._TextFormat.CopyTo(other._TextFormat);
			other._Title = this._Title;
			this._TitleFormat.CopyTo(other._TitleFormat);
			this._StatisticsFormat.CopyTo(other._StatisticsFormat);
			other.UpdateComputeIsRequired = this.UpdateComputeIsRequired;
			// An index already on other is reused and overwritten, a missing one is created, and a
			// null index here clears other's; QC settings follow the same rule.
			if (this._Index != null)
			{
				if (other._Index == null)
				{
					other._Index = new QCIndex();
				}
				this._Index.CopyTo(other._Index);
			}
			else
			{
				other._Index = null;
			}

			if (this.QCSettings != null)
			{
				if (other.QCSettings == null)
				{
					other.QCSettings = new QCLJPlotSettings();
				}
				this.QCSettings.CopyTo(other.QCSettings);
			}
			else
			{
				other.QCSettings = null;
			}
		}

		public override double GetMaximumHeight()
		{
			return _MaximumSize.Height;
		}

		public override double GetMaximumWidth()
		{
			return _MaximumSize.Width;
		}

		public override double GetMinimumHeight()
		{
			return _MinimumSize.Height;
		}

		public override double GetMinimumWidth()
		{
			return _MinimumSize.Width;
		}

		public static SizeM DefaultSize
		{
			get
			{
				return _DefaultGeometry.Size;
			}
		}

		#endregion Public

		#region Statics

		/// <summary>
		/// Both bounds are inclusive. A size equal to the minimum or maximum in each dimension
		/// passes, and any dimension outside either bound rejects it.
		/// </summary>
		public static bool IsValidSize(SizeM size)
		{
			if (size.Height <= _MaximumSize.Height && size.Width <= _MaximumSize.Width)
			{
				if (size.Height >= _MinimumSize.Height && size.Width >= _MinimumSize.Width)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Default, maximum and minimum sizes come from application settings and are read once when
		/// the type is first used.
		/// </summary>
		private static readonly Geometry _DefaultGeometry = new Geometry(new SizeM(Properties.Settings.Default.DefaultQCSheetItemWidth, Properties.Settings.Default.DefaultQCSheetItemHeight));
		private static readonly SizeM _MaximumSize = new SizeM(Properties.Settings.Default.MaximumQCSheetItemWidth, Properties.Settings.Default.MaximumQCSheetItemHeight);
		private static readonly SizeM _MinimumSize = new SizeM(Properties.Settings.Default.MinimumQCSheetItemWidth, Properties.Settings.Default.MinimumQCSheetItemHeight);

		#endregion Statics

		#region Extra QC

		/// <summary>
		/// Copied by CopyTo but not part of Equals or the hash.
		/// </summary>
		public bool UpdateComputeIsRequired
		{
			get { return _UpdateComputeIsRequired; }
			set { _UpdateComputeIsRequired = value; }
		}

		public QCIndex EvaluatedIndex
		{
			get { return _Index; }
			set { _Index = value; }
		}

		public QCLJPlotSettings QCSettings { get; set; }

		#endregion Extra QC

		#region Private

		/// <summary>
		/// Keys into _BitField for the two flags, which take part in equality through the BitField
		/// comparison.
		/// </summary>
		private const int IS_SELECTED = 1;
		private const int IS_ALIGN_FOCUS = 2;
		private readonly TextFormat _AxisFormat;
		private readonly TextFormat _StatisticsFormat;
		private readonly BitField _BitField;
		private Geometry _Geometry;
		private readonly TextFormat _TextFormat;
		private string _Title;
		private readonly TextFormat _TitleFormat;
		private DateTimeFormat _DateTimeFormat;
		private bool _UpdateComputeIsRequired;
		private QCIndex _Index;

		#endregion Private
	}
}
