/*
 * Represents one measured parameter of a protocol: its name, description, detector link, signal
 * type, range and coefficients for the linear, logarithmic and logicle scales. The coordinate
 * methods convert world values to logical display positions and back by passing the stored
 * coefficients and Range to CoordinateTransform. The constructors and InitScaleCoefficients seed
 * the coefficients from the owning Protocol's cytometer information, which can be built and
 * registered from the default dataset's columns. The name, description, type and detector setters
 * notify the Protocol. UpdateRange and ForceUpdateRange change the range after loading, recompute
 * the coefficients and refresh gates on plots that use this measurement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.CytometerDriver;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Model.Utility;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Equals covers description, detector name, type, name, stored range, time step, coefficients,
    /// sort type and the force-update flag. NameTypeEquals compares only the first four of these.
    /// </summary>
    [DebuggerDisplay("Measurement: Name={Name}, IsValid={IsValid}")]
    public sealed class Measurement : IEquatable<Measurement>
    {
        #region Fields

        /// <summary>
        /// Lower bound for time ranges. The Range getter never returns a column maximum below it,
        /// and GetAcquisitionRange returns it when hardware or acquisition settings are missing.
        /// </summary>
        private const double ErrorTimeRange = 1;
        /// <summary>
        /// Stored time step, exposed through TimeStep, copied by Copy and compared in Equals.
        /// WorldToTime and TimeToWorld do not read it; they work out their own step from the
        /// dataset each call.
        /// </summary>
        private double? _TimeStep;
        /// <summary>
        /// Starts true so that the first ForceUpdateRange on a time measurement applies the
        /// accumulated maximum once. The property getter also requires the measurement type to be
        /// Time.
        /// </summary>
        private bool _IsForceUpdateRange = true;
        /// <summary>
        /// Stored range. The Range getter returns it except for valid time measurements, which take
        /// it from the dataset column or from acquisition settings.
        /// </summary>
        internal double _Range;

        /// <summary>
        /// To support range accumulation when Collection Range Value is 'Current'
        /// </summary>
        public double AccumulatedMaxRange = -1;

        // Data
        private string _DetectorName;
        /// <summary>
        /// The constructor seeds entries for Linear, Logarithmic and Logicle. The conversion
        /// methods cast these to their concrete coefficient types. Copy and UpdateCoefficients
        /// replace the whole contents.
        /// </summary>
        private readonly Dictionary<Scale, ScaleCoefficients> _ScaleCoefficients;
        /// <summary>
        /// Set by the Range getter once it has captured the original time range and step from the
        /// dataset column. While true, later reads do not capture them again.
        /// </summary>
        private bool _IsDataLoad;
        private string _Description = string.Empty;
        private SignalMeasurement _MeasurementType = SignalMeasurement.Unknown;
        private string _Name = string.Empty;
        /// <summary>
        /// Both stay NaN until the Range getter captures them from a time column or a caller sets
        /// them.
        /// </summary>
        private double _OriginalTimeRange = double.NaN;
        private double _OriginalTimeStep = double.NaN;
        private SortIndexType _SortType = SortIndexType.None;

        /// <summary>
        /// Shared with Protocol's description comparison. Equals, GetHashCode and
        /// IsValidDescription use it so they all agree on what counts as the same description.
        /// </summary>
        private static readonly IEqualityComparer<string> _CaseSensitiveComparer = Protocol.DescriptionComparer;
        private static readonly IComparer<Measurement> _SourceOrdering = new MeasurementComparer();
        private static readonly IComparer<Measurement> _MeasurementPriorityComparer = new MeasurementPriorityComparer();

        /// <summary>
        /// Source ordering: nulls first, then valid before invalid, then SourceID, then ID, then
        /// Name by ordinal comparison.
        /// </summary>
        private class MeasurementComparer : IComparer<Measurement>
        {
            public int Compare(Measurement x, Measurement y)
            {
                if (x == null)
                {
                    return y == null ? 0 : -1;
                }
                if (y == null)
                {
                    return 1;
                }

                // XOR is true only when exactly one side is valid; the valid one sorts first.
                if (x.IsValid ^ y.IsValid)
                {
                    return x.IsValid ? -1 : 1;
                }

                var result = x.SourceID.CompareTo(y.SourceID);
                if (result == 0)
                {
                    result = x.ID.CompareTo(y.ID);
                    if (result == 0)
                    {
                        result = string.Compare(x.Name, y.Name, StringComparison.Ordinal);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Orders by signal type, following the dataset's SignalPriority list, then by name
        /// ignoring case. Nulls sort first.
        /// </summary>
        private class MeasurementPriorityComparer : IComparer<Measurement>
        {
            public int Compare(Measurement x, Measurement y)
            {
                if (x == null)
                {
                    return y == null ? 0 : -1;
                }
                if (y == null)
                {
                    return 1;
                }

                if (x.MeasurementType != y.MeasurementType)
                {
                    // Both positions come from x's protocol dataset. For example, with priority
                    // [Area, Height, Width], x Height and y Area give 1 - 0 = 1, so y sorts first.
                    var priorityList = x.Protocol.Owner.DataSet.SignalPriority.ToList();
                    return priorityList.FirstIndex(m => x.MeasurementType == m) -
                           priorityList.FirstIndex(m => y.MeasurementType == m);
                }

                return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            }
        }
        #endregion Fields

        #region Methods

        #region WKScale Translation

        /// <summary>
        /// Transforms from planar coordinates to logical coordinates.
        /// </summary>
        public double LogicalToWorld(Scale scale, double logicalValue)
        {
            // Time measurements use the time transform with the requested scale's Min and Max,
            // whatever the scale type.
            if (SignalMeasurement.Time == MeasurementType)
            {
                return CoordinateTransform.LogicalToWorldTime(
                    logicalValue,
                    this.ScaleCoefficients[scale].Min,
                    this.ScaleCoefficients[scale].Max);
            }

            switch (scale)
            {
                case Scale.Linear:
                    return CoordinateTransform.LogicalToWorldLine(
                        logicalValue,
                        this.ScaleCoefficients[scale].Min,
                        this.ScaleCoefficients[scale].Max);

                case Scale.Logarithmic:
                    var scaleCoefficients =
                        this.ScaleCoefficients[scale] as LogarithmicScaleCoefficients;
                    // The bottom of the log axis is Range divided by 10^Decades; for example,
                    // 262144 with 4 decades gives 26.2144. Its logical position is found through
                    // WorldToLogical, and lower logical inputs are clamped up to it so the result
                    // never falls below that floor.
                    var minValue = Range / Math.Pow(10, scaleCoefficients.Decades);
                    var chanSub500 = WorldToLogical(Scale.Logarithmic, minValue);
                    if (logicalValue < chanSub500)
                    {
                        logicalValue = chanSub500;
                    }
                    return CoordinateTransform.LogicalToWorldLog(
                        logicalValue,
                        scaleCoefficients.Min,
                        scaleCoefficients.Max,
                        scaleCoefficients.Decades,
                        Range);

                // Logicle has no clamp here. The logicle transform takes width and decades as well
                // as Range.
                case Scale.Logicle:
                    var logicleCoefficients
                        = this.ScaleCoefficients[scale] as LogicleScaleCoefficients;
                    return CoordinateTransform.LogicalToWorldLogicle(
                        logicalValue,
                        logicleCoefficients.Min,
                        logicleCoefficients.Max,
                        logicleCoefficients.Decades,
                        logicleCoefficients.Width,
                        Range);

                // Hyperlog is listed in Scale but has no transform in either direction.
                case Scale.Hyperlog:
                    throw new NotImplementedException("Not supported in current version, please implement!");

                default:
                    throw new ArgumentOutOfRangeException(nameof(scale), scale, null);
            }
        }

        /// <summary>
        /// Transform logical coordinate to display coordinate
        /// </summary>
        public double WorldToLogical(Scale scale, double worldValue)
        {
            // Same time shortcut as LogicalToWorld, so the two stay inverse to each other for time
            // measurements.
            if (SignalMeasurement.Time == MeasurementType)
            {
                return CoordinateTransform.WorldToLogicalTime(
                    worldValue,
                    this.ScaleCoefficients[scale].Min,
                    this.ScaleCoefficients[scale].Max);
            }

            switch (scale)
            {
                case Scale.Linear:

                    return CoordinateTransform.WorldToLogicalLine(
                        worldValue,
                        this.ScaleCoefficients[scale].Min,
                        this.ScaleCoefficients[scale].Max);

                case Scale.Logarithmic:
                    var scaleCoefficients =
                        this.ScaleCoefficients[scale] as LogarithmicScaleCoefficients;
                    var minValue = Range / Math.Pow(10, scaleCoefficients.Decades);
                    // World values below Range/10^Decades, including zero and negatives where a
                    // logarithm is undefined, are raised to that floor before the transform.
                    if (worldValue < minValue)
                    {
                        worldValue = minValue;
                    }
                    return CoordinateTransform.WorldToLogicalLog(
                        worldValue,
                        scaleCoefficients.Min,
                        scaleCoefficients.Max,
                        scaleCoefficients.Decades,
                        Range);

                case Scale.Logicle:

                    var logicleCoefficients =
                        this.ScaleCoefficients[scale] as LogicleScaleCoefficients;
                    return CoordinateTransform.WorldToLogicalLogicle(
                        worldValue,
                        logicleCoefficients.Min,
                        logicleCoefficients.Max,
                        logicleCoefficients.Decades,
                        logicleCoefficients.Width,
                        Range);

                case Scale.Hyperlog:
                    throw new NotImplementedException("Not supported in current version, please implement!");

                default:
                    throw new ArgumentOutOfRangeException(nameof(scale), scale, null);
            }
        }

        /// <summary>
        /// Maps a world value against the measurement's full range, not the user's stored Min and
        /// Max. Linear uses 0..Range, log uses Range/10^Decades..Range and logicle uses
        /// InverseLogicle(0)..Range. There is no time shortcut and no clamping here.
        /// </summary>
        public double WorldToLogicalForRange(Scale scale, double worldValue)
        {
            switch (scale)
            {
                case Scale.Linear:
                    return CoordinateTransform.WorldToLogicalLine(
                        worldValue,
                        0,
                        Range);

                case Scale.Logarithmic:
                    var scaleCoefficients =
                        this.ScaleCoefficients[scale] as LogarithmicScaleCoefficients;
                    var minValue = Range / Math.Pow(10, scaleCoefficients.Decades);
                    return CoordinateTransform.WorldToLogicalLog(
                        worldValue,
                        minValue,
                        Range,
                        scaleCoefficients.Decades,
                        Range);

                case Scale.Logicle:
                    var logicleCoefficients =
                        this.ScaleCoefficients[scale] as LogicleScaleCoefficients;
                    // note that we need to use the Inverse logicle of the range 
                    // to determine the minimum value .. and we cannot (do not)use the scale coefficients 
                    // as the min value may change .. which gives us a new min value which then
                    // gives a different W axis value..
                    var minWorld = KaluzaMath.InverseLogicle(
                        0,
                        Range,
                        logicleCoefficients.Width,
                        logicleCoefficients.Decades);
                    return CoordinateTransform.WorldToLogicalLogicle(
                        worldValue,
                        minWorld,
                        Range,
                        logicleCoefficients.Decades,
                        logicleCoefficients.Width,
                        Range);

                case Scale.Hyperlog:
                    throw new NotImplementedException("Not supported in current version!");

                default:
                    throw new ArgumentOutOfRangeException(nameof(scale), scale, null);
            }

        }

        /// <summary>
        /// The scale type based on this measurement.
        /// </summary>
        public Scale DefaultScale
        {
            // Width signals are always linear. Other signals are logarithmic only when the
            // resolved detector's source is fluorescence.
            get
            {
                if (MeasurementType == SignalMeasurement.Width)
                {
                    return Scale.Linear;
                }

                return Detector.SourceType == SourceType.Fluorescence ? Scale.Logarithmic : Scale.Linear;
            }
        }

        /// <summary>
        /// measurement translation for display by legacy axes in xitogate
        /// </summary>
        /// <returns>return display value</returns>
        public double LegacyToWorld(double legacyValue)
        {
            // The legacy conversions delegate to CoordinateTransform with this measurement's
            // Range. The ForLog variants also take the decade count from the caller.
            return CoordinateTransform.LegacyToWorld(legacyValue, Range);
        }

        public double LegacyToWorldForLog(double legacyValue, double decadesValue)
        {
            return CoordinateTransform.LegacyToWorldForLog(legacyValue, decadesValue, Range);
        }

        public double WorldToLegacy(double worldValue)
        {
            return CoordinateTransform.WorldToLegacy(worldValue, Range);
        }

        public double WorldToLegacyForLog(double worldValue, double decadesValue)
        {
            return CoordinateTransform.WorldToLegacyForLog(worldValue, decadesValue, Range);
        }

        /// <summary>
        /// These paired conversions pass Range to CoordinateTransform. The ForLinear and ForLogicle
        /// variants below take all their bounds as arguments and do not read Range.
        /// </summary>
        public double WorldToAstrios(double worldValue)
        {
            return CoordinateTransform.WorldToAstrios(worldValue, Range);
        }

        public double AstriosToWorld(double astriosValue)
        {
            return CoordinateTransform.AstriosToWorld(astriosValue, Range);
        }

        public double WorldToAstriosForLog(double worldValue, double decadesValue)
        {
            return CoordinateTransform.WorldToAstriosForLog(worldValue, decadesValue, Range);
        }

        public double AstriosToWorldForLog(double astriosValue, double decadesValue)
        {
            return CoordinateTransform.AstriosToWorldForLog(astriosValue, decadesValue, Range);
        }

        public double WorldToAstriosForLinear(double worldValue, double minValue, double maxValue)
        {
            return CoordinateTransform.WorldToAstriosForLinear(worldValue, minValue, maxValue);
        }

        public double WorldToAstriosForLogicle(
            double worldValue, double minValue, double maxValue, double decadesValue, double widthValue, double rangeValue)
        {
            return CoordinateTransform.WorldToAstriosForLogicle(worldValue, minValue, maxValue, decadesValue, widthValue, rangeValue);
        }
        #endregion WKScale Translation

        #region Members
        public string Description
        {
            get { return _Description; }
            // Throws KaluzaException for a null, empty or space-padded value before anything is
            // stored. The change notification then passes null as the previous name.
            internal set
            {
                CheckDescription(value);
                SetDescriptionCore(value);
                Protocol.MeasurementChanged(this, null);
            }
        }

        public Detector Detector
        {
            get
            {
                // Looked up by name in the Protocol's detectors on every read, with no caching.
                // Returns null when no name is set or no detector matches.
                if (string.IsNullOrEmpty(_DetectorName))
                    return null;
                return Protocol.Detectors.FirstOrDefault(d => Detector.NameComparer.Equals(DetectorName, d.Name));
            }
        }

        public int ID { get; internal set; }

        public bool IsAvailable
        {
            // Availability and validity are decided by the active application strategy, not by
            // this class.
            get { return AnalysisModel.ApplicationStrategy.MeasurementIsAvailable(this); }
        }

        public bool IsValid
        {
            get { return AnalysisModel.ApplicationStrategy.MeasurementIsValid(this); }
        }

        #region Measurement Comparer
        //
        // comparers, these are just convenient pre-canned comparers for our measurement class
        //
        public static IComparer<Measurement> SignalPriorityComparer
        {
            get { return _MeasurementPriorityComparer; }
        }

        internal static IComparer<Measurement> SourceOrdering
        {
            get { return _SourceOrdering; }
        }
        #endregion //Measurement Comparer

        public bool IsDataLoaded
        {
            get { return _IsDataLoad; }
            set { _IsDataLoad = value; }
        }

        public SignalMeasurement MeasurementType
        {
            get { return _MeasurementType; }
            // No validation and no change check. Every assignment notifies the Protocol and
            // invalidates compensation.
            internal set
            {
                _MeasurementType = value;
                Protocol.MeasurementChanged(this, null);
                Protocol.Compensation.Invalidate();
            }
        }

        public string Name
        {
            get { return _Name; }
            // Validates the name, keeps the old name, and stores the new one through SetNameCore.
            // SetNameCore throws if the Protocol already holds that name. The rename notification
            // and then the change notification both receive the old name.
            internal set
            {
                CheckName(value);
                var orginalName = _Name;
                SetNameCore(value);
                Protocol.MeasurementRenamed(this, orginalName);
                Protocol.MeasurementChanged(this, orginalName);
            }
        }

        public static IEqualityComparer<string> NameComparer
        {
            // Delegates to the Protocol's name comparer, so measurement names match by the same
            // rule everywhere.
            get { return Protocol.NameComparer; }
        }

        public Protocol Protocol { get; private set; }

        /// <summary>
        /// time between two acquired right, need to be add, because now we need calculate for legacy exp file.
        /// </summary>
        public double? TimeStep
        {
            get { return _TimeStep; }
            set { _TimeStep = value; }
        }

        /// <summary>
        /// measurement range, should be >1.
        /// </summary>
        public double Range
        {
            // The dataset path runs only when the detector is a time source and the measurement is
            // valid. Every other case returns the stored _Range.
            get
            {
                if (Detector != null && Detector.SourceType == SourceType.Time && IsValid)
                {
                    var dataset = Protocol.Owner.DataSet;
                    // The dataset column is found by this measurement's name in the owner dataset.
                    int index = dataset.Columns.IndexOfName(Name);
                    if (index != -1)
                    {
                        var column = dataset.Columns[index];
                        if (column.IsEnabled)
                        {
                            if (column.SourceType == SourceType.Time)
                            {
                                // The first read that sees a column maximum above 1 records it as
                                // the original time range and derives the original step.
                                // _IsDataLoad then blocks further captures until it is reset.
                                if (column.MaximumValue > 1 && !_IsDataLoad)
                                {
                                    _OriginalTimeRange = column.MaximumValue;
                                    // Uses the overload that takes the range explicitly. The
                                    // parameterless overload reads Range in its $BTIM/$ETIM branch
                                    // and would re-enter this getter.
                                    var tempStep = GetOrCalculateTimeStepForDataSet(column.MaximumValue);
                                    if (tempStep.HasValue)
                                    {
                                        _OriginalTimeStep = tempStep.Value;
                                    }
                                    _IsDataLoad = true;
                                }

                                // A column maximum of 0.5 returns 1; a maximum of 1000 returns
                                // 1000.
                                return Math.Max(column.MaximumValue, ErrorTimeRange);
                            }
                        }
                    }
                    else if (AnalysisModel.ApplicationType == ApplicationType.GalliosAcquisition)
                    {
                        return GetAcquisitionRange();
                    }
                }
                return _Range;
            }
            internal set
            {
                // Nearly equal values are ignored, so compensation is not invalidated needlessly.
                // The setter does not recompute scale coefficients; UpdateRange does.
                if (DoubleUtilities.AreClose(_Range, value))
                {
                    return;
                }

                _Range = value;
                Protocol.Compensation.Invalidate();
            }
        }

        public double OriginalTimeRange
        {
            get { return _OriginalTimeRange; }
            set { _OriginalTimeRange = value; }
        }


        public double OriginalTimeStep
        {
            get { return _OriginalTimeStep; }
            set { _OriginalTimeStep = value; }
        }

        /// <summary>
        /// Number of hardware time steps that span the stop time plus the pause time, rounded down.
        /// For example, 60 s plus 0 s pause at 0.01 s per step gives 6000.
        /// </summary>
        private double GetAcquisitionRange()
        {
            if (HardwareConfiguration.Current == null)
            {
                return ErrorTimeRange;
            }

            if (Protocol == null || Protocol.AcquisitionSettings == null)
            {
                return ErrorTimeRange;
            }

            var acquisitionSeconds = Protocol.AcquisitionSettings.StopTime.TotalSeconds;
            var timeStepInSeconds = (double)HardwareConfiguration.Current.TimeStepInSeconds;
            var pauseTime = AnalysisModel.PauseTime;
            return Math.Floor((acquisitionSeconds + pauseTime) / timeStepInSeconds);
        }

        /// <summary>
        /// Dictionary of scale coefficients indexed by Scale type.
        /// </summary>
        public IReadOnlyDictionary<Scale, ScaleCoefficients> ScaleCoefficients
        {
            // Each read builds a new ReadOnlyDictionaryWrapper around _ScaleCoefficients, so
            // callers cannot add or remove entries.
            get { return new ReadOnlyDictionaryWrapper<Scale, ScaleCoefficients>(_ScaleCoefficients); }
        }

        public SortIndexType SortType
        {
            get { return _SortType; }
            set { _SortType = value; }
        }
        #endregion Members

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="Measurement"/> class
        /// using the specified values.
        /// </summary>
        internal Measurement(Protocol owner, bool isCopy = false)
        {
            // Protocol must be set before Range, because the Range setter invalidates
            // Protocol.Compensation, and before InitScaleCoefficients, which reads the Protocol's
            // cytometer data.
            _DetectorName = String.Empty;
            Protocol = owner;
            _ScaleCoefficients = new Dictionary<Scale, ScaleCoefficients>
            {
                { Scale.Linear, new LinearScaleCoefficients() },
                { Scale.Logarithmic, new LogarithmicScaleCoefficients() },
                { Scale.Logicle, new LogicleScaleCoefficients() }
            };
            Range = Constants.DefaultMeasurementRange;

            // When isCopy is true, InitScaleCoefficients does not trigger Protocol.LoadCytInfo.
            InitScaleCoefficients(isCopy);
        }

        /// <summary>
        /// this constructor is used for protocol update, whenever measurement change, we will new a measurement.
        /// </summary>
        /// <param name="owner">owner protocol</param>
        /// <param name="sourceColumn"> dataset column, that to update </param>
        internal Measurement(Protocol owner, DataColumn sourceColumn)
            : this(owner)
        {
            // The chained constructor has already set up coefficients for the default range. These
            // fields are written directly, with no validation or notifications, and the
            // coefficients are then recomputed for the column's range.
            _Description = sourceColumn.Description;
            _DetectorName = sourceColumn.Detector;
            _MeasurementType = sourceColumn.SignalMeasurement;
            _Name = sourceColumn.Name;
            Range = sourceColumn.Range;
            _SortType = sourceColumn.SortType;
            InitScaleCoefficients();

            // For example, Range 1024 with 4 decades gives a floor of 0.1024. If that floor lies
            // strictly inside Min..Max it becomes Min. If Max is below it, the axis is reset to
            // floor..Range. Otherwise Min is kept.
            if (sourceColumn.LogDecades > 0)
            {
                // to deal with flow data
                var logScaleInfo = _ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                var minValue = Range / Math.Pow(10, sourceColumn.LogDecades);
                logScaleInfo.Decades = sourceColumn.LogDecades;

                if (minValue > logScaleInfo.Min && minValue < logScaleInfo.Max)
                {
                    logScaleInfo.Min = minValue;
                }
                else if (logScaleInfo.Max < minValue)
                {
                    logScaleInfo.Min = minValue;
                    logScaleInfo.Max = Range;
                }
            }
        }
        #endregion Constructors

        #region Utility Methods
        /// <summary>
        /// Chooses the source of the coefficients. With no cytometer name, the Protocol defaults
        /// are used. With loaded cytometer info that has a ParameterRange, that info is used, or
        /// values derived from Range for non-FCS files and time signals. Otherwise new cytometer
        /// info is built from the dataset columns and registered.
        /// </summary>
        public void InitScaleCoefficients(bool isCopy = false)
        {
            if (string.IsNullOrEmpty(Protocol.CYT))
            {
                ResetScaleCoefficientByCytoInfo(Protocol.DefaultCYTInformation);
            }
            else
            {
                // Cytometer info is loaded on first use. Copies skip this so they do not reload
                // the Protocol's info.
                if (this.Protocol.CYTInforLoaded == false && !isCopy)
                {
                    Protocol.LoadCytInfo(true);
                }
                if (Protocol.CytInfoInstance != null && !double.IsNaN(Protocol.CytInfoInstance.ParameterRange))
                {
                    // For files without an .fcs extension the axes are derived from Range instead
                    // of from the cytometer info.
                    if (IsNotFcsFile())
                    {
                        InitScaleCoefficientsForUnknownDevice();
                        return;
                    }

                    if (MeasurementType != SignalMeasurement.Time)
                        ResetScaleCoefficientByCytoInfo(Protocol.CytInfoInstance);
                    else
                        InitScaleCoefficientsForUnknownDevice();
                }
                else
                {
                    // Invalidate the setting for the empty protocol
                    if (DoubleUtilities.IsZero(Range))
                    {
                        return;
                    }

                    // Starts from a copy of the default info and then sets the cytometer type and
                    // the CytExpert flag from the Protocol.
                    Protocol.CytInfoInstance = new CytInformation();
                    Protocol.DefaultCYTInformation.CopyTo(Protocol.CytInfoInstance);

                    Protocol.CytInfoInstance.CytometerType = Protocol.CYT;
                    Protocol.CytInfoInstance.IsCytExpert = Protocol.IsCytExpert;

                    // Each enabled column that is neither time nor width sets ParameterRange or
                    // LogParameterRange and rewrites this measurement's coefficients. The last
                    // matching column therefore decides both.
                    foreach (var col in Protocol.DataSetRefs.Default.DataSet.Columns)
                    {
                        if (col.IsEnabled && col.SourceType != SourceType.Time && col.SignalMeasurement != SignalMeasurement.Width)
                        {
                            if (col.Scale == Scale.Linear)
                            {
                                Protocol.CytInfoInstance.ParameterRange = col.Range;
                                SetupCytoInfoByDataColumn(Protocol.CytInfoInstance, col);
                            }
                            else if (col.Scale == Scale.Logarithmic)
                            {
                                Protocol.CytInfoInstance.LogParameterRange = col.Range;
                                SetupCytoInfoByDataColumn(Protocol.CytInfoInstance, col);
                            }
                        }
                    }

                    if (CytKeyWords.IsMoFloCyt(Protocol.CYT))
                    {
                        Protocol.CytInfoInstance.CytScaleMode = ScaleModeType.Astrios;
                    }

                    // Writes indices 0 to 2 of Priority, so the list must already hold at least
                    // three entries.
                    if (CytKeyWords.IsBDCyt(Protocol.CYT))
                    {
                        Protocol.CytInfoInstance.Priority[0] = SignalMeasurement.Height;
                        Protocol.CytInfoInstance.Priority[1] = SignalMeasurement.Area;
                        Protocol.CytInfoInstance.Priority[2] = SignalMeasurement.Width;
                    }
                    else
                    {
                        Protocol.CytInfoInstance.Priority[0] = SignalMeasurement.Area;
                        Protocol.CytInfoInstance.Priority[1] = SignalMeasurement.Height;
                        Protocol.CytInfoInstance.Priority[2] = SignalMeasurement.Width;
                    }

                    // Registers the new info with the Protocol, then recomputes the axes from
                    // Range for non-FCS files.
                    Protocol.AddNewCytInfo(Protocol.CytInfoInstance);
                    if (IsNotFcsFile())
                    {
                        InitScaleCoefficientsForUnknownDevice();
                    }
                }
            }
        }

        /// <summary>
        /// The extension is compared in lower case. For example, "run.FCS" gives false, and
        /// "run.lmd" or a name with no extension gives true. Any exception, or a null extension,
        /// gives false.
        /// </summary>
        private bool IsNotFcsFile()
        {
            var isNotFcs = false;
            try
            {
                string innerFileFormat = Path.GetExtension(Protocol.Owner.FileName);
                if (innerFileFormat != null)
                {
                    isNotFcs = !innerFileFormat.ToLower().Equals(".fcs");
                }
            }
            catch
            {
                isNotFcs = false;
            }

            if (isNotFcs)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each scale, uses the info's explicit axis when it is not marked default, the
        /// CytExpert settings when it is default and IsCytExpert is set, and otherwise values
        /// derived from Range. A null argument changes nothing.
        /// </summary>
        public void ResetScaleCoefficientByCytoInfo(CytInformation ciPara)
        {
            if (ciPara == null)
            {
                return;
            }

            if (ciPara.IsDefaultLineScale == false)
            {
                this._ScaleCoefficients[Scale.Linear].Min = ciPara.LinearAxis.Min;
                this._ScaleCoefficients[Scale.Linear].Max = ciPara.LinearAxis.Max;
            }
            else if (ciPara.IsCytExpert)
            {
                this._ScaleCoefficients[Scale.Linear].Min = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Minimum;
                this._ScaleCoefficients[Scale.Linear].Max = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Maximum;
            }
            else
            {
                this._ScaleCoefficients[Scale.Linear].Min = 0;
                this._ScaleCoefficients[Scale.Linear].Max = Range;
            }

            LogarithmicScaleCoefficients logCoefs = this._ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
            if (ciPara.IsDefaultLogScale == false)
            {
                logCoefs.Decades = ciPara.LogAxis.Decades;
                logCoefs.Min = ciPara.LogAxis.Min;
                logCoefs.Max = ciPara.LogAxis.Max;
            }
            else if (ciPara.IsCytExpert)
            {
                logCoefs.Max = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Maximum;
                logCoefs.Min = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Minimum;
                // Decades are rounded up to a whole number; for example, Range 1e6 over a minimum
                // of 100 gives log10(1e4) = 4.
                logCoefs.Decades = Math.Ceiling(Math.Log10(Range / Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Minimum));
            }
            else
            {
                logCoefs.Decades = ciPara.LogAxis.Decades;
                logCoefs.Max = Range;
                // For example, Range 262144 with 5 decades gives Min 2.62144 and Max 262144.
                logCoefs.Min = Range / Math.Pow(10.0, logCoefs.Decades);
            }

            LogicleScaleCoefficients logicleCoefs = this._ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
            if (ciPara.IsDefaultLogicleScale == false)
            {
                logicleCoefs.Width = ciPara.LogicleAxis.Width;
                logicleCoefs.Decades = ciPara.LogicleAxis.Decades;
                logicleCoefs.Max = ciPara.LogicleAxis.Max;
                logicleCoefs.Min = ciPara.LogicleAxis.Min;
            }
            else if (ciPara.IsCytExpert)
            {
                logicleCoefs.Decades = Constants.MaximumLogDecades;
                logicleCoefs.Width = Constants.MinimumLogicleWidth;
                logicleCoefs.Max = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Maximum;
                logicleCoefs.Min = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Minimum;
            }
            else
            {
                logicleCoefs.Width = ciPara.LogicleAxis.Width;
                logicleCoefs.Decades = ciPara.LogicleAxis.Decades;
                logicleCoefs.Max = Range;
                // The logicle minimum is the world value at logicle position 0 for this range,
                // width and decades.
                logicleCoefs.Min = KaluzaMath.InverseLogicle(0, Range, logicleCoefs.Width, logicleCoefs.Decades);
            }
        }

        /// <summary>
        /// Derives all three axes from Range, keeping the current log decades and logicle width.
        /// Throws KaluzaException if an entry is not the expected coefficient type.
        /// </summary>
        private void InitScaleCoefficientsForUnknownDevice()
        {
            this._ScaleCoefficients[Scale.Linear].Min = 0;
            this._ScaleCoefficients[Scale.Linear].Max = Range;

            LogarithmicScaleCoefficients logCoefs = this._ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
            if (logCoefs == null) throw new KaluzaException("InitScaleCoefficients function throw exception");
            logCoefs.Max = Range;
            logCoefs.Min = Range / Math.Pow(10.0, logCoefs.Decades);

            LogicleScaleCoefficients logicleCoefs = this._ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
            if (logicleCoefs == null) throw new KaluzaException("InitScaleCoefficients function throw exception");
            logicleCoefs.Max = Range;
            logicleCoefs.Min = KaluzaMath.InverseLogicle(0, Range, logicleCoefs.Width, logicleCoefs.Decades);
        }

        /// <summary>
        /// Writes this measurement's coefficients and mirrors them into the info's three axes,
        /// marking each as default. The column's range is used here instead of this measurement's
        /// Range.
        /// </summary>
        private void SetupCytoInfoByDataColumn(CytInformation cytInfoObject, DataColumn col)
        {
            double minValue = 0;
            double maxValue = col.Range;

            if (cytInfoObject.IsCytExpert)
            {
                minValue = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Minimum;
                maxValue = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Maximum;
            }
            this._ScaleCoefficients[Scale.Linear].Min = minValue;
            this._ScaleCoefficients[Scale.Linear].Max = maxValue;
            cytInfoObject.IsDefaultLineScale = true;
            cytInfoObject.LinearAxis.Min = this._ScaleCoefficients[Scale.Linear].Min;
            cytInfoObject.LinearAxis.Max = this._ScaleCoefficients[Scale.Linear].Max;

            LogarithmicScaleCoefficients logCoefs = this._ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
            if (logCoefs == null) throw new KaluzaException("InitScaleCoefficients function throw exception");
            var paraRange = col.Range;

            // This cytometer family gets a fixed decade count, which is also written as the log
            // axis's maximum decade count.
            if (CytKeyWords.IsMoFloCyt(cytInfoObject.CytometerType))
            {
                logCoefs.Decades = Constants.DefaultLogDecadeForAstrios;
                cytInfoObject.LogAxis.MaxLogDecade = Constants.DefaultLogDecadeForAstrios;
                logCoefs.Max = paraRange;
                logCoefs.Min = paraRange / Math.Pow(10, logCoefs.Decades);
            }
            else if (cytInfoObject.IsCytExpert)
            {
                logCoefs.Max = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Maximum;
                logCoefs.Min = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Minimum;
                logCoefs.Decades = Math.Ceiling(Math.Log10(paraRange / logCoefs.Min));
                cytInfoObject.LogAxis.MaxLogDecade = Constants.MaximumLogDecades;
            }
            else
            {
                cytInfoObject.LogAxis.MaxLogDecade = Constants.MaximumLogDecades;
                // The current decade count is kept unless the column supplies a positive count.
                if (col.LogDecades > 0) // to deal with flow data
                {
                    logCoefs.Decades = col.LogDecades;
                }
                logCoefs.Max = paraRange;
                logCoefs.Min = paraRange / Math.Pow(10.0, logCoefs.Decades);
            }
            cytInfoObject.IsDefaultLogScale = true;
            cytInfoObject.LogAxis.Decades = logCoefs.Decades;
            cytInfoObject.LogAxis.Min = logCoefs.Min;
            cytInfoObject.LogAxis.Max = logCoefs.Max;


            LogicleScaleCoefficients logicleCoefs = this._ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
            if (logicleCoefs == null) throw new KaluzaException("InitScaleCoefficients function throw exception");

            if (cytInfoObject.IsCytExpert)
            {
                logicleCoefs.Decades = Constants.MaximumLogDecades;
                logicleCoefs.Width = Constants.MinimumLogicleWidth;
                logicleCoefs.Max = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Maximum;
                logicleCoefs.Min = Kaluza.Core.Properties.Settings.Default.CytExpert_Default_Scale_Minimum;
            }
            else
            {
                logicleCoefs.Max = col.Range;
                logicleCoefs.Min = KaluzaMath.InverseLogicle(
                    0,
                    col.Range,
                    logicleCoefs.Width,
                    logicleCoefs.Decades);
            }

            cytInfoObject.IsDefaultLogicleScale = true;
            cytInfoObject.LogicleAxis.Width = logicleCoefs.Width;
            cytInfoObject.LogicleAxis.Decades = logicleCoefs.Decades;
            cytInfoObject.LogicleAxis.Max = logicleCoefs.Max;
            cytInfoObject.LogicleAxis.Min = logicleCoefs.Min;
        }

        /// <summary>
        /// Public access to the internal SourceID, which comes from the application strategy.
        /// </summary>
        public int GetSourceId()
        {
            return SourceID;
        }

        /// <summary>
        /// from the datacolumn {-T} to get or calculate the timestep.
        /// </summary>
        /// <returns>null,1-double.MaxValue </returns>
        public double? GetOrCalculateTimeStepForDataSet(bool isAcquisition = false)
        {
            var dataset = Protocol.Owner.DataSet;
            if (dataset == null)
            {
                return null;
            }
            double retVal;
            try
            {
                if (isAcquisition)
                {
                    retVal = GetAcquisitionTimeStep();
                }
                // Temporary unsupport multi-segments dataset
                else if (dataset.Segments.Count != 1)
                {
                    retVal = 0;
                }
                else if (dataset.Metadata.ContainsKey("$TIMESTEP"))
                {
                    retVal = double.Parse(dataset.Metadata["$TIMESTEP"], CultureInfo.InvariantCulture);
                }
                else if (dataset.Metadata.ContainsKey("$ETIM")
                         && dataset.Metadata.ContainsKey("$BTIM"))
                {
                    var start = DateTime.Parse(
                        dataset.Metadata["$BTIM"], CultureInfo.InvariantCulture);
                    var end = DateTime.Parse(
                        dataset.Metadata["$ETIM"], CultureInfo.InvariantCulture);

                    var seconds = (end - start).TotalSeconds;
                    // Reads Range, which for a time measurement can itself come from the dataset
                    // column.
                    retVal = seconds / Range;
                }
                else
                {
                    retVal = 0;
                }

                // Zero from the unsupported branches and non-positive parsed values both end up as
                // null below.
                if (DoubleUtilities.GreaterThan(retVal, 0))
                {
                    return retVal;
                }
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            return null;
        }

        /// <summary>
        /// from the datacolumn {-T} to get or calculate the timestep.
        /// </summary>
        /// <param name="rangeValue">the value should equals Range (the distance between begintime and enetime)</param>
        /// <returns>null,1-double.MaxValue</returns>
        public double? GetOrCalculateTimeStepForDataSet(double rangeValue, bool isAcquisition = false)
        {
            var dataset = Protocol.Owner.DataSet;
            if (dataset == null)
            {
                return null;
            }
            double retVal;
            try
            {
                if (isAcquisition)
                {
                    retVal = GetAcquisitionTimeStep();
                }
                // Temporary unsupport multi-segments dataset
                else if (dataset.Segments.Count != 1)
                {
                    retVal = 0;
                }
                else if (dataset.Metadata.ContainsKey("$TIMESTEP"))
                {
                    retVal = double.Parse(dataset.Metadata["$TIMESTEP"], CultureInfo.InvariantCulture);
                }
                else if (dataset.Metadata.ContainsKey("$ETIM")
                         && dataset.Metadata.ContainsKey("$BTIM"))
                {
                    DateTime start = DateTime.Parse(
                        dataset.Metadata["$BTIM"], CultureInfo.InvariantCulture);
                    var end = DateTime.Parse(
                        dataset.Metadata["$ETIM"], CultureInfo.InvariantCulture);

                    var seconds = (end - start).TotalSeconds;
                    retVal = seconds / rangeValue;
                }
                else
                {
                    retVal = 0;
                }

                if (DoubleUtilities.GreaterThan(retVal, 0))
                {
                    return retVal;
                }
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when no hardware configuration exists, which the callers turn into null.
        /// </summary>
        private double GetAcquisitionTimeStep()
        {
            if (HardwareConfiguration.Current == null)
            {
                return 0;
            }

            return (double)HardwareConfiguration.Current.TimeStepInSeconds;
        }
        #endregion Utility Methods

        #region Internal Methods
        /// <summary>
        /// The source index comes from the application strategy, and SourceOrdering sorts by it.
        /// </summary>
        internal int SourceID
        {
            get { return AnalysisModel.ApplicationStrategy.GetMeasurementSourceIndex(this); }
        }

        internal Measurement(Protocol owner, DetectorInformation detectorInfo, MeasurementInformation measurementInfo)
            : this(owner)
        {
            _Description = detectorInfo.Name;
            // DetectorName goes through its setter, so a changed value notifies the Protocol. The
            // name is the detector name plus the signal suffix; for example, FL1 with Area gives
            // "FL1-A".
            DetectorName = detectorInfo.Name;
            _MeasurementType = HardwareConfiguration.ToSignalMeasurement(measurementInfo.MeasurementType);
            _Name = detectorInfo.Name + MeasurementSuffix(HardwareConfiguration.ToSignalMeasurement(measurementInfo.MeasurementType));
            Range = measurementInfo.Range;
            InitScaleCoefficients();
        }

        internal Measurement(Protocol owner, FcsParameterData parameterInfo)
            : this(owner)
        {
            _Description = parameterInfo.Description;
            DetectorName = parameterInfo.Detector;
            _MeasurementType = parameterInfo.Signal;
            _Name = parameterInfo.Name;
            Range = parameterInfo.Range;
            // The log coefficient object is replaced before InitScaleCoefficients. It carries the
            // parameter's decade count when that count is positive.
            if (parameterInfo.LogDecades > 0)
            {
                _ScaleCoefficients[Scale.Logarithmic] = new LogarithmicScaleCoefficients
                {
                    Decades = parameterInfo.LogDecades
                };
            }
            else
            {
                _ScaleCoefficients[Scale.Logarithmic] = new LogarithmicScaleCoefficients();
            }
            InitScaleCoefficients();
        }

        internal Measurement(Protocol owner, string name, SignalMeasurement measurementType)
            : this(owner)
        {
            // Range keeps the default set by the chained constructor.
            _Name = name;
            _Description = name;
            _MeasurementType = measurementType;
            InitScaleCoefficients();
        }

        //
        // change the detector ofthis measurement (specify detector name)
        //
        internal void ChangeDetector(Detector newDetector)
        {
            // The old detector must be captured before the name changes, because Detector is
            // looked up by name.
            Detector currentDetector = Detector;
            DetectorName = newDetector.Name;
            if (currentDetector != null)
            {
                // if old detector is not in use anymore
                // then remove it from the protocol
                if (!currentDetector.Measurements.Any())
                {
                    // A fluorescence replacement with no original name inherits the old detector's
                    // original name before the old detector is removed.
                    if (newDetector.SourceType == SourceType.Fluorescence && string.IsNullOrEmpty(newDetector.OriginalName))
                    {
                        newDetector.OriginalName = currentDetector.OriginalName;
                    }
                    Protocol.RemoveDetector(currentDetector);
                }
            }
        }

        internal void ChangeDetector(string detectorName, SourceType detectorType)
        {
            // Validates the name, reuses an existing detector with that name or adds one of the
            // given type, then switches to it.
            Detector.CheckName(detectorName);
            Detector d = Protocol.Detectors[detectorName];
            if (d == null)
            {
                d = Protocol.AddDetector(detectorName, detectorType);
            }
            ChangeDetector(d);
        }

        internal static void CheckDescription(string description)
        {
            // The validators return the exception rather than throw it, so these wrappers throw
            // only when one is returned.
            var description_exception = IsValidDescription(description);
            if (description_exception != null)
            {
                throw description_exception;
            }
        }

        internal static void CheckName(string name)
        {
            var name_exception = IsValidName(name);
            if (name_exception != null)
            {
                throw name_exception;
            }
        }

        internal void Copy(Measurement source)
        {
            // Fields are copied directly, with no validation and no notifications; DetectorName
            // alone uses its setter. Protocol, the data-load flag, the original time values and
            // AccumulatedMaxRange are not copied. Each coefficient is passed through
            // ScaleCoefficientCopier.Copy.
            _Description = source._Description;
            DetectorName = source.DetectorName;
            ID = source.ID;
            _MeasurementType = source.MeasurementType;
            _Name = source.Name;
            _Range = source._Range;
            _TimeStep = source.TimeStep;
            _ScaleCoefficients.Clear();
            _SortType = source.SortType;
            _IsForceUpdateRange = source._IsForceUpdateRange;
            foreach (var sourceScaleCoefficient in source._ScaleCoefficients)
            {
                _ScaleCoefficients.Add(
                    sourceScaleCoefficient.Key, ScaleCoefficientCopier.Copy(sourceScaleCoefficient.Value));
            }
        }

        public void CopyCoefficientsTo(Dictionary<Scale, ScaleCoefficients> dstDictionary)
        {
            // The destination is cleared first, so it ends up holding exactly this measurement's
            // scales.
            dstDictionary.Clear();
            foreach (var sourceScaleCoefficient in _ScaleCoefficients)
            {
                dstDictionary.Add(
                    sourceScaleCoefficient.Key, ScaleCoefficientCopier.Copy(sourceScaleCoefficient.Value));
            }
        }

        internal void SetDescriptionCore(string newDescription)
        {
            // Stores the description with no validation and no notification. The Description
            // setter adds both.
            _Description = newDescription;
        }

        internal void SetNameCore(string newName)
        {
            // Any existing entry with newName, checked through Protocol.Measurements.Contains,
            // makes this throw before anything changes.
            if (Protocol.Measurements.Contains(newName))
            {
                throw new KaluzaException(ModelMessages.NameDuplicated(newName));
            }

            _Name = newName;
        }

        internal void Update(DataColumn column)
        {
            // Name, description and type are written directly. DetectorName and Range go through
            // their setters, and the resolved detector's source type is overwritten before the
            // coefficients are recomputed.
            _Name = column.Name;
            DetectorName = column.Detector;
            _Description = column.Description;
            _MeasurementType = column.SignalMeasurement;
            Detector.SourceType = column.SourceType;
            Range = column.Range;
            _SortType = column.SortType;

            InitScaleCoefficients();
        }

        public void UpdateCoefficients(Dictionary<Scale, ScaleCoefficients> newCoefficients)
        {
            // Replaces every entry, so scales missing from newCoefficients disappear from this
            // measurement.
            _ScaleCoefficients.Clear();
            foreach (var newCoefficient in newCoefficients)
            {
                _ScaleCoefficients.Add(newCoefficient.Key, ScaleCoefficientCopier.Copy(newCoefficient.Value));
            }
        }

        public bool IsForceUpdateRange
        {
            get
            {
                // The stored flag has effect only for time measurements; for any other type this
                // returns false.
                return _IsForceUpdateRange && MeasurementType == SignalMeasurement.Time;
            }
            set
            {
                _IsForceUpdateRange = value;
            }
        }

        /// <summary>
        /// Update force range of Time-based measurement. only called in store pipeline
        /// </summary>
        public void ForceUpdateRange()
        {
            // -1 means nothing has been accumulated. The update runs once: the flag is cleared,
            // the range applied and the sentinel restored. For example, 5000 accumulated calls
            // UpdateRange(5000).
            if (!IsForceUpdateRange || DoubleUtilities.AreClose(AccumulatedMaxRange, -1))
            {
                return;
            }

            IsForceUpdateRange = false;
            UpdateRange(AccumulatedMaxRange);
            AccumulatedMaxRange = -1;

        }

        /// <summary>
        /// Writes _Range directly, so compensation is not invalidated, then recomputes the
        /// coefficients for the new range. Scatter and histogram plots that use this name then have
        /// their visible gates visited with SetGateRangeVisitor.
        /// </summary>
        public void UpdateRange(double range)
        {
            if (DoubleUtilities.AreClose(range, _Range))
            {
                return;
            }
            _Range = range;

            InitScaleCoefficients();

            var names = new List<string> { Name };

            // Builds a single-name set so the same lookup can take several names. HashSet's
            // default comparer matches names ordinally and case-sensitively.
            var measurementNames = new HashSet<string>(names);

            var axisByMeasurementNameDictionary
                = SearchReferenceItem(this.Protocol, measurementNames);

            foreach (var item in axisByMeasurementNameDictionary)
            {
                var visitor = new SetGateRangeVisitor(item);
                item.VisibleGates.VisitAll(visitor);
            }
        }

        private static List<TransformationPlotSheetItem> SearchReferenceItem(Protocol protocol, HashSet<string> measurementNames)
        {
            var visitor = new List<TransformationPlotSheetItem>();
            // Scans every sheet node. A scatter plot matches on either axis, and continue stops it
            // being checked again as a histogram. A histogram matches on its single axis.
            foreach (var node in protocol.Sheets.AllNodes)
            {
                var scatterplotSheetItem = node.Item as ScatterPlotSheetItem;
                if (scatterplotSheetItem != null)
                {
                    if (measurementNames.Contains(scatterplotSheetItem.XAxis.MeasurementName) ||
                        measurementNames.Contains(scatterplotSheetItem.YAxis.MeasurementName))
                    {
                        visitor.Add(scatterplotSheetItem);
                        continue;
                    }
                }

                var histogramSheetItem = node.Item as HistogramPlotSheetItem;
                if (histogramSheetItem != null)
                {
                    if (measurementNames.Contains(histogramSheetItem.Axis.MeasurementName))
                    {
                        visitor.Add(histogramSheetItem);
                    }
                }
            }

            return visitor;
        }

        internal static string MeasurementSuffix(SignalMeasurement measurement)
        {
            // Maps a signal type to its name suffix. Values outside these five throw
            // NotSupportedException.
            switch (measurement)
            {
                case SignalMeasurement.Area: return "-A";
                case SignalMeasurement.Height: return "-H";
                case SignalMeasurement.Time: return "-T";
                case SignalMeasurement.Unknown: return "-U";
                case SignalMeasurement.Width: return "-W";
                default: throw new NotSupportedException("Unknown measurement type.");
            }
        }

        internal void NormalizeName()
        {
            // Builds the name from the detector name and suffix; for example, FL2 with Height
            // gives "FL2-H". It is applied through the Name setter only when it differs and is not
            // already taken.
            var newName = DetectorName + MeasurementSuffix(MeasurementType);
            if (!NameComparer.Equals(Name, newName) && !Protocol.Measurements.Contains(newName))
            {
                Name = newName;
            }
        }
        #endregion Internal Methods

        #region Scale methods
        /// <summary>
        /// Return the value of the measurement range that is on the front of screen .
        /// </summary>
        public double Maximum(Scale scale)
        {
            // The scale argument is ignored; every scale tops out at Range.
            return Range;
        }

        /// <summary>
        /// Return the value of the measurement range that is on the front of screen .
        /// </summary>
        public double Minimum(Scale scale)
        {
            // Linear and hyperlog minimums are a fixed constant. Log and logicle minimums are
            // derived from Range, not from the stored Min, so they bound the full range.
            switch (scale)
            {
                case Scale.Linear:
                    return Constants.MinimumLogicalValue;

                case Scale.Logarithmic:
                    var logRange = _ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                    return Range / Math.Pow(10, logRange.Decades);

                case Scale.Logicle:
                    var logicleCoefs = _ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
                    return KaluzaMath.InverseLogicle(
                        0,
                        Range,
                        logicleCoefs.Width,
                        logicleCoefs.Decades);

                case Scale.Hyperlog:
                    return Constants.MinimumLogicalValue;

                default:
                    throw new NotSupportedException("Unknown Scale type.");
            }
        }
        #endregion Scale methods

        #region Instance/Static Method
        public static PointM WorldToLogical(Measurement xm, Scale xs, Measurement ym, Scale ys, PointM point)
        {
            // Each axis converts on its own. A null measurement leaves its coordinate unchanged.
            return new PointM(WorldToLogical(xm, xs, point.X), WorldToLogical(ym, ys, point.Y));
        }

        /// <summary>
        /// Transform logical coordinate to display coordinate
        /// </summary>
        public static double WorldToLogical(Measurement m, Scale s, double value)
        {
            return m == null ? value : m.WorldToLogical(s, value);
        }

        public static PointM LogicalToWorld(Measurement xm, Scale xs, Measurement ym, Scale ys, PointM point)
        {
            return new PointM(LogicalToWorld(xm, xs, point.X), LogicalToWorld(ym, ys, point.Y));
        }

        public static double LogicalToWorld(Measurement m, Scale s, double value)
        {
            return m == null ? value : m.LogicalToWorld(s, value);
        }

        public static double AxisLogicalMax(Measurement measurement, Scale scale)
        {
            // The logical position of Range on the given scale. Without a measurement, the logical
            // maximum constant is used.
            return measurement != null ?
                            measurement.WorldToLogical(scale, measurement.Maximum(scale)) :
                            Constants.MaximumLogicalValue;
        }

        public static double AxisLogicalMin(Measurement measurement, Scale scale)
        {
            return measurement != null ?
                            measurement.WorldToLogical(scale, measurement.Minimum(scale)) :
                            Constants.MinimumLogicalValue;
        }

        public static double AxisWorldMax(Measurement measurement, Scale scale)
        {
            // World-space bounds. Without a measurement, these fall back to the logical constants.
            return measurement != null ?
                            measurement.Maximum(scale) :
                            Constants.MaximumLogicalValue;
        }

        public static double AxisWorldMin(Measurement measurement, Scale scale)
        {
            return measurement != null ?
                            measurement.Minimum(scale) :
                            Constants.MinimumLogicalValue;
        }
        #endregion

        #region TimeStep
        /// <summary>
        /// Multiplies time step to the given value.
        /// </summary>
        public double WorldToTime(double value, bool isAcquisition = false)
        {
            // Multiplies channel values by the step and rounds to two decimals; for example, 1234
            // times 0.01 gives 12.34. Without a step, the value is only rounded.
            var timeStep = GetOrCalculateTimeStepForDataSet(isAcquisition);
            if (timeStep.HasValue)
            {
                value *= timeStep.Value;
                return Math.Round(value, 2);
            }

            return Math.Round(value, 2);
        }

        /// <summary>
        /// Divides time step to the given value.
        /// </summary>
        public double TimeToWorld(double value, bool isAcquisition = false)
        {
            // Divides by the same step without rounding, so WorldToTime followed by this may not
            // return the exact original value.
            var timeStep = GetOrCalculateTimeStepForDataSet(isAcquisition);
            if (timeStep.HasValue)
            {
                value /= timeStep.Value;
                return value;
            }

            return value;
        }
        #endregion

        #endregion Methods

        #region Equality Members
        public override bool Equals(object obj)
        {
            // A non-Measurement argument becomes null and compares unequal.
            return Equals(obj as Measurement);
        }

        public bool Equals(Measurement other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares the stored _Range, not the Range getter. The coefficient comparison uses
            // SequenceEqual on the wrappers, so it depends on entry order and on each
            // coefficient's equality.
            return
                _CaseSensitiveComparer.Equals(Description, other.Description) &&
                Detector.NameComparer.Equals(DetectorName, other.DetectorName) &&
                Equals(MeasurementType, other.MeasurementType) &&
                NameComparer.Equals(Name, other.Name) &&
                Equals(_Range, other._Range) &&
                Equals(_TimeStep, other._TimeStep) &&
                ScaleCoefficients.SequenceEqual(other.ScaleCoefficients) &&
                Equals(_SortType, other.SortType) &&
                Equals(IsForceUpdateRange, other.IsForceUpdateRange);
        }

        /// <summary>
        /// Compares only identifying fields, so measurements that differ only in range,
        /// coefficients or time step still match.
        /// </summary>
        public bool NameTypeEquals(Measurement other)
        {
            if (other == null)
            {
                return false;
            }

            return
                _CaseSensitiveComparer.Equals(Description, other.Description) &&
                Detector.NameComparer.Equals(DetectorName, other.DetectorName) &&
                Equals(MeasurementType, other.MeasurementType) &&
                NameComparer.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            // Indexes all three scales directly, so each must be present in the coefficient
            // dictionary.
            return new HashCodeAccumulator()
                .CombineHashCode(Description, _CaseSensitiveComparer)
                .CombineHashCode(DetectorName, Detector.NameComparer)
                .CombineHashCode(MeasurementType)
                .CombineHashCode(Name, NameComparer)
                .CombineHashCode(Range)
                .CombineHashCode(ScaleCoefficients[Scale.Linear])
                .CombineHashCode(ScaleCoefficients[Scale.Logarithmic])
                .CombineHashCode(ScaleCoefficients[Scale.Logicle])
                .CombineHashCode(SortType)
                .CombineHashCode(IsForceUpdateRange)
                .Result;
        }
        #endregion Equality Members

        #region Validation and Naming

        /// <summary>
        /// Returns null when the value is acceptable, otherwise the exception without throwing it.
        /// For example, " FL1" gives the leading-space error and "" gives the empty error.
        /// </summary>
        public static KaluzaException IsValidDescription(string description)
        {
            if (description == null)
                return new KaluzaException(ModelMessages.ValidationEmpty());

            if (description.Length == 0)
                return new KaluzaException(ModelMessages.ValidationEmpty());

            if (!_CaseSensitiveComparer.Equals(description, description.TrimStart()))
                return new KaluzaException(ModelMessages.ValidationLeadingSpace());

            if (!_CaseSensitiveComparer.Equals(description, description.TrimEnd()))
                return new KaluzaException(ModelMessages.ValidationTrailingSpace());

            return null;
        }

        /// <summary>
        /// Same checks as IsValidDescription, using NameComparer for the trim comparisons.
        /// </summary>
        public static KaluzaException IsValidName(string name)
        {
            if (name == null)
                return new KaluzaException(ModelMessages.ValidationEmpty());

            if (name.Length == 0)
                return new KaluzaException(ModelMessages.ValidationEmpty());

            if (!NameComparer.Equals(name, name.TrimStart()))
                return new KaluzaException(ModelMessages.ValidationLeadingSpace());

            if (!NameComparer.Equals(name, name.TrimEnd()))
                return new KaluzaException(ModelMessages.ValidationTrailingSpace());

            return null;
        }

        internal string DetectorName
        {
            get { return _DetectorName; }
            set
            {
                // Only a real change, judged by the detector name comparer, stores the value,
                // notifies the Protocol and invalidates compensation.
                if (!Detector.NameComparer.Equals(_DetectorName, value))
                {
                    _DetectorName = value;
                    Protocol.MeasurementChanged(this, null);
                    Protocol.Compensation.Invalidate();
                }
            }
        }
        #endregion Validation and Naming

        #region Measurement Used(Actually refers to in use) In Protocol

        //
        // returns whether any dependent object is referencing this measurement
        //
        internal bool IsUsed
        {
            // Both checks are answered by the application strategy. IsUsed covers any dependent
            // object, while MeasurementIsUsed covers only gates in plots.
            get { return AnalysisModel.ApplicationStrategy.MeasurementIsUsed(this); }
        }

        //
        // returns whether any Gate in a plot is referencing this measurement
        //
        public bool MeasurementIsUsed()
        {
            return AnalysisModel.ApplicationStrategy.MeasurementIsUsedInPlot(this);
        }
        #endregion //Measurement Used In Protocol
    }
}
