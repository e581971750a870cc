/*
 * Models one statistics element on a sheet: display flags packed into a bit field, placement in a
 * geometry value, four text formats, a data set reference, a gate list, population statistics, and
 * per-parameter statistics kept by a companion wrapper class. The flag and geometry properties
 * read and write those fields, and the size setter checks static bounds built from application
 * settings. CopyTo and Clone copy every part into another item, re-resolving the data set and each
 * gate in the target protocol rather than copying references. Equality compares the same fields,
 * matching data sets by index. The wrapper stores statistics per parameter name and scale, copies
 * them deeply, and can list the parameters and scales that show a chosen statistic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Sheet item whose visible options live in one BitField and whose placement lives in one
	/// Geometry value; the gate list and parameter statistics wrapper both hold a reference back to
	/// this instance.
	/// </summary>
	public sealed class StatisticsSheetItem :
		SheetItem,
		IDisplaysEvents,
		IDisplaysStatistics,
		IEquatable<StatisticsSheetItem>
	{
		/// <summary>
		/// One bit per flag, so several flags share one integer: a selected item that shows totals
		/// has 1 | 16 = 17.
		/// </summary>
		const int IS_SELECTED = 1 << 0;
		const int SHOW_DATA_SET_NAME_IN_TITLE = 1 << 1;
		const int SHOW_LOGIC = 1 << 2;
		const int SHOW_STATISTICS = 1 << 3;
		const int SHOW_TOTALS = 1 << 4;
		const int IS_ALIGN_FOCUS = 1 << 5;

		/// <summary>
		/// Backing store for IsSelected, IsAlignFocus and the four Show flags; CopyTo, Clone and
		/// Equals treat it as a single unit.
		/// </summary>
		readonly BitField _BitField;
		internal BitField BitField
		{
			get
			{
                return _BitField;
            }
		}

		readonly TextFormat _AxisFormat;
		public override TextFormat AxisFormat
		{
			get
			{
                return _AxisFormat;
            }
		}

        DataSetRef _DataSetRef;
		public DataSetRef DataSetRef
		{
			get
			{
                return _DataSetRef;
            }

			set
			{
				// The value must be non-null, the item must already have a data set, and the value
				// must belong to the same protocol as the item. An item made by the parameterless
				// constructor has no protocol, so its DataSetRef stays null and every assignment
				// here throws.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if(_DataSetRef == null)
				{
					throw new ArgumentException("this sheet item does not belong to a protocol");
				}

				// The protocol is reached through two Owner steps from the data set reference; the
				// same path is used by CopyTo.
				if (Protocol != value.Owner.Owner)
				{
					throw new ArgumentException("value does not belong to the same protocol as this sheet item");
				}

                // The field is written only through Constrained, after all three checks pass.
                Constrained(this, _ => _._DataSetRef = value);
			}
		}

		GateOrder _GateOrder;
		public GateOrder GateOrder
		{
			get
			{
                return _GateOrder;
            }

			set
			{
                _GateOrder = value;
            }
		}

		/// <summary>
		/// Built in the constructor with a selector back to this field and CanAdd as the per-gate
		/// check; only the IPlotGateList view is exposed.
		/// </summary>
		PlotGateList<StatisticsSheetItem> _Gates;
		public IPlotGateList Gates
		{
			get
			{
                return _Gates;
            }
		}

		/// <summary>
		/// Holds size, location, layer and page together; each setter below replaces the whole
		/// value with the one returned by a CopySet method on it.
		/// </summary>
		Geometry _Geometry;
		public static SizeM DefaultSize
		{
			get
			{
                return _DefaultGeometry.Size;
            }
		}

		public override bool IsSelected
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

		public override bool IsAlignFocus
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

		public override int Layer
		{
			get
			{
                return _Geometry.Layer;
            }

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
                _Geometry = _Geometry.CopySetLocation(value);
            }
		}

		public static double MaximumHeight
		{
			get
			{
                return _MaximumSize.Height;
            }
		}

		public static double MaximumWidth
		{
			get
			{
                return _MaximumSize.Width;
            }
		}

		public static double MinimumHeight
		{
			get
			{
                return _MinimumSize.Height;
            }
		}

		public static double MinimumWidth
		{
			get
			{
                return _MinimumSize.Width;
            }
		}
		public override int Page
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

		public Core.Protocol.Point Offset { get; set; }

		public bool ShowDataSetNameInTitle
		{
			get
			{
                return _BitField.Get(SHOW_DATA_SET_NAME_IN_TITLE);
            }

			set
			{
                _BitField.Set(SHOW_DATA_SET_NAME_IN_TITLE, value);
            }
		}

		public bool ShowLogic
		{
			get
			{
                return _BitField.Get(SHOW_LOGIC);
            }

			set
			{
                _BitField.Set(SHOW_LOGIC, value);
            }
		}
        
		public bool ShowStatistics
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

		public bool ShowTotals
		{
			get
			{
                return _BitField.Get(SHOW_TOTALS);
            }

			set
			{
                _BitField.Set(SHOW_TOTALS, value);
            }
		}

		/// <summary>
		/// Second name for ShowTotals; both read and write the same SHOW_TOTALS bit.
		/// </summary>
		public bool ShowTheAllItem
		{
			get
			{
                return ShowTotals;
            }

			set
			{
                ShowTotals = value;
            }
		}

        /// <summary>
        /// Per-parameter, per-scale statistics; created in the constructor with this item as its
        /// owner.
        /// </summary>
        ParameterStatisticsWrapper _ParameterStatistics;
        public ParameterStatisticsWrapper ParameterStatistics
        {
            get
            {
                return _ParameterStatistics;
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
				// Bounds are inclusive and taken from the static minimum and maximum sizes, so a
				// width equal to the minimum is accepted and one just below it throws before the
				// geometry changes.
				if (!CheckSize(value))
				{
					throw new ArgumentOutOfRangeException("value");
				}

                _Geometry = _Geometry.CopySetSize(value);
            }
		}

        PopulationStatistics _PopulationStatistics;
		public PopulationStatistics Statistics
		{
			get
			{
                return _PopulationStatistics;
            }
		}

		readonly TextFormat _TextFormat;
		public override TextFormat TextFormat
		{
			get
			{
                return _TextFormat;
            }
		}

		readonly TextFormat _StatisticsFormat;
		public override TextFormat StatisticsFormat
		{
			get
			{
                return _StatisticsFormat;
            }
		}

		string _Title;
		public override string Title
		{
			get
			{
                return _Title;
            }

			set
			{
				// IsValidTitle returns the exception to throw instead of throwing itself; a null
				// result means the title is accepted.
				Exception e = IsValidTitle(value);
				if (e != null)
				{
					throw e;
				}
                Constrained(this, _ => _._Title = value);
			}
		}

		readonly TextFormat _TitleFormat;
		public override TextFormat TitleFormat
		{
			get
			{
                return _TitleFormat;
            }
		}

		/// <summary>
		/// Defaults and bounds come from application settings, read once when the type is
		/// initialised and shared by all instances.
		/// </summary>
		static readonly Geometry _DefaultGeometry = new Geometry(new SizeM(Properties.Settings.Default.DefaultStatisticsSheetItemWidth, Properties.Settings.Default.DefaultStatisticsSheetItemHeight));
		static readonly SizeM _MaximumSize = new SizeM(Properties.Settings.Default.MaximumStatisticsSheetItemWidth, Properties.Settings.Default.MaximumStatisticsSheetItemHeight);
		static readonly SizeM _MinimumSize = new SizeM(Properties.Settings.Default.MinimumStatisticsSheetItemWidth, Properties.Settings.Default.MinimumStatisticsSheetItemHeight);

		#region Constructors
		/// <summary>
		/// Passing a null owner leaves Protocol null, which in turn leaves the data set reference
		/// null.
		/// </summary>
		public StatisticsSheetItem()
			: this(null)
		{}
		#endregion

		#region Methods
		/// <summary>
		/// Handed to the gate list as its add check; it returns null for every gate.
		/// </summary>
		KaluzaMessage CanAdd(Gate gate)
		{
			return null;
		}

		public override void Accept(ISheetItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override bool CheckSize(SizeM size)
		{
			return IsValidSize(size);
		}

		/// <summary>
		/// Copies this item into another one that may belong to another protocol; each gate is
		/// looked up by name in the destination data set. If a gate has no match, the exception
		/// leaves other partly written: formats, flags, data set and gate order are already copied
		/// and its gate list is already cleared.
		/// </summary>
		public void CopyTo(StatisticsSheetItem other, DataSetRef destinationDataSet)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			if (destinationDataSet == null)
			{
				throw new ArgumentNullException("destinationDataSet");
			}

			// The destination protocol comes from the data set, not from other, so gates are
			// searched where destinationDataSet lives.
			Protocol protocol = destinationDataSet.Owner.Owner;

			_AxisFormat.CopyTo(other._AxisFormat);
			_BitField.CopyTo(other._BitField);
			other._DataSetRef = destinationDataSet;
			other._GateOrder = _GateOrder;
			// Clearing first makes the result hold exactly the matched gates, not a merge with
			// what other had.
			other._Gates.Clear();
			foreach (Gate gate in _Gates)
			{
				Gate matchingGate = protocol.Gates.Find(destinationDataSet, gate.Name);
				if (matchingGate == null)
				{
					throw new ArgumentException("gate does not exist in target protocol");
				}
				other._Gates.Add(matchingGate);
			}
			// Geometry is assigned rather than copied through a CopyTo call; later changes on
			// either item replace their own field through the CopySet methods.
			other._Geometry = _Geometry;
			_PopulationStatistics.CopyTo(other._PopulationStatistics);
            _ParameterStatistics.CopyTo(other._ParameterStatistics);
			_TextFormat.CopyTo(other._TextFormat);
			other._Title = _Title;
			_TitleFormat.CopyTo(other._TitleFormat);
            _StatisticsFormat.CopyTo(other._StatisticsFormat);
			// Offset is copied here, but Equals and GetHashCode do not compare it.
			other.Offset = Offset;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as StatisticsSheetItem);
		}

		/// <summary>
		/// A sheet item of another type becomes null through the cast, so the typed Equals returns
		/// false.
		/// </summary>
		public override bool Equals(SheetItem other)
		{
			return Equals(other as StatisticsSheetItem);
		}

		/// <summary>
		/// Compares every stored part field by field; data sets match when their indexes match, so
		/// items in different protocols can compare equal.
		/// </summary>
		public bool Equals(StatisticsSheetItem other)
		{
			return
				other != null &&

				Equals(_AxisFormat, other._AxisFormat) &&
				Equals(_BitField, other._BitField) &&
				DataSetRef.IndexEquals(_DataSetRef, other._DataSetRef) &&
				Equals(_GateOrder, other._GateOrder) &&
				Equals(_Gates, other._Gates) &&
				Equals(_Geometry, other._Geometry) &&
				Equals(_PopulationStatistics, other._PopulationStatistics) &&
                Equals(_ParameterStatistics, other._ParameterStatistics) &&
				Equals(_TextFormat, other._TextFormat) &&
				Equals(_Title, other._Title) &&
				Equals(_TitleFormat, other._TitleFormat) &&
                Equals(_StatisticsFormat, other._StatisticsFormat);
		}

		/// <summary>
		/// XOR of the parts' hashes; the data set adds only its index hash, matching the index
		/// comparison in Equals, and a null data set adds 0.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode() ^ _AxisFormat.GetHashCode() ^
				_BitField.GetHashCode() ^
				(_DataSetRef == null ? 0 : _DataSetRef.Index.GetHashCode()) ^
				_GateOrder.GetHashCode() ^
				_Gates.GetHashCode() ^
				_Geometry.GetHashCode() ^
				_PopulationStatistics.GetHashCode() ^
				_TextFormat.GetHashCode() ^
				_Title.GetHashCode() ^
				_TitleFormat.GetHashCode() ^
                _StatisticsFormat.GetHashCode();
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

		/// <summary>
		/// Shared by the Size setter through CheckSize; a size passes only when both height and
		/// width lie within the minimum and maximum, ends included.
		/// </summary>
		public static bool IsValidSize(SizeM size)
		{
			return size.Height <= _MaximumSize.Height &&
				size.Width <= _MaximumSize.Width &&
				size.Height >= _MinimumSize.Height &&
				size.Width >= _MinimumSize.Width;
		}

        /// <summary>
        /// Exposes geometry as a string; setting it rebuilds the whole geometry from the string,
        /// passing the default geometry's DefaultSize to Geometry.CreateFromCanonical.
        /// </summary>
        internal string CanonicalGeometry 
        {
			get 
            { 
                return _Geometry.Canonical; 
            }
			set 
            { 
                _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); 
            }
        }

		/// <summary>
		/// Builds a copy owned by another sheet node, looking up the data set by index and each
		/// gate by name in the new owner's protocol. A gate with no match throws after the clone
		/// has been partly filled.
		/// </summary>
		internal override SheetItem Clone(SheetItemNode owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}

			StatisticsSheetItem clone = new StatisticsSheetItem(owner);
			// The protocol is reached through the owner's sheet, and gates are searched in it.
			Protocol clonedProtocol = owner.Sheet._Owner._Owner;

			// Falls back to the protocol's default data set when this item has none; otherwise the
			// data set with the same index is used.
			DataSetRef dataSetRef = clone.Protocol.DataSetRefs.Default;
			if (_DataSetRef != null)
			{
				dataSetRef = clone.Protocol.DataSetRefs.Find(_DataSetRef.Index);
			}

			_AxisFormat.CopyTo(clone._AxisFormat);
			_BitField.CopyTo(clone._BitField);
			clone._DataSetRef = dataSetRef;
			clone._GateOrder = _GateOrder;
			foreach (Gate gate in _Gates)
			{
				// Each gate's own data set index is resolved in the cloned protocol, so a gate is
				// matched in the data set it came from, which may differ from the item's data set.
				Gate matchingGate = clonedProtocol.Gates.Find(clonedProtocol.DataSetRefs.Find(gate.DataSetRef.Index), gate.Name);
                if (matchingGate == null)
				{
					throw new ArgumentException("gate does not exist in target protocol");
				}
				clone._Gates.Add(matchingGate);
			}
			clone._Geometry = _Geometry;
			_PopulationStatistics.CopyTo(clone._PopulationStatistics);
            _ParameterStatistics.CopyTo(clone._ParameterStatistics);
			_TextFormat.CopyTo(clone._TextFormat);
            _StatisticsFormat.CopyTo(clone._StatisticsFormat);

			clone._Title = _Title;
			_TitleFormat.CopyTo(clone._TitleFormat);
			clone.Offset = Offset;

			return clone;
		}

		/// <summary>
		/// Builds each format and collection fresh, so no two items share a format or list
		/// instance.
		/// </summary>
		internal StatisticsSheetItem(SheetItemNode owner)
			: base(owner)
		{
			_AxisFormat = new TextFormat();
			// Of the six flags, only the logic, statistics and totals constants are passed to the
			// BitField constructor.
			_BitField = new BitField(
				SHOW_LOGIC,
				SHOW_STATISTICS,
				SHOW_TOTALS);
			// Without a protocol the data set stays null, which makes the DataSetRef setter refuse
			// later assignments.
			_DataSetRef = Protocol == null ? null : Protocol.DataSetRefs.Default;
			_GateOrder = GateOrder.ColorPrecedence;
			// The selector lambda lets the gate list reach this field on the item it was given.
			_Gates = new PlotGateList<StatisticsSheetItem>(this, _ => _._Gates, CanAdd);
			_Geometry = _DefaultGeometry;
			_PopulationStatistics = new PopulationStatistics();
			_TextFormat = new TextFormat();
            _StatisticsFormat = new TextFormat();
			_Title = String.Empty;
			_TitleFormat = new TextFormat();
            _ParameterStatistics = new ParameterStatisticsWrapper(this);

			// Copying the defaults into new instances gives each item its own formats, starting
			// from the shared default values.
			DefaultAxisFormat.CopyTo(_AxisFormat);
			DefaultTextFormat.CopyTo(_TextFormat);
			DefaultTitleFormat.CopyTo(_TitleFormat);
			DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
        }
		#endregion
	}

	/// <summary>
	/// Keeps statistics settings in two levels, parameter name then scale, for one owning sheet
	/// item.
	/// </summary>
	public class ParameterStatisticsWrapper : IEquatable<ParameterStatisticsWrapper>
	{
        public StatisticsSheetItem SheetItem { get; private set; }
        /// <summary>
        /// Inner dictionaries are removed when they become empty through SetParameterStatistics or
        /// RemoveScaleStatistics, so no parameter is kept with zero scales by those paths.
        /// </summary>
        public IDictionary<string, IDictionary<Scale, ScaleStatistics>> ParameterStatistics 
            = new Dictionary<string, IDictionary<Scale, ScaleStatistics>>();

        #region Constructors
        public ParameterStatisticsWrapper(StatisticsSheetItem node)
		{
			SheetItem = node;
		}
		#endregion

        /// <summary>
        /// Adds, replaces or removes one entry depending on whether any bit is set in the given
        /// statistics.
        /// </summary>
        public void SetParameterStatistics(string parameterName, Scale scale, ScaleStatistics scaleStat)
        {
            // A bit field value of zero is treated as removal: the scale entry is dropped, and if
            // it was the last scale for that parameter the parameter is dropped too; a missing
            // parameter or scale does nothing.
            if (scaleStat.BitField.Value == 0)
            {
                if (ParameterStatistics.ContainsKey(parameterName))
                {
                    IDictionary<Scale, ScaleStatistics> paramStat = ParameterStatistics[parameterName];
                    if (paramStat.ContainsKey(scale))
                    {
                        paramStat.Remove(scale);
                        if (paramStat.Count == 0)
                        {
                            ParameterStatistics.Remove(parameterName);
                        }
                    }
                }
            }
            else
            {
                // A non-zero value overwrites an existing scale entry or adds it, creating the
                // parameter's inner dictionary when needed; the stored object is the one passed
                // in, not a copy.
                IDictionary<Scale, ScaleStatistics> paramStatistics;
                if (ParameterStatistics.ContainsKey(parameterName))
                {
                    paramStatistics = ParameterStatistics[parameterName];
                    if (paramStatistics.ContainsKey(scale))
                    {
                        paramStatistics[scale] = scaleStat;
                    }
                    else
                    {
                        paramStatistics.Add(scale, scaleStat);
                    }
                }
                else
                {
                    paramStatistics = new Dictionary<Scale, ScaleStatistics>();
                    paramStatistics.Add(scale, scaleStat);
                    ParameterStatistics.Add(parameterName, paramStatistics);
                }
            }
        }

        /// <summary>
        /// Inverts the store for one statistic kind: each parameter maps to the scales whose
        /// settings show that statistic. For example, if parameter A shows the median on two scales
        /// and B on none, the result is A with two scales and no B entry. It is empty when nothing
        /// matches.
        /// </summary>
        public Dictionary<string, List<Scale>> GetParameterStatistics(ParameterStatistic paramStat)
        {
            Dictionary<string, List<Scale>> toReturn = new Dictionary<string, List<Scale>>();


            foreach (KeyValuePair<string, IDictionary<Scale, ScaleStatistics>> parameterStat in ParameterStatistics)
            {
                foreach (KeyValuePair<Scale, ScaleStatistics> scaleStat in parameterStat.Value)
                {
                    if (ConvertParameterStatToScaleStat(paramStat, scaleStat.Value))
                    {
                        if (!toReturn.ContainsKey(parameterStat.Key))
                        {
                            List<Scale> scales = new List<Scale>();
                            scales.Add(scaleStat.Key);
                            toReturn.Add(parameterStat.Key, scales);
                        }
                        else
                        {
                            List<Scale> scales = toReturn[parameterStat.Key];
                            scales.Add(scaleStat.Key);
                        }
                    }
                }

            }
            return toReturn;
        }

        /// <summary>
        /// Maps a statistic kind to the matching Show flag of the scale settings; a kind not listed
        /// in the switch returns false.
        /// </summary>
        private bool ConvertParameterStatToScaleStat(ParameterStatistic paramStat, ScaleStatistics scaleStat)
        {
            bool toReturn = false;
            switch (paramStat)
            {
                case ParameterStatistic.ArithmeticMean:
                    toReturn = scaleStat.ShowArithmeticMean;
                    break;
                case ParameterStatistic.CV:
                    toReturn = scaleStat.ShowCV;
                    break;
                case ParameterStatistic.GeometricMean:
                    toReturn = scaleStat.ShowGeometricMean;
                    break;
                case ParameterStatistic.HPCV:
                    toReturn = scaleStat.ShowHPCV;
                    break;
                case ParameterStatistic.Maximum:
                    toReturn = scaleStat.ShowMaximum;
                    break;
                case ParameterStatistic.Median:
                    toReturn = scaleStat.ShowMedian;
                    break;
                case ParameterStatistic.MedianBin:
                    toReturn = scaleStat.ShowMedianBin;
                    break;
                case ParameterStatistic.Minimum:
                    toReturn = scaleStat.ShowMinimum;
                    break;
                case ParameterStatistic.Mode:
                    toReturn = scaleStat.ShowMode;
                    break;
                case ParameterStatistic.StdDev:
                    toReturn = scaleStat.ShowStdDev;
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Returns null when either the parameter or the scale is absent, rather than throwing.
        /// </summary>
        public ScaleStatistics GetParameterStatistics(string parameterName, Scale scale)
        {
            ScaleStatistics toReturn = null;
            if (ParameterStatistics.ContainsKey(parameterName))
            {
                IDictionary<Scale, ScaleStatistics> paramStat = ParameterStatistics[parameterName];
                if (paramStat.ContainsKey(scale))
                {
                    toReturn = paramStat[scale];
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Same lookup as the name overload, after resolving the parameter ID to a measurement name
        /// through the owner's data set and protocol.
        /// </summary>
        public ScaleStatistics GetParameterStatistics(int parameterId, Scale scale)
        {
            ScaleStatistics toReturn = null;
            // Single throws unless exactly one valid measurement has that ID.
            string parameterName = SheetItem.DataSetRef.Protocol.Measurements.Single(m => m.ID == parameterId && m.IsValid).Name;
            if (ParameterStatistics.ContainsKey(parameterName))
            {
                IDictionary<Scale, ScaleStatistics> paramStat = ParameterStatistics[parameterName];
                if (paramStat.ContainsKey(scale))
                {
                    toReturn = paramStat[scale];
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Drops one scale and then the parameter if it has no scales left; a missing name or scale
        /// leaves the store unchanged.
        /// </summary>
        public bool RemoveScaleStatistics(string parameterName, Scale scale)
        {
            if (ParameterStatistics.ContainsKey(parameterName))
            {
                IDictionary<Scale, ScaleStatistics> paramStat = ParameterStatistics[parameterName];
                if (paramStat.ContainsKey(scale))
                {
                    paramStat.Remove(scale);
                    if (paramStat.Count == 0)
                    {
                        ParameterStatistics.Remove(parameterName);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces everything in other with deep copies of each ScaleStatistics, so later edits to
        /// either side do not reach the other.
        /// </summary>
        public void CopyTo(ParameterStatisticsWrapper other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            other.ParameterStatistics.Clear();

            foreach (KeyValuePair<string, IDictionary<Scale, ScaleStatistics>> parameterStat in ParameterStatistics)
            {
                IDictionary<Scale, ScaleStatistics> scaleStat = new Dictionary<Scale, ScaleStatistics>();

                var scaleStatParam = parameterStat.Value;
                foreach (KeyValuePair<Scale, ScaleStatistics> param in scaleStatParam)
                {
                    ScaleStatistics scaleStatMeasurement = param.Value;
                    // Each copy is a new ScaleStatistics filled through CopyTo, not the shared
                    // instance.
                    ScaleStatistics copyScaleStatMeasurement = new ScaleStatistics();
                    scaleStatMeasurement.CopyTo(copyScaleStatMeasurement);
                    scaleStat.Add(param.Key, copyScaleStatMeasurement);
                }

                other.ParameterStatistics.Add(parameterStat.Key, scaleStat);
            }
        }

        /// <summary>
        /// Makes a deep copy of the statistics that keeps the same owning sheet item.
        /// </summary>
        public ParameterStatisticsWrapper Clone()
        {
            // Clearing the new dictionary before filling it follows CopyTo, so the clone holds
            // only entries from this store.
            ParameterStatisticsWrapper clone = new ParameterStatisticsWrapper(SheetItem);
            clone.ParameterStatistics.Clear();

            foreach (KeyValuePair<string, IDictionary<Scale, ScaleStatistics>> parameterStat in ParameterStatistics)
            {
                IDictionary<Scale, ScaleStatistics> scaleStat = new Dictionary<Scale, ScaleStatistics>();

                var scaleStatParam = parameterStat.Value;
                foreach (KeyValuePair<Scale, ScaleStatistics> param in scaleStatParam)
                {
                    ScaleStatistics scaleStatMeasurement = param.Value;
                    ScaleStatistics copyScaleStatMeasurement = new ScaleStatistics();
                    scaleStatMeasurement.CopyTo(copyScaleStatMeasurement);
                    scaleStat.Add(param.Key, copyScaleStatMeasurement);
                }

                clone.ParameterStatistics.Add(parameterStat.Key, scaleStat);
            }

            return clone;
        }

        public void Clear()
        {
            ParameterStatistics.Clear();
        }

        #region IEquatable

        /// <summary>
        /// Anything that is not a ParameterStatisticsWrapper becomes null through the cast and
        /// compares false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ParameterStatisticsWrapper);
        }


        /// <summary>
        /// Compares the two stores position by position in their enumeration order: parameter
        /// names, then scales, then each ScaleStatistics through its Equals. Counts must match at
        /// both levels.
        /// </summary>
        public bool Equals(ParameterStatisticsWrapper other)
        {
            if (other == null)
            {
                return false;
            }

            bool toReturn = true;
            // Arrays of keys let the loop pair names and scales by index.
            string[] param = ParameterStatistics.Keys.ToArray<string>();
            string[] otherParam = other.ParameterStatistics.Keys.ToArray<string>();

            if (param.Length != otherParam.Length)
	        {
                return false;
	        }

            for (int i = 0; i < param.Length; i++)
            {
                if (param[i] != otherParam[i])
                {
                    return false;
                }

                IDictionary<Scale, ScaleStatistics> scaleStat = ParameterStatistics[param[i]];
                IDictionary<Scale, ScaleStatistics> otherScaleStat = other.ParameterStatistics[otherParam[i]];

                Scale[] scales = scaleStat.Keys.ToArray<Scale>();
                Scale[] otherScales = otherScaleStat.Keys.ToArray<Scale>();

                if (scales.Length != otherScales.Length)
                {
                    return false;
                }

                for (int j = 0; j < scales.Length; j++)
                {
                    // Scales are compared with != before their statistics are compared.
                    if (scales[j] != otherScales[j])
                    {
                        return false;
                    }

                    if (!scaleStat[scales[j]].Equals(otherScaleStat[otherScales[j]]))
                    {
                        return false;
                    }
                }
            }
            return toReturn;
        }

        #endregion
    }

}
