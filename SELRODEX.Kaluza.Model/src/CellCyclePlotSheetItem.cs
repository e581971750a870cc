/*
 * Holds the saved settings and last computed results of a cell cycle plot on a sheet. These cover
 * one x axis, a data set and optional input gate, y axis scaling, G1/G2 peak constraints, the
 * chosen analysis algorithm, and the G1/G2/S results with a failure flag. Display switches live as
 * single bits in one BitField, and layout lives in a Geometry value that the setters replace. The
 * constructor binds the item to its owner's protocol and seeds defaults from application settings.
 * Clone and CopyTo duplicate an item into another owner or data set and look the input gate up
 * again by name there. Equals and GetHashCode cover settings, not computed results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using JetBrains.Annotations;

namespace SELRODEX.Kaluza.Model
{
    public class CellCyclePlotSheetItem : PlotSheetItem, IScalesYAxis, IDisplaysGatedEvents, IDisplaysEvents, IEquatable<CellCyclePlotSheetItem>
    {
        #region Fields

        /// <summary>
        /// Each flag is a distinct power of two so all of them fit in one BitField; for example
        /// SHOW_GRID is 4, bit 2, and IS_HIGH_CONTRAST is 8192, bit 13.
        /// </summary>
        private const int IS_SELECTED = (1 << 0);
        private const int COMPUTE_Y_AXIS_MAXIMUM = (1 << 1);
        private const int SHOW_GRID = (1 << 2);
        private const int SHOW_TICK_MARKS = (1 << 3);
        private const int SHOW_Y_AXIS_LABEL = (1 << 4);
        private const int IS_ALIGN_FOCUS = (1 << 5);
        private const int SHOW_S_Phase = (1 << 6);
        private const int SHOW_G1_Phase = (1 << 7);
        private const int SHOW_G2_Phase = (1 << 8);
        private const int SHOW_DATASETNAMEINTITLE = (1 << 9);
        private const int SHOW_INPUTGATEINTITLE = (1 << 10);
        private const int SHOW_STATISTIC = (1 << 11);
        private const int SHOW_ALGORITHMNAME = (1 << 12);
        private const int IS_HIGH_CONTRAST = (1 << 13);

        /// <summary>
        /// Shared by every instance and filled once by the static constructor; IsValidSize and the
        /// GetMaximum/GetMinimum methods read the two size bounds.
        /// </summary>
        private static readonly Geometry _DefaultGeometry;
        private static readonly SizeM _MaximumSize;
        private static readonly SizeM _MinimumSize;
        /// <summary>
        /// Readonly reference: flags change through Set, and Clone and CopyTo copy bits into the
        /// target's own BitField instead of sharing it.
        /// </summary>
        private readonly BitField _BitField;
        private Geometry _Geometry;

        /// <summary>
        /// Each item owns its own format objects; their contents arrive through CopyTo from the
        /// defaults or from another item, and the references are never reassigned.
        /// </summary>
        private readonly TextFormat _TitleFormat;
        private readonly TextFormat _AxisFormat;
        private readonly TextFormat _TextFormat;
        private readonly TextFormat _StatisticFormat;

        private string _Title;

        private AnnotationList _Annotations;
        private LineItemList _Lines;
        private BinScale _YAxisScale;
        private double _YAxisMaximum;
        private double _YAxisMinimum;
        private PlotAxis<CellCyclePlotSheetItem> _Axis;
        private DataSetRef _DataSetRef;
        private Gate _InputGate;
        private ColorMode _ColorMode;
        private readonly PopulationStatistics _Statistics = new PopulationStatistics();

        /// <summary>
        /// Results of the last cell cycle computation, stored from outside through the public
        /// properties with no logic here. The constructor zeroes them and sets _Failed to true, so
        /// a new item reports failure until results are stored.
        /// </summary>
        private double _G1Mean;
        private double _G2Mean;
        private double _G1Percentage;
        private double _G2Percentage;
        private double _SPercentage;
        private double _CV;
        private double _G2G1Ratio;
        private double _AllEvents;
        private double _Diploid;
        private bool _Failed;
        private CellCyclePeakEnum _SelectPeak;

        // A raito of G2 mean to G1 mean as a result of computing cell cycle
        private double _Ratio = 2d;

        /// <summary>
        /// Peak window bounds and the constraint mode start from Core.Constants and are carried by
        /// Clone, CopyTo, Equals and GetHashCode.
        /// </summary>
        private ConstraintsType _ConstraintType;
        private double _G1Min;
        private double _G1Max;
        private double _G2Min;
        private double _G2Max;

        private double _PeakY;

        private CellCycleAnalysis.Alogrithm _AlgorithmType;

        #endregion Fields

        #region Constructors

        static CellCyclePlotSheetItem()
        {
            // Settings are read only once, when the type is first used, so later changes to them
            // do not alter the stored default and bound sizes.
            var scs = Properties.Settings.Default;

            var s = new SizeM(scs.DefaultCellCycleSheetItemWidth, scs.DefaultCorrelationSheetItemHeight);
            _DefaultGeometry = new Geometry(s);

            _MaximumSize = new SizeM(scs.MaximumCellCycleSheetItemWidth,
                scs.MaximumCellCycleSheetItemHeight);
            _MinimumSize = new SizeM(scs.MinimumCellCycleSheetItemWidth,
                scs.MinimumCellCycleSheetItemHeight);
        }

        public CellCyclePlotSheetItem(SheetItemNode owner, DataSetRef ds)
            : base(owner)
        {
            // A data set from another protocol is swapped for the entry with the same index in
            // this item's protocol, or for that protocol's default when no index matches. With no
            // data set given, the protocol's default is used. When Protocol is null only a null
            // data set is accepted, and the item keeps a null DataSetRef.
            if (ds != null)
            {
                if (Protocol == null)
                    throw new ArgumentException("if owner is null, then ds must be null");

                if (!ReferenceEquals(Protocol, ds.Owner.Owner))
                    ds = Protocol.DataSetRefs.Find(ds.Index) ?? Protocol.DataSetRefs.Default;
            }
            else if (Protocol != null)
            {
                ds = Protocol.DataSetRefs.Default;
            }

            _Axis = new PlotAxis<CellCyclePlotSheetItem>(this, i => i._Axis);

            // Every display flag except high contrast is passed unconditionally; high contrast is
            // passed only when DefaultIsHighContrast is set, otherwise 0 contributes no bit.
            _BitField = new BitField(
                IS_SELECTED,
                COMPUTE_Y_AXIS_MAXIMUM,
                SHOW_GRID,
                SHOW_TICK_MARKS,
                SHOW_Y_AXIS_LABEL,
                IS_ALIGN_FOCUS,
                SHOW_DATASETNAMEINTITLE,
                SHOW_INPUTGATEINTITLE,
                SHOW_G1_Phase,
                SHOW_G2_Phase, 
                SHOW_S_Phase,
                SHOW_STATISTIC,
                SHOW_ALGORITHMNAME,
                DefaultIsHighContrast ? IS_HIGH_CONTRAST : 0
            );

            _ColorMode = ColorMode.Event;

            _DataSetRef = ds;
            _Geometry = _DefaultGeometry;

            _TextFormat = new TextFormat();
            _AxisFormat = new TextFormat();
            _TitleFormat = new TextFormat();

            _Title = Properties.Resources.CellCycleTitle;
            _YAxisScale = BinScale.Count;

            // Defaults are copied into the item's own format objects rather than shared, so
            // editing one item's formats leaves the defaults alone.
            DefaultAxisFormat.CopyTo(_AxisFormat);
            DefaultTextFormat.CopyTo(_TextFormat);
            DefaultTitleFormat.CopyTo(_TitleFormat);

            // The field initializer's ratio of 2 is overwritten here by Core.Constants.G1G2Ratio,
            // together with the peak window and algorithm defaults.
            _ConstraintType = ConstraintsType.unconstraints;
            _G1Max = Core.Constants.G1Max;
            _G1Min = Core.Constants.G1Min;
            _G2Min = Core.Constants.G2Min;
            _G2Max = Core.Constants.G2Max;
            _Ratio = Core.Constants.G1G2Ratio;
            _AlgorithmType = CellCycleAnalysis.Alogrithm.Fox;

            _StatisticFormat = new TextFormat();
            _Annotations = new AnnotationList(this);
            _Lines = new LineItemList(this);

            _Diploid = 0;
            _G1Mean = 0;
            _G2Mean = 0;
            _SPercentage = 0;
            _G2Percentage = 0;
            _G1Percentage = 0;
            _CV = 0;
            _AllEvents = 0;
            _G2G1Ratio = 0;
            _Failed = true;
        }


        /// <summary>
        /// Passes a null owner and a null data set, so the main constructor takes its null data set
        /// branch.
        /// </summary>
        public CellCyclePlotSheetItem()
            : this(null, null)
        {
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// The result properties below are plain stores with no validation; keeping them
        /// consistent, for example G2G1Ratio against G1Mean and G2Mean, is up to whoever sets them.
        /// </summary>
        public double G1Mean
        {
            get
            {
                return _G1Mean;
            }
            set
            {
                _G1Mean = value;
            }
        }

        public double G2Mean
        {
            get
            {
                return _G2Mean;
            }
            set
            {
                _G2Mean = value;
            }
        }

        public double G1Percentage
        {
            get
            {
                return _G1Percentage;
            }
            set
            {
                _G1Percentage = value;
            }
        }

        public double G2Percentage
        {
            get
            {
                return _G2Percentage;
            }
            set
            {
                _G2Percentage = value;
            }
        }

        public double SPercentage
        {
            get
            {
                return _SPercentage;
            }
            set
            {
                _SPercentage = value;
            }
        }

        public double CV
        {
            get
            {
                return _CV;
            }
            set
            {
                _CV = value;
            }
        }

        public double G2G1Ratio
        {
            get
            {
                return _G2G1Ratio;
            }
            set
            {
                _G2G1Ratio = value;
            }
        }

        public double AllEvents
        {
            get
            {
                return _AllEvents;
            }
            set
            {
                _AllEvents = value;
            }
        }

        public double Diploid
        {
            get
            {
                return _Diploid;
            }
            set
            {
                _Diploid = value;
            }
        }

        public bool Failed
        {
            get
            {
                return _Failed;
            }
            set
            {
                _Failed = value;
            }
        }

        public CellCyclePeakEnum SelectPeak
        {
            get
            {
                return _SelectPeak;
            }
            set
            {
                _SelectPeak = value;
            }
        }

        internal BitField BitField
        {
            get
            {
                return _BitField;
            }
        }
        
        /// <summary>
        /// Constraint settings are stored as given, without checking that a minimum is below its
        /// maximum.
        /// </summary>
        public ConstraintsType ConstraintType   
        {
            get
            {
                return _ConstraintType;
            }
            set
            {
                _ConstraintType = value;
            }
        }

        public double G1Min
        {
            get
            {
                return _G1Min;
            }
            set
            {
                _G1Min = value;
            }
        }

        public double G1Max
        {
            get
            {
                return _G1Max;
            }
            set
            {
                _G1Max = value;
            }
        }

        public double G2Min
        {
            get
            {
                return _G2Min;
            }
            set
            {
                _G2Min = value;
            }
        }

        public double G2Max
        {
            get
            {
                return _G2Max;
            }
            set
            {
                _G2Max = value;
            }
        }

        public double PeakY
        {
            get
            {
                return _PeakY;
            }
            set
            {
                _PeakY = value;
            }
        }

        /// <summary>
        /// Unlike G2G1Ratio, which is a result, this is an input setting that Equals compares and
        /// Clone and CopyTo copy.
        /// </summary>
        public double Ratio
        {
            get
            {
                return _Ratio;
            }
            set
            {
                _Ratio = value;
            }
        }

        public bool ShowG1Phase
        {
            get
            {
                return this._BitField.Get(SHOW_G1_Phase);
            }
            set
            {
                this._BitField.Set(SHOW_G1_Phase, value);
            }
        }

        public bool ShowG2Phase
        {
            get
            {
                return this._BitField.Get(SHOW_G2_Phase);
            }
            set
            {
                this._BitField.Set(SHOW_G2_Phase, value);
            }
        }

        public bool ShowSPhase
        {
            get
            {
                return this._BitField.Get(SHOW_S_Phase);
            }
            set
            {
                this._BitField.Set(SHOW_S_Phase, value);
            }
        }

        public bool ShowCellCycleStatistics
        {
            get
            {
                return this._BitField.Get(SHOW_STATISTIC);
            }
            set
            {
                this._BitField.Set(SHOW_STATISTIC, value);
            }
        }

        /// <summary>
        /// The base ShowStatistics maps onto the same SHOW_STATISTIC bit, so it and
        /// ShowCellCycleStatistics always read alike.
        /// </summary>
        public override bool ShowStatistics
        {
            get { return ShowCellCycleStatistics; }
            set { ShowCellCycleStatistics = value; }
        }

        /// <summary>
        /// The statistics object is neither copied by Clone or CopyTo nor compared by Equals.
        /// </summary>
        public override PopulationStatistics Statistics
        {
            get { return _Statistics; }
        }

        public override bool IsHighContrast
        {
            get { return this._BitField.Get(IS_HIGH_CONTRAST); }
            set { this._BitField.Set(IS_HIGH_CONTRAST, value); }
        }

        public bool ShowCellCycleAlgorithmName
        {
            get
            {
                return this._BitField.Get(SHOW_ALGORITHMNAME);
            }
            set
            {
                this._BitField.Set(SHOW_ALGORITHMNAME, value);
            }
        }

        public CellCycleAnalysis.Alogrithm AlgorithmType
        {
            get
            {
                return _AlgorithmType;
            }
            set
            {
                _AlgorithmType = value;
            }
        }
        #endregion Properties

        #region IAxisContainer Members

        /// <summary>
        /// Axis and GetXAxis return the same object; the y scale has no axis object and is kept in
        /// YAxisScale, YAxisMaximum and YAxisMinimum.
        /// </summary>
        public IPlotAxis Axis
        {
            get { return _Axis; }
        }

        public override IPlotAxis GetXAxis()
        {
            return _Axis;
        }

        #endregion IAxisContainer Members

        #region IDefinesGates Members

        /// <summary>
        /// Gets or sets the default 'input' gate.
        /// </summary>
        /// <value>The default 'input' gate to displayed events from</value>
        /// <exception cref="ArgumentException"><paramref name="value"/> does not belong to the same <see cref="Protocol"/> as this instance. </exception>
        public override Gate InputGate
        {
            get
            {
                return _InputGate;
            }
            // Null is accepted and clears the gate without any protocol check; a non-null gate
            // must be owned by Protocol.
            set
            {
                if (value != null && !Protocol.OwnsGate(value))
                    throw new ArgumentException("value does not belong to the same protocol as this sheet item");

                _InputGate = value;
            }
        }

        #endregion IDefinesGates Members

        #region IDisplaysGatedEvents Members

        public override DataSetRef DataSetRef
        {
            get
            {
                return _DataSetRef;
            }
            // Checks run in order: null value, then an item with no data set (taken to mean it has
            // no protocol), then a data set from another protocol. The old reference is kept so
            // the axis measurement can be passed from its protocol to the new one. The input gate
            // is left as it was.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (_DataSetRef == null)
                    throw new ArgumentException("this sheet item does not belong to a protocol");

                if (!ReferenceEquals(Protocol, value.Owner.Owner))
                    throw new ArgumentException("value does not belong to the same protocol as this sheet item");

                var wasDataSetRef = _DataSetRef;
                _DataSetRef = value;

                SELRODEX.Kaluza.Model.Protocol.TransferMeasurements(wasDataSetRef.Protocol, _DataSetRef.Protocol, new[] { _Axis.MeasurementName });
            }
        }

        #endregion IDisplaysGatedEvents Members

        #region IHasSize Members

        internal string CanonicalGeometry
        {
            get
            {
                return _Geometry.Canonical;
            }
            set
            {
                // The default geometry's DefaultSize is passed to CreateFromCanonical together
                // with the text.
                _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value);
            }
        }

        /// <summary>
        /// Bounds are inclusive and checked per dimension: with a maximum of 200 by 150, a size of
        /// exactly 200 by 150 passes while 201 by 150 fails.
        /// </summary>
        public static bool IsValidSize(SizeM size)
        {
            return size.Height <= _MaximumSize.Height && size.Width <= _MaximumSize.Width &&
                size.Height >= _MinimumSize.Height && size.Width >= _MinimumSize.Width;
        }

        #endregion IHasSize Members

        #region ISheetItem Members

        public override AnnotationList Annotations
        {
            get
            {
                return _Annotations;
            }
        }


        public override IEnumerable<ISelectable> Elements
        {
            get
            {
                // Both lists are cast to ISelectable through the non-generic IEnumerable and
                // joined with Union, which drops duplicates by Equals. The query is lazy, so it
                // reflects the lists when it is enumerated.
                return ((IEnumerable)_Annotations).Cast<ISelectable>().Union(((IEnumerable)_Lines).Cast<ISelectable>());
            }
        }


        public override TextFormat TextFormat
        {
            get
            {
                return _TextFormat;
            }
        }

        public override TextFormat TitleFormat
        {
            get
            {
                return _TitleFormat;
            }
        }

        public override string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
            }
        }

        #endregion ISheetItem Members

        #region IGraph Members

        /// <summary>
        /// UsedImplicitly tells JetBrains code analysis not to flag this member as unused.
        /// </summary>
        [UsedImplicitly]
        public override TextFormat AxisFormat
        {
            get
            {
                return _AxisFormat;
            }
        }

        /// <summary>
        /// Only stores the flag; nothing here computes a maximum or touches YAxisMaximum.
        /// </summary>
        public bool ComputeYAxisMaximum
        {
            get
            {
                return _BitField.Get(COMPUTE_Y_AXIS_MAXIMUM);
            }
            set
            {
                _BitField.Set(COMPUTE_Y_AXIS_MAXIMUM, value);
            }
        }

        public bool ShowGrid
        {
            get
            {
                return _BitField.Get(SHOW_GRID);
            }
            set
            {
                _BitField.Set(SHOW_GRID, value);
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

        public bool ShowTickMarks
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

        public bool ShowYAxisLabel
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

        /// <summary>
        /// The Size setter calls this, so sizes outside the static bounds are rejected before the
        /// geometry changes.
        /// </summary>
        public override bool CheckSize(SizeM size)
        {
            return IsValidSize(size);
        }

        #endregion IGraph Members

        #region IScalesYAxis Members

        public ColorMode ColorMode
        {
            get
            {
                return _ColorMode;
            }
            set
            {
                _ColorMode = value;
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
                _YAxisScale = value;
            }
        }

        public double YAxisMaximum
        {
            get
            {
                return _YAxisMaximum;
            }
            set
            {
                _YAxisMaximum = value;
            }
        }

        public double YAxisMinimum
        {
            get
            {
                return _YAxisMinimum;
            }
            set
            {
                _YAxisMinimum = value;
            }
        }

        #endregion IScalesYAxis Members

        #region IHasRenderingInformation Members

        /// <summary>
        /// Each setter stores the Geometry returned by a CopySet call instead of changing the
        /// current one. Clone and CopyTo give other items this same Geometry reference, and new
        /// items start with _DefaultGeometry itself.
        /// </summary>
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

        public override SizeM Size
        {
            get
            {
                return _Geometry.Size;
            }
            set
            {
                // A rejected size throws ArgumentOutOfRangeException and leaves the geometry
                // unchanged.
                if (!CheckSize(value))
                    throw new ArgumentOutOfRangeException("value");

                _Geometry = _Geometry.CopySetSize(value);
            }
        }

        #endregion IHasRenderingInformation Members

        #region ISheetItem Members

        public override void Accept(ISheetItemVisitor visitor)
        {
            // Double dispatch: the visitor's overload for CellCyclePlotSheetItem runs, as in
            // ChangeMeasurementVisitor.
            visitor.Visit(this);
        }

        public static SizeM DefaultSize
        {
            get
            {
                return CellCyclePlotSheetItem._DefaultGeometry.Size;
            }
        }
        #endregion ISheetItem Members

        #region IEquatable<CellCyclePlotSheetItem> Members

        public override bool Equals(PlotSheetItem other)
        {
           // Every typed overload funnels into Equals(CellCyclePlotSheetItem); null or another
           // item type becomes null through as and gives false.
           return Equals(other as CellCyclePlotSheetItem);
        }

        public override bool Equals(SheetItem other)
        {
            return Equals(other as CellCyclePlotSheetItem);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CellCyclePlotSheetItem);
        }

        public bool Equals(CellCyclePlotSheetItem other)
        {
            // The data set is compared by IndexEquals, matching the hash, which uses only Index.
            // Computed results, color mode, algorithm type, text and statistics formats, PeakY,
            // SelectPeak and the axis are not compared, so items differing only in those are
            // equal.
            return other != null &&
                Equals(_AxisFormat, other._AxisFormat) &&
                Equals(_BitField, other._BitField) &&
                DataSetRef.IndexEquals(_DataSetRef, other._DataSetRef) &&
                Equals(_Geometry, other._Geometry) &&
                Equals(_InputGate, other._InputGate) &&
                Equals(_Title, other._Title) &&
                Equals(_TitleFormat, other._TitleFormat) &&
                Equals(_YAxisMaximum, other._YAxisMaximum) &&
                Equals(_YAxisMinimum, other._YAxisMinimum) &&
                Equals(_YAxisScale, other._YAxisScale) &&
                Equals(_Ratio, other._Ratio) &&
                Equals(_G1Min, other._G1Min) &&
                Equals(_G1Max, other._G1Max) &&
                Equals(_G2Min, other._G2Min) &&
                Equals(_G2Max, other._G2Max) &&
                Equals(_ConstraintType, other._ConstraintType) &&
                Equals(_Annotations, other._Annotations) &&
                Equals(_Lines, other._Lines);
        }

        #endregion IEquatable<CellCyclePlotSheetItem> Members

        #region Object Overrides

        public override int GetHashCode()
        {
            // The hash mixes in only fields that Equals compares, so equal items hash alike.
            return _AxisFormat.GetHashCode() ^
                _BitField.GetHashCode() ^
                (_DataSetRef == null ? 0 : _DataSetRef.Index.GetHashCode()) ^
                _Geometry.GetHashCode() ^
                (_InputGate == null ? 0 : _InputGate.GetHashCode()) ^
                _Title.GetHashCode() ^
                _TitleFormat.GetHashCode() ^
                _YAxisMaximum.GetHashCode() ^
                _YAxisMinimum.GetHashCode() ^
                _YAxisScale.GetHashCode() ^
                _ConstraintType.GetHashCode() ^
                _G1Max.GetHashCode() ^
                _G1Min.GetHashCode() ^
                _G2Min.GetHashCode() ^
                _G2Max.GetHashCode() ^
                _Ratio.GetHashCode() ^
                _Annotations.GetHashCode() ^
                _Lines.GetHashCode();
        }

        #endregion Object Overrides

        #region SheetItem Overrides

        public override double GetMaximumHeight()
        {
            // The limits are static, so every cell cycle item shares the same bounds.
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


        #endregion SheetItem Overrides

        #region Internal Methods

        internal override SheetItem Clone(SheetItemNode owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            // The constructor remaps _DataSetRef by index into owner's protocol when that protocol
            // differs from this item's.
            var rv = new CellCyclePlotSheetItem(owner, _DataSetRef);
            // Gates for the copy are looked up in the owner's protocol, not in this item's.
            var protocol = owner.Sheet._Owner._Owner;

            _Axis.CopyTo(rv._Axis);
            _AxisFormat.CopyTo(rv._AxisFormat);
            _BitField.CopyTo(rv._BitField);

            // Empty lists are skipped because the new item already starts with empty lists from
            // its constructor.
            if (_Annotations.Count != 0)
                _Annotations.CopyTo(rv._Annotations);

            if (_Lines.Count != 0)
               _Lines.CopyTo(rv._Lines);

            rv._ColorMode = _ColorMode;
            // The Geometry reference is shared, so the copy has the same page, location, layer and
            // size.
            rv._Geometry = _Geometry;

            // The gate is found by its data set's index and its name in the target protocol; for
            // example, gate "G1" on data set index 2 is found there as
            // Gates.Find(DataSetRefs.Find(2), "G1"). If it is missing the method throws and the
            // partly filled item is not returned.
            rv._InputGate = null;
            if (_InputGate != null)
            {
                rv._InputGate = protocol.Gates.Find(protocol.DataSetRefs.Find(_InputGate.DataSetRef.Index), _InputGate.Name);
                if (rv._InputGate == null)
                    throw new ArgumentException("input gate does not exist in target protocol");
            }

            _TextFormat.CopyTo(rv._TextFormat);
            rv._Title = _Title;
            _TitleFormat.CopyTo(rv._TitleFormat);
            rv._YAxisMaximum = _YAxisMaximum;
            rv._YAxisMinimum = _YAxisMinimum;
            rv._YAxisScale = _YAxisScale;
            rv._G1Max = _G1Max;
            rv._G1Min = _G1Min;
            rv._G2Max = _G2Max;
            rv._G2Min = _G2Min;
            rv._Ratio = _Ratio;
            rv._ConstraintType = _ConstraintType;
            rv._AlgorithmType = _AlgorithmType;
            // Computed results are copied so the clone shows the same figures and failure state
            // without recomputing; _SelectPeak and _PeakY are not copied and keep their defaults.
            rv._G1Mean = _G1Mean;
            rv._G2Mean = _G2Mean;
            rv._G1Percentage = _G1Percentage;
            rv._G2Percentage = _G2Percentage;
            rv._SPercentage = _SPercentage;
            rv._G2G1Ratio = _G2G1Ratio;
            rv._CV = _CV;
            rv._AllEvents = _AllEvents;
            rv._Diploid = _Diploid;
            rv._Failed = _Failed;            

            return rv;
        }

        #endregion Internal Methods
        public override TextFormat StatisticsFormat
        {
            get { return _StatisticFormat; }
        }

        public override bool ShowInputGateNameInTitle
        {
            get
            {
                return this._BitField.Get(SHOW_INPUTGATEINTITLE);
            }
            set
            {
                this._BitField.Set(SHOW_INPUTGATEINTITLE, value);
            }
        }

        public override bool ShowDataSetNameInTitle
        {
            get
            {
                return this._BitField.Get(SHOW_DATASETNAMEINTITLE);
            }
            set
            {
                this._BitField.Set(SHOW_DATASETNAMEINTITLE, value);
            }
        }

        /// <summary>
        /// Unlike Clone, this writes into an existing item and sets its data set to
        /// destinationDataSet as given, with no protocol check; the input gate is found within
        /// destinationDataSet by name.
        /// </summary>
        public void CopyTo(CellCyclePlotSheetItem other, DataSetRef destinationDataSet)
        {
            #region Argument Validation

            if (other == null)
                throw new ArgumentNullException("other");

            if (destinationDataSet == null)
                throw new ArgumentNullException("destinationDataSet");

            #endregion Argument Validation

            // Gates are searched in the protocol that owns destinationDataSet, which need not be
            // other's current protocol.
            var protocol = destinationDataSet.Owner.Owner;

            _AxisFormat.CopyTo(other._AxisFormat);
            _BitField.CopyTo(other._BitField);
            other._ColorMode = _ColorMode;
            other._DataSetRef = destinationDataSet;
            other._Geometry = _Geometry;

            // Lists are copied only when present and non-empty; if this item's lists are empty,
            // other's lists are left as they were.
            if (_Annotations != null && _Annotations.Count > 0)
                _Annotations.CopyTo(other._Annotations);

            if (_Lines != null && _Lines.Count > 0)
                _Lines.CopyTo(other._Lines);

            _Axis.CopyTo(other._Axis);

            // Cleared first so other never keeps a gate from its previous data set.
            other._InputGate = null;
            if (_InputGate != null)
            {
                other._InputGate = protocol.Gates.Find(destinationDataSet, _InputGate.Name);
                // If this throws, other already has the new formats, flags, data set, geometry,
                // annotations, lines, axis and a cleared gate, while the remaining fields are
                // unchanged.
                if (other._InputGate == null)
                    throw new ArgumentException("input gate does not exist in target data set");
            }

            _TextFormat.CopyTo(other._TextFormat);
            other._Title = _Title;
            _TitleFormat.CopyTo(other._TitleFormat);
            other._YAxisMaximum = _YAxisMaximum;
            other._YAxisMinimum = _YAxisMinimum;
            other._YAxisScale = _YAxisScale;
            other._G1Max = _G1Max;
            other._G1Min = _G1Min;
            other._G2Max = _G2Max;
            other._G2Min = _G2Min;
            other._Ratio = _Ratio;
            other._ConstraintType = _ConstraintType;
            other._AlgorithmType = _AlgorithmType;
            // Results are copied as in Clone; _SelectPeak, _PeakY and the statistics format are
            // not copied.
            other._Diploid = _Diploid;
            other._G1Mean = _G1Mean;
            other._G2Mean = _G2Mean;
            other._SPercentage = _SPercentage;
            other._G2Percentage = _G2Percentage;
            other._G1Percentage = _G1Percentage;
            other._CV = _CV;
            other._AllEvents = _AllEvents;
            other._G2G1Ratio = _G2G1Ratio;
            other._Failed = _Failed;   
        }

        #region ILines Methods

        public override LineItemList Lines
        {
            get
            {
                return _Lines;
            }
        }
        #endregion
    }
}
