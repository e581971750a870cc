/*
 * Holds the model objects that describe QC indices and their display: custom formula-based
 * indices, the choice between statistic, hardware and custom kinds, a QC index bound to a
 * parameter, scale and gate, LJ plot settings, statistic display flags and a time interval.
 * Several of these types share one pattern of a value Equals, a CopyTo that writes into an
 * existing instance, and a GetHashCode. CopyTo on QCIndex and QCIndexType copies deeply, filling
 * or creating a nested QCIndexType or CustomQCIndex instead of sharing the reference, and Clone is
 * CopyTo into a fresh QCIndex. CustomQCIndex notifies observers of property changes and records
 * which fields were edited, while its equality and hash rest on its Id alone. QCIndexType.Equals
 * chooses which field to compare from the kind of index, and its hash follows the same choice so
 * equal types hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The two-argument constructor creates a fresh GUID string Id and marks the index new; the
    /// Id-taking constructor keeps the given Id and leaves IsNew false. The copy constructor copies
    /// Id, name, expression, result and both change flags but not IsNew, so a copy starts with
    /// IsNew false.
    /// </summary>
    public class CustomQCIndex : ObservableObject
    {
        private string _Id;
        private string _name;
        private string _expression;
        private double _result;

        /// <summary>
        /// Public fields set to true by the Name and Expression setters when a value actually
        /// changes; nothing in this class resets them.
        /// </summary>
        public bool IsNameChanged;
        public bool IsExpressionChanged;
        public bool IsNew;
        
        public CustomQCIndex(string name, string expression)
        {
            _Id = System.Guid.NewGuid().ToString();
            _name = name;
            _expression = expression;
            IsNameChanged = false;
            IsExpressionChanged = false;
            IsNew = true;
        }

        public CustomQCIndex(string id, string name, string expression)
        {
            _Id = id;
            _name = name;
            _expression = expression;
            IsNameChanged = false;
            IsExpressionChanged = false;
        }

        public CustomQCIndex(CustomQCIndex ci)
        {
            _Id = ci._Id;
            _name = ci.Name;
            _expression = ci.Expression;
            _result = ci.Result;
            IsNameChanged = ci.IsNameChanged;
            IsExpressionChanged = ci.IsExpressionChanged;
        }

        public string Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // PropertyChanged is raised only when StringEx.EqualOrdinal reports a difference,
                // so assigning the current value again is silent. Changing Id changes Equals and
                // GetHashCode, so an index must not have its Id changed while it sits in a hashed
                // collection.
                if (!(StringEx.EqualOrdinal(_Id, value, true)))
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Only a real change sets IsNameChanged and notifies; Expression follows the same
                // rule with IsExpressionChanged.
                if (!StringEx.EqualOrdinal(_name, value, true))
                {
                    _name = value;
                    IsNameChanged = true;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Expression
        {
            get
            {
                return _expression;
            }
            set
            {
                if (!StringEx.EqualOrdinal(_expression, value, true))
                {
                    _expression = value;
                    IsExpressionChanged = true;
                    RaisePropertyChanged("Expression");
                }
            }
        }

        public double Result
        {
            get
            {
                return _result;
            }
            // No equality check here: every assignment, even of the same number, raises
            // PropertyChanged.
            set
            {
                    _result = value;
                    RaisePropertyChanged("Result");
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CustomQCIndex);
        }

        /// <summary>
        /// Two indices with different names or expressions but the same Id are equal; GetHashCode
        /// hashes that Id with the same Protocol.DescriptionComparer, so the two methods agree.
        /// </summary>
        public bool Equals(CustomQCIndex other)
        {
            if ((object)other == null)
            {
                return false;
            }
            return CaseSensitiveComparer.Equals(Id, other.Id);
        }

        public override int GetHashCode()
        {
            return new HashCodeAccumulator().CombineHashCode(Id, CaseSensitiveComparer).Result;
        }

        private static IEqualityComparer<string> CaseSensitiveComparer = Protocol.DescriptionComparer;
    }

    /// <summary>
    /// What are we going to compute our QC index on?
    /// </summary>
    public class QCIndexType : IEquatable<QCIndexType>
    {
        /// <summary>
        /// A kind of QC index that is based on actual sample statistics
        /// </summary>
        public StatisticsQCIndex StatisticIndex { get; set; }

        /// <summary>
        /// A QC index computed by the cytometer itself
        /// </summary>
        public HardwareQCIndex HardwareIndex { get; set; }

        /// <summary>
        /// A custom QC index computed from other QC indices
        /// </summary>
        public CustomQCIndex CustomQcIndex { get; set; }

        /// <summary>
        /// Is this a hardware QC?
        /// </summary>
        public bool IsHardwareIndex { get; set; }

        /// <summary>
        /// Count, PercentGated and PercentTotal describe a population and return true, the nine
        /// per-parameter statistics return false, and any other StatisticsQCIndex value throws
        /// NotSupportedException.
        /// </summary>
        public static bool IsPopulationStatistic(StatisticsQCIndex Statistic)
        {
            StatisticsQCIndex statistic = Statistic;
            switch (statistic)
            {
                case StatisticsQCIndex.Count:
                case StatisticsQCIndex.PercentGated:
                case StatisticsQCIndex.PercentTotal:
                {
                    return true;
                }
                case StatisticsQCIndex.Median:
                case StatisticsQCIndex.ArithmeticMean:
                case StatisticsQCIndex.Mode:
                case StatisticsQCIndex.StdDev:
                case StatisticsQCIndex.CV:
                case StatisticsQCIndex.HPCV:
                case StatisticsQCIndex.Minimum:
                case StatisticsQCIndex.Maximum:
                case StatisticsQCIndex.GeometricMean:
                {
                    return false;
                }
                default:
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// For the twelve listed values this returns the opposite of IsPopulationStatistic, but an
        /// unlisted value returns false instead of throwing, so it can be called with any value.
        /// </summary>
        public static bool IsParameterStatistic(StatisticsQCIndex Statistic)
        {
            StatisticsQCIndex statistic = Statistic;
            switch (statistic)
            {
                case StatisticsQCIndex.Count:
                case StatisticsQCIndex.PercentGated:
                case StatisticsQCIndex.PercentTotal:
                {
                    return false;
                }
                case StatisticsQCIndex.Median:
                case StatisticsQCIndex.ArithmeticMean:
                case StatisticsQCIndex.Mode:
                case StatisticsQCIndex.StdDev:
                case StatisticsQCIndex.CV:
                case StatisticsQCIndex.HPCV:
                case StatisticsQCIndex.Minimum:
                case StatisticsQCIndex.Maximum:
                case StatisticsQCIndex.GeometricMean:
                {
                    return true;
                }
                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The hardware flag decides which field is compared. For non-hardware types, a custom
        /// index on either side makes the result depend only on the custom Ids, and both sides
        /// must have one. If neither side has a custom index, StatisticIndex alone is compared.
        /// </summary>
        public bool Equals(QCIndexType other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                if (IsHardwareIndex != other.IsHardwareIndex)
                {
                    return false;
                }

                // Example: two non-hardware types with StatisticIndex Median and Mode but custom
                // indices of the same Id are equal, since StatisticIndex is not looked at once
                // either side has a custom index.
                if (IsHardwareIndex)
                    return (HardwareIndex == other.HardwareIndex);
                else if (other.CustomQcIndex != null || CustomQcIndex != null)
                {
                    if (CustomQcIndex != null && other.CustomQcIndex != null)
                    {
                        // Ids compare with string.Equals, an ordinal case-sensitive test, unlike
                        // CustomQCIndex.Equals, which uses Protocol.DescriptionComparer.
                        if (CustomQcIndex.Id.Equals(other.CustomQcIndex.Id))
                            return true;
                        else
                            return false;
                    }
                    return false;
                }
                else
                    return (StatisticIndex == other.StatisticIndex);
            }
        }

        /// <summary>
        /// The custom index is deep-copied as a new CustomQCIndex with the same Id. If this has
        /// none, other's custom index is cleared.
        /// </summary>
        public void CopyTo(QCIndexType other)
        {
            // All three plain fields are copied whatever the kind, so other ends with the same
            // hardware and statistic values even where Equals ignores them.
            other.IsHardwareIndex = IsHardwareIndex;
            other.HardwareIndex = HardwareIndex;
            other.StatisticIndex = StatisticIndex;
            if (CustomQcIndex != null)
                other.CustomQcIndex = new CustomQCIndex(CustomQcIndex);
            else
                other.CustomQcIndex = null;
        }

        /// <summary>
        /// The hardware case XORs in the constant hash of true, which leaves equal hardware types
        /// with equal hashes; a custom index contributes only its Id-based hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (IsHardwareIndex)
                return HardwareIndex.GetHashCode() ^ IsHardwareIndex.GetHashCode();
            if (CustomQcIndex != null)
                return CustomQcIndex.GetHashCode();

            // Only the fields that Equals compares for the given kind of index are hashed.
            return StatisticIndex.GetHashCode();
        }
    }

    /// <summary>
    /// Represents a QC Index
    /// </summary>
    public class QCIndex : IEquatable<QCIndex>
    {
        private string _ParameterName;
        public string ParameterName
        {
            get { return _ParameterName; }
            set { _ParameterName = value; }
        }

        /// <summary>
        /// Gets/sets the type of QC index that we're going to compute
        /// </summary>
        public QCIndexType IndexType { get; set; }

        public Scale? ParameterScale { get; set; }

        public string InputGateName { get; set; }

        #region Constructors

        /// <summary>
        /// Every property starts null; Equals, CopyTo and GetHashCode each handle a null in
        /// IndexType, InputGateName and ParameterScale.
        /// </summary>
        public QCIndex()
        {
            this.ParameterName = null;
            this.IndexType = null;
            this.ParameterScale = null;
            this.InputGateName = null;
        }
        #endregion

        #region IEquatable

        /// <summary>
        /// Fields compare in the order ParameterName, IndexType, InputGateName, ParameterScale,
        /// returning false at the first difference. ParameterName goes through Invariant.Compare
        /// with its flag set, while InputGateName uses plain ordinal string.Equals. For the last
        /// three, null on one side only is unequal and null on both sides counts as equal.
        /// </summary>
        public bool Equals(QCIndex other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                var eq = (0 == Invariant.Compare(ParameterName, other.ParameterName, true));
                if (!eq) return false;
                if (IndexType == null)
                {
                    if (other.IndexType != null) return false;
                }
                else
                {
                    eq = IndexType.Equals(other.IndexType);
                }
                if (!eq) return false;
                if (InputGateName == null)
                {
                    if (other.InputGateName != null) return false;
                }
                else
                {
                    eq = InputGateName.Equals(other.InputGateName);
                }
                if (!eq) return false;
                if (ParameterScale == null)
                {
                    if (other.ParameterScale != null) return false;
                }
                else if (other.ParameterScale == null)
                {
                    return false;
                }
                else
                {
                    eq = ParameterScale.Equals(other.ParameterScale);
                }

                return eq;
            }
        }

        #endregion

        #region CopyTo

        /// <summary>
        /// IndexType is copied into other's existing QCIndexType, or into a new one when other has
        /// none, rather than assigning the reference; the other three properties are assigned
        /// directly.
        /// </summary>
        public void CopyTo(QCIndex other)
        {
            other.ParameterName = ParameterName;
            if (IndexType == null)
            {
                other.IndexType = null;
            }
            else
            {
                if (other.IndexType == null) other.IndexType = new QCIndexType();
                IndexType.CopyTo(other.IndexType);
            }
            other.ParameterScale = ParameterScale;
            other.InputGateName = InputGateName;
        }
        #endregion

        #region Clone

        /// <summary>
        /// The fresh QCIndex has a null IndexType, so CopyTo builds a new QCIndexType whenever this
        /// one has an IndexType.
        /// </summary>
        public QCIndex Clone()
        {
            var clone = new QCIndex();
            CopyTo(clone);
            return clone;
        }
        #endregion

        #region GetHashCode

        /// <summary>
        /// Null properties add nothing and the rest are XORed, so order does not matter and equal
        /// hashes cancel: equal ParameterName and InputGateName strings together contribute 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (ParameterName != null)
                hash = ParameterName.GetHashCode();
            if (ParameterScale != null)
                hash ^= ParameterScale.GetHashCode();
            if (IndexType != null)
                hash ^= IndexType.GetHashCode();
            if (InputGateName != null)
                hash ^= InputGateName.GetHashCode();
            return hash;
        }
        #endregion
    }
    
    /// <summary>
    /// Delegates to QCIndex.Equals and GetHashCode so QCIndex values can key sets and dictionaries
    /// by value; x and obj must be non-null because the calls are made on them, while a null y just
    /// gives false.
    /// </summary>
    public class QCIndexComparer : IEqualityComparer<QCIndex>
    {
        public bool Equals(QCIndex x, QCIndex y)
        {
            return (x.Equals(y));
        }
        public int GetHashCode(QCIndex obj)
        {
            return (obj.GetHashCode());
        }
    }

    /// <summary>
    /// Represents a QC LJChart Settings
    /// </summary>
    public class QCLJPlotSettings
    {
        #region Properties

        public LJPlotPreferenceSetting PerferenceSetting
        {
            get;
            set;
        }

        public LJPlotBoundarySetting BoundarySetting
        {
            get;
            set;
        }

        #endregion

        #region Operations

        /// <summary>
        /// Each setting must be null on both sides or equal by its own Equals; the first mismatch
        /// returns false.
        /// </summary>
        public bool Equals(QCLJPlotSettings other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                bool equals = true;

                if (PerferenceSetting == null)
                {
                    if (other.PerferenceSetting != null) return false;
                }
                else
                {
                    equals = PerferenceSetting.Equals(other.PerferenceSetting);
                }
                if (!equals) return false;

                if (BoundarySetting == null)
                {
                    if (other.BoundarySetting != null) return false;
                }
                else
                {
                    equals = BoundarySetting.Equals(other.BoundarySetting);
                }
                if (!equals) return false;

                return equals;
            }
        }

        /// <summary>
        /// Writes into other's existing setting objects, creating them only when other's are null,
        /// and sets other's settings to null where this one has none.
        /// </summary>
        public void CopyTo(QCLJPlotSettings other)
        {
            if (PerferenceSetting == null)
            {
                other.PerferenceSetting = null;
            }
            else
            {
                if (other.PerferenceSetting == null) other.PerferenceSetting = new LJPlotPreferenceSetting();
                PerferenceSetting.CopyTo(other.PerferenceSetting);
            }
            if (BoundarySetting == null)
            {
                other.BoundarySetting = null;
            }
            else
            {
                if (other.BoundarySetting == null) other.BoundarySetting = new LJPlotBoundarySetting();
                BoundarySetting.CopyTo(other.BoundarySetting);
            }
        }

        /// <summary>
        /// The base here is object, so the hash starts from this instance's object hash and XORs in
        /// each non-null setting's hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            if (PerferenceSetting != null)
            {
                hashCode ^= PerferenceSetting.GetHashCode();
            }
            if (BoundarySetting != null)
            {
                hashCode ^= BoundarySetting.GetHashCode();
            }
            return hashCode;
        }
        #endregion
    }

    /// <summary>
    /// The user can set the statistics information for display in various statistic settings.
    /// </summary>
    public class StatisticsSummary
    {
        #region Properties

        public bool ShowLJPlotStatistics
        {
            get;
            set;
        }

        public bool ShowMean
        {
            get;
            set;
        }

        public bool ShowSD
        {
            get;
            set;
        }

        public bool ShowCV
        {
            get;
            set;
        }

        public bool ShowMin
        {
            get;
            set;
        }

        public bool ShowMax
        {
            get;
            set;
        }
        #endregion


        #region Operations

        public bool Equals(StatisticsSummary other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                if (ShowLJPlotStatistics.Equals(other.ShowLJPlotStatistics) &&
                    ShowMean.Equals(other.ShowMean) &&
                    ShowSD.Equals(other.ShowSD) &&
                    ShowCV.Equals(other.ShowCV) &&
                    ShowMin.Equals(other.ShowMin) &&
                    ShowMax.Equals(other.ShowMax))
                {
                    return true;
                }
                else
                {
                    return false;
                }               
            }
        }

        public void CopyTo(StatisticsSummary other)
        {
            other.ShowLJPlotStatistics = ShowLJPlotStatistics;
            other.ShowMean = ShowMean;
            other.ShowSD = ShowSD;
            other.ShowCV = ShowCV;
            other.ShowMin = ShowMin;
            other.ShowMax = ShowMax;
        }

        /// <summary>
        /// bool.GetHashCode is 1 for true and 0 for false, so the XOR of the six flags is 1 when an
        /// odd number are set and 0 otherwise; ShowMean and ShowSD alone give 1 ^ 1 = 0, the same
        /// as no flags.
        /// </summary>
        public override int GetHashCode()
        {
            return ShowLJPlotStatistics.GetHashCode() ^ ShowMean.GetHashCode() ^ ShowSD.GetHashCode() ^ ShowCV.GetHashCode() ^ ShowMin.GetHashCode() ^ ShowMax.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Public, mutable fields; nothing here keeps StartTime at or before EndTime.
    /// </summary>
    public class TimeInterval
    {
        #region Fields

        public DateTime StartTime;
        public DateTime EndTime;
        #endregion

        public TimeInterval(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// DateTime.Now is read twice, so EndTime can be slightly later than StartTime; both hold
        /// local time.
        /// </summary>
        public TimeInterval()
        {
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;
        }

        /// <summary>
        /// Both ends are inclusive, so a time equal to StartTime or EndTime is in range. If
        /// StartTime is after EndTime, no time passes both tests and the result is false for every
        /// input.
        /// </summary>
        public bool InRange(DateTime time)
        {
            if ((time >= StartTime) && (time <= EndTime))
                return true;
            else
                return false;
        }

        /// <summary>
        /// DateTime.Equals compares ticks only, so intervals whose times differ just in
        /// DateTimeKind are equal.
        /// </summary>
        public bool Equals(TimeInterval other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                return (StartTime.Equals(other.StartTime) && EndTime.Equals(other.EndTime));
            }
        }

        public void CopyTo(TimeInterval other)
        {
            other.StartTime = StartTime;
            other.EndTime = EndTime;
        }
    }
}
