using System;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;
using System.Windows;
namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Display a table of cytometer settings (PMTs, voltadges, etc).
	/// </summary>
    public sealed partial class CytoSettingsSheetItem : SheetItem, IEquatable<CytoSettingsSheetItem>, IDisplaysEvents
    {
        #region KALUZA-SIDE VARIABLES

        /// <summary>
        /// Size of the CytoSettings item.
        /// </summary>
        public SizeM TableHeaderSize { get; set; }

        public double DesColumnHeight { get; set; }
        int _DetectorsCount;
        int _SpilloverCount;

        /// <summary>
        /// The counts stay 0 until this is called, so GetVisualTableSize reports only fixed rows
        /// and 2 columns before then.
        /// </summary>
        public void SetItemData(int detectorsCount, int spilloverCount)
        {
            _DetectorsCount = detectorsCount;
            _SpilloverCount = spilloverCount;
        }


        /// <summary>
        /// Item number of lines for controling the Header height of Cyto Setting Item; only for Visual Basic.
        /// </summary>
        /// <returns></returns>
        public int GetVisualBasicDescriptionLineCount()
        {

            // Counts header description lines. The data set name takes one line, and the cytometer
            // name and acquisition date share a second line, so the result is 0, 1 or 2.
            var count = 0;
            if (this.IsShowDataSetName)
                count = count + 1;
            if (this.IsShowCytoName || this.IsShowAcquisitionDate)
                count = count + 1;

            return count;
        }

        //Size of the table in terms of the number of the items (see TableSheetItem.cs) 
        public SizeM GetVisualTableSize(bool isShowDiscriminator)
        {
           
            // Rows and columns are item counts, not units. For example, with settings and
            // discriminator on, compensation on, 5 spillover rows and 6 detectors, the result is
            // 10 rows and 8 columns.
            int row =  0;
            if (IsShowSettings)
            {
                // The settings block takes 3 rows, or 4 when the discriminator row is shown.
                row = isShowDiscriminator ? row + 4 : row + 3; 

            }    
            // The compensation block adds one header row plus one row per spillover entry.
            if (IsShowCompensation)
                row = row + _SpilloverCount + 1;

           // The column count depends only on the detector count (plus 2) and does not change with
           // the display flags. It goes first because SizeM takes width, then height.
           int col = _DetectorsCount + 2; 

           return new SizeM(col,  row); 
        }

        #endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="CytoSettingsSheetItem"/> class for MVVM.
		/// </summary>
        public CytoSettingsSheetItem() : this(null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="CytoSettingsSheetItem"/> class for addition to a sheet item node.
		/// </summary>
		/// <param name="owner">Sheet item node that might hold this.</param>
		internal CytoSettingsSheetItem(SheetItemNode owner)
            : base(owner)
		{
			// Without an owner there is no Protocol, so the data set reference stays null and the
			// DataSetRef setter will refuse any value for this instance.
			_DataSetRef = ((Protocol == null) ? null : Protocol.DataSetRefs.Default);
			_Geometry = _DefaultGeometry;
			_Title = string.Empty;

			_TextFormat = new TextFormat();
			_StatisticsFormat = new TextFormat();
			_TitleFormat = new TextFormat();
			_AxisFormat = new TextFormat();

			DefaultAxisFormat.CopyTo(_AxisFormat);
			DefaultTextFormat.CopyTo(_TextFormat);
            // This must follow the copy from DefaultTextFormat, because that copy would otherwise
            // overwrite the 8-point body font size.
            _TextFormat.FontSize = 8.0;
			DefaultTitleFormat.CopyTo(_TitleFormat);
			DefaultStatisticsFormat.CopyTo(_StatisticsFormat);

			// _MaximumSize is static, so this assignment changes the limit for every instance and
			// for the static MaximumWidth/MaximumHeight. Ownerless instances keep the limits from
			// Settings.
			if (owner != null)
				_MaximumSize = CalculateMaxItemSize();
		}

		/// <summary>
		/// Gets or sets the data set reference for this sheet item.
		/// </summary>
		/// <value>The data set reference for this sheet item.</value>
		public DataSetRef DataSetRef
		{
			get { return _DataSetRef; }
			set
			{
				// Order matters here. A null value is rejected first, then an item with no
				// protocol, then a value whose owner's owner is not this item's protocol.
				if (value == null)
					throw new ArgumentNullException("value");
				if (_DataSetRef == null)
					throw new ArgumentException("this sheet item does not belong to a protocol");
				if (!ReferenceEquals(Protocol, value.Owner.Owner))
					throw new ArgumentException("value does not belong to the same protocol as this sheet item");

				Constrained<CytoSettingsSheetItem>(this, t => t._DataSetRef = value);
			}
		}

		#region Methods

        /// <summary>
        /// Never rejects a gate; it always returns null.
        /// </summary>
        SELRODEX.Kaluza.Core.KaluzaMessage CanAdd(Gate gate)
		{
			return null;
		}

		internal override SheetItem Clone(SheetItemNode owner)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");

            // Building the copy with its owner first sets its defaults and size limit. The fields
            // below then overwrite that state.
            CytoSettingsSheetItem sheetItem = new CytoSettingsSheetItem(owner);
			Protocol protocol = owner.Sheet._Owner._Owner;
			// The default data set is the fallback used when the source has no reference.
			// Otherwise the reference with the same Index is looked up in the target protocol.
			DataSetRef dataSetRef = sheetItem.Protocol.DataSetRefs.Default;

			if (_DataSetRef != null)
				dataSetRef = sheetItem.Protocol.DataSetRefs.Find(_DataSetRef.Index);

			// Formats are copied into the copy's own TextFormat instances because those fields are
			// readonly and cannot be reassigned.
			_AxisFormat.CopyTo(sheetItem._AxisFormat);
			_BitField.CopyTo(sheetItem._BitField);
			sheetItem._DataSetRef = dataSetRef;
			sheetItem._Geometry = _Geometry;
			_TextFormat.CopyTo(sheetItem._TextFormat);
			_StatisticsFormat.CopyTo(sheetItem._StatisticsFormat);
			sheetItem._Title = _Title;
			_TitleFormat.CopyTo(sheetItem._TitleFormat);

			return sheetItem;
		}

        //仮の配置
        public SizeM CalculateMaxItemSize()
        {
            SizeM maxSize = new SizeM(double.PositiveInfinity, double.PositiveInfinity);
            // Owner must not be null here. Only a ReportSheet bounds the size, to its page size;
            // any other sheet leaves both limits at positive infinity.
            if (Owner.Sheet as ReportSheet != null)
            {
                ReportSheet reportSheet = (ReportSheet)Owner.Sheet;
                SizeM pageSize = reportSheet.PageSize;
                // The page size is in inches, as the item's size is.
                maxSize.Width = pageSize.Width;
                maxSize.Height = reportSheet.PageSize.Height;
            }

            return maxSize;
        }


		/// <summary>
		/// Returns the maximum height for this sheet item.
		/// </summary>
		/// <returns>The maximum height for this sheet item.</returns>
		public override double GetMaximumHeight()
		{
			return _MaximumSize.Height;
		}

		/// <summary>
		/// Returns the maximum width for this sheet item.
		/// </summary>
		/// <returns>The maximum width for this sheet item.</returns>
		public override double GetMaximumWidth()
		{
			return _MaximumSize.Width;
		}

		/// <summary>
		/// Returns the minimum height for this sheet item.
		/// </summary>
		/// <returns>The minimum height for this sheet item.</returns>
		public override double GetMinimumHeight()
		{
			return _MinimumSize.Height;
		}

		/// <summary>
		/// Returns the minimum width for this sheet item.
		/// </summary>
		/// <returns>The minimum width for this sheet item.</returns>
		public override double GetMinimumWidth()
		{
			return _MinimumSize.Width;
		}

		/// <summary>
		/// Gets the maximum height of all sheet item's of this type.
		/// </summary>
		/// <value>The maximum height of all sheet item's of this type.</value>
		public static double MaximumHeight
		{
			get { return _MaximumSize.Height; }
		}

		/// <summary>
		/// Gets the maximum width of all sheet item's of this type.
		/// </summary>
		/// <value>The maximum width of all sheet item's of this type.</value>
		public static double MaximumWidth
		{
			get { return _MaximumSize.Width; }
		}

		/// <summary>
		/// Gets the minimum height of all sheet item's of this type.
		/// </summary>
		/// <value>The minimum height of all sheet item's of this type.</value>
		public static double MinimumHeight
		{
			get { return _MinimumSize.Height; }
		}

		/// <summary>
		/// Gets the minimum width of all sheet item's of this type.
		/// </summary>
		/// <value>The minimum width of all sheet item's of this type.</value>
		public static double MinimumWidth
		{
			get { return _MinimumSize.Width; }
		}

		/// <summary>
		/// Provides the default Size for this SheetItem.
		/// </summary>
		public static SizeM DefaultSize
		{
			get { return _DefaultGeometry.Size; }
		}
		#endregion

		#region IDisplaysEvent

		/// <summary>
		/// Gets a value indicating whether this item is selected.
		/// </summary>
		public override bool IsSelected
		{
			get { return _BitField.Get(IS_SELECTED); }
			set { _BitField.Set(IS_SELECTED, value); }
		}

		public override bool IsAlignFocus
		{
			get { return _BitField.Get(IS_ALIGN_FOCUS); }
			set { _BitField.Set(IS_ALIGN_FOCUS, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the data set name in the title.
		/// </summary>
		/// <value><c>true</c> to show the data set name in the title, otherwise <c>false</c>.</value>
		public bool ShowDataSetNameInTitle
		{
			get { return _BitField.Get(_ShowDataSetNameInTitle); }
			set { _BitField.Set(_ShowDataSetNameInTitle, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to the gate logic.
		/// </summary>
		/// <value><c>true</c> to show the gate logic, otherwise <c>false</c>.</value>
		public bool ShowLogic
		{
			get { return _BitField.Get(_ShowLogic); }
			set { _BitField.Set(_ShowLogic, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the statistics.
		/// </summary>
		/// <value><c>true</c> to show the statistics, otherwise <c>false</c>.</value>
		public bool ShowStatistics
		{
			get { return _BitField.Get(_ShowStatistics); }
			set { _BitField.Set(_ShowStatistics, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the all item totals.
		/// </summary>
		/// <value><c>true</c> to show the all item totals, otherwise <c>false</c>.</value>
		public bool ShowTotals
		{
			get { return _BitField.Get(_ShowTotals); }
			set { _BitField.Set(_ShowTotals, value); }
		}

		/// <summary>
		/// Obsolete. Please use <see cref="ShowTotals"/>.
		/// </summary>
		/// <value><c>true</c> to show the all item totals, otherwise <c>false</c>.</value>
		public bool ShowTheAllItem
		{
			get { return ShowTotals; }
			set { ShowTotals = value; }
		}

		#endregion

		#region Layout

		/// <summary>
		/// Gets or sets the layer for this sheet item.
		/// </summary>
		/// <value>The layer for this sheet item.</value>
		public override Int32 Layer
		{
			get { return _Geometry.Layer; }
			// Geometry is replaced with a modified copy rather than changed in place. The same
			// holds for Location, Page and Size below.
			set { _Geometry = _Geometry.CopySetLayer(value); }
		}

		/// <summary>
		/// Gets or sets the location of this sheet item.
		/// </summary>
		/// <value>The location of this sheet item.</value>
		public override PointM Location
		{
			get { return _Geometry.Location; }
			set { _Geometry = _Geometry.CopySetLocation(value); }
		}

		/// <summary>
		/// Gets or sets the page for this sheet item.
		/// </summary>
		/// <value>The page for this sheet item.</value>
		public override Int32 Page
		{
			get { return _Geometry.Page; }
			set { _Geometry = _Geometry.CopySetPage(value); }
		}

		/// <summary>
		/// Gets or sets the size of this sheet item.
		/// </summary>
		/// <value>The size of this sheet item.</value>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="value"/> is &gt;<see cref="MaximumHeight"/> or <see cref="MaximumWidth"/>, or &lt;<see cref="MinimumHeight"/> or <see cref="MinimumWidth"/>.</exception>
		public override SizeM Size
		{
			get { return _Geometry.Size; }
			set
			{
                // A size outside the inclusive min/max bounds throws, and the geometry is left
                // unchanged.
                if (!CheckSize(value)) throw new ArgumentOutOfRangeException("value");
				_Geometry = _Geometry.CopySetSize(value);
			}
		}

		/// <summary>
		/// Gets or sets the title for this sheet item.
		/// </summary>
		/// <value>The title for this sheet item.</value>
		public override String Title
		{
			get { return _Title; }
			set
			{
				// IsValidTitle returns the exception to throw instead of throwing it itself, so an
				// invalid title leaves _Title untouched.
				Exception e = IsValidTitle(value);

				if (e != null)
					throw e;

				Constrained<CytoSettingsSheetItem>(this, t => t._Title = value);
			}
		}

		#endregion

		#region TextFormatting

		/// <summary>
		/// Gets the text and display formatting for statistic items.
		/// </summary>
		/// <value>The text and display formatting for statistic items.</value>
		public override TextFormat TextFormat
		{
			get { return _TextFormat; }
		}

		/// <summary>
		/// Gets the text formatting for statistics values.
		/// </summary>
		/// <value>The text and display formatting for the statistics values.</value>
		public override TextFormat StatisticsFormat
		{
			get { return _StatisticsFormat; }
		}

		/// <summary>
		/// Gets the text formatting for axes.
		/// </summary>
		/// <value>The text and display formatting for axes.</value>
		public override TextFormat AxisFormat
		{
			get { return _AxisFormat; }
		}

		/// <summary>
		/// Gets the title formatting for the statistics.
		/// </summary>
		/// <value>The title formatting for the statistics.</value>
		public override TextFormat TitleFormat
		{
			get { return _TitleFormat; }
		}
		#endregion

		#region ISheetItem Members

		/// <summary>
		/// Accepts a <see cref="ISheetItemVisitor"/>.
		/// </summary>
		/// <param name="visitor">The <see cref="ISheetItemVisitor"/> to accept.</param>
		public override void Accept(ISheetItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Checks that this sheet item can be set with the supplied <see cref="Size"/>.
		/// </summary>
		/// <param name="size">A <see cref="Size"/> to check against.</param>
		/// <returns><c>true</c> is the <see cref="SheetItem"/> supports the supplied <see cref="Size"/>, otherwise <c>false</c>.</returns>
		public override Boolean CheckSize(SizeM size)
		{
			return IsValidSize(size);
		}

		public void CopyTo(CytoSettingsSheetItem other, DataSetRef destinationDataSet)
		{
			if (other == null) throw new ArgumentNullException("other");
			if (destinationDataSet == null) throw new ArgumentNullException("destinationDataSet");
			Protocol protocol = destinationDataSet.Owner.Owner;
			_AxisFormat.CopyTo(other._AxisFormat);
			_BitField.CopyTo(other._BitField);
			// The destination always takes destinationDataSet, whatever reference this item holds.
			other._DataSetRef = destinationDataSet;
			other._Geometry = _Geometry;
			_TextFormat.CopyTo(other._TextFormat);
			_StatisticsFormat.CopyTo(other._StatisticsFormat);
			other._Title = _Title;
			_TitleFormat.CopyTo(other._TitleFormat);
		}

		/// <summary>
		/// Indicates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="obj">Another object to compare to.</param>
		/// <returns><c>true</c> if <paramref name="obj"/> and this instance are the same type and represent the same value; otherwise, false.</returns>
		public override Boolean Equals(Object obj)
		{
			return Equals(obj as CytoSettingsSheetItem);
		}

		/// <summary>
		/// Indicates whether the current sheet item is equal to another sheet item.
		/// </summary>
		/// <param name="other">A <see cref="SheetItem"/> to compare with this object.</param>
		/// <returns>true if the current sheet item is equal to the <paramref name="other"/> parameter; otherwise, false.</returns>
		public override Boolean Equals(SheetItem other)
		{
			return Equals(other as CytoSettingsSheetItem);
		}

		/// <summary>
		/// Indicates whether the current <see cref="CytoSettingsSheetItem"/> is equal to another <see cref="CytoSettingsSheetItem"/>.
		/// </summary>
		/// <param name="other">A <see cref="CytoSettingsSheetItem"/> to compare with this object.</param>
		/// <returns>true if the current <see cref="CytoSettingsSheetItem"/> is equal to the <paramref name="other"/> parameter; otherwise, false.</returns>
		public Boolean Equals(CytoSettingsSheetItem other)
		{
			// Data set references are compared by index only, so items in different protocols can
			// be equal when their indexes match.
			return (other != null)
                && Object.Equals(_AxisFormat, other._AxisFormat)
				&& Object.Equals(_BitField, other._BitField)
				&& DataSetRef.IndexEquals(_DataSetRef, other._DataSetRef)
				&& Object.Equals(_Geometry, other._Geometry)
				&& Object.Equals(_TextFormat, other._TextFormat)
                && Object.Equals(_Title, other._Title)
				&& Object.Equals(_TitleFormat, other._TitleFormat)
				&& Object.Equals(_StatisticsFormat, other._StatisticsFormat);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override Int32 GetHashCode()
		{
			// A null data set reference counts as 0, matching the null handling in equality.
			return base.GetHashCode() ^ _BitField.GetHashCode() ^ (_DataSetRef == null ? 0 : _DataSetRef.Index.GetHashCode()) ^ _Geometry.GetHashCode() ^ _TextFormat.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="SizeM"/> is valid for a <see cref="CytoSettingsSheetItem"/>.
		/// </summary>
		/// <param name="size">The <see cref="Size"/> to check.</param>
		/// <returns><c>true</c> is the specified <see cref="SizeM"/> is valid for a <see cref="CytoSettingsSheetItem"/>, otherwise <c>false</c>.</returns>
		public static Boolean IsValidSize(SizeM size)
		{
			// All four bounds are inclusive. An item created without an owner checks against the
			// Settings limits; after an owned item is created, the page-based limits apply.
			return size.Height <= _MaximumSize.Height &&
				size.Width <= _MaximumSize.Width &&
				size.Height >= _MinimumSize.Height &&
				size.Width >= _MinimumSize.Width;
		}
		#endregion

		#region CytoSetting Genenral
		/// <summary>
		/// Gets or sets a value indicating whether to show the cytometer name.
		/// </summary>
		/// <value><c>true</c> to show the cytometer name, otherwise <c>false</c>.</value>
		public bool IsShowCytoName
		{
			get { return _BitField.Get(_IsShowCytoName); }
			set { _BitField.Set(_IsShowCytoName, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the date acquired.
		/// </summary>
		/// <value><c>true</c> to show the date acquired, otherwise <c>false</c>.</value>
		public bool IsShowAcquisitionDate
		{
			get { return _BitField.Get(_IsShowAcquisitionDate); }
			set { _BitField.Set(_IsShowAcquisitionDate, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the CytometerSetting Table.
		/// </summary>
		/// <value><c>true</c> to show the CytometerSetting Table, otherwise <c>false</c>.</value>
		public bool IsShowSettings
		{
			get { return _BitField.Get(_IsShowSettings); }
			set { _BitField.Set(_IsShowSettings, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the Compensation Table.
		/// </summary>
		/// <value><c>true</c> show the Compensation Table, otherwise <c>false</c>.</value>
		public bool IsShowCompensation
		{
			get { return _BitField.Get(_IsShowCompensation); }
			set { _BitField.Set(_IsShowCompensation, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the DataSetName.
		/// </summary>
		/// <value><c>true</c> to show the data set name, otherwise <c>false</c>.</value>
		public bool IsShowDataSetName
		{
			get { return _BitField.Get(_IsShowDataSetName); }
			set { _BitField.Set(_IsShowDataSetName, value); }
		}

		/// <summary>
		/// Use this Flag to check if .RcsPlt is containing a Cytometer Settings Item that is missing the specialized fields that it is meant to have
		/// </summary>
		public bool IsNeedResize
		{
			get { return _BitField.Get(_IsNeedResize); }
			set { _BitField.Set(_IsNeedResize, value); }
		}
		#endregion

		#region Internals

		internal BitField BitField
		{
			get { return _BitField; }
		}

		internal String CanonicalGeometry
		{
			get { return _Geometry.Canonical; }
			// The canonical string is parsed with the default geometry's size supplied to
			// Geometry.CreateFromCanonical.
			set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
		}
		#endregion

		#region Privates

		/// <summary>
		/// These sizes come from the application Settings defaults for information sheet items.
		/// </summary>
		static readonly Geometry _DefaultGeometry = new Geometry(new SizeM(Settings.Default.DefaultInformationSheetItemWidth, Settings.Default.DefaultInformationSheetItemHeight));
		static SizeM _MaximumSize = new SizeM(Settings.Default.MaximumInformationSheetItemWidth, Settings.Default.MaximumInformationSheetItemHeight);
		static readonly SizeM _MinimumSize = new SizeM(Settings.Default.MinimumInformationSheetItemWidth, Settings.Default.MinimumInformationSheetItemHeight);
        #endregion

    }
}
