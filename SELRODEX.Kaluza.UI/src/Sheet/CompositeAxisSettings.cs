/*
 * Holds one axis choice as a measurement name plus a scale, tied to a parent protocol, and answers
 * questions about that choice across every data set of that protocol. Each per-data-set query
 * looks the measurement up by name in that data set's own protocol, so one name can resolve to a
 * different measurement object in each data set. The aggregate properties (default scale,
 * validity, time or sort-index type, description, header) loop over the parent protocol's
 * DataSetRefs. A static comparer treats two settings as equal when their scale and measurement
 * name match.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet
{
    internal class CompositeAxisSettings
    {
        /// <summary>
        /// Protocol whose DataSetRefs are walked by every aggregate property below; it is chosen
        /// once in the constructor and never reassigned.
        /// </summary>
        private Protocol ParentProtocol;

        public string Measurement { get; private set; }
        public Scale Scale { get; private set; }

        /// <summary>
        /// One shared comparer instance, exposed read-only through MeasurementNameAndScaleComparer
        /// for sets, dictionaries and Distinct calls.
        /// </summary>
        private static readonly _MeasurementNameAndScaleComparer _Comparer = new _MeasurementNameAndScaleComparer();
        public static IEqualityComparer<CompositeAxisSettings> MeasurementNameAndScaleComparer { get { return _Comparer; } }

        /// <summary>
        /// Accepts only configured axis settings and throws NotSupportedException otherwise, so a
        /// built instance always has a measurement name and protocol taken from a real measurement.
        /// </summary>
        public CompositeAxisSettings(AxisSettings singleAxisSettings)
        {
            if (!singleAxisSettings.IsConfigured)
            {
                throw new NotSupportedException("CompositeAxisSettings is only for configured measurements");
            }
            Measurement = singleAxisSettings.Measurement.Name;
            Scale = singleAxisSettings.Scale;
            var protocol = singleAxisSettings.Measurement.Protocol;

            // When the protocol has an owner three levels up, the parent becomes that ancestor's
            // protocol, so the aggregate queries span its data sets; otherwise the measurement's
            // own protocol is used.
            if (protocol.Owner.Owner.Owner != null)
            {
                ParentProtocol = protocol.Owner.Owner.Owner.Protocol;
            }
            else
            {
                ParentProtocol = protocol;
            }
        }

        /// <summary>
        /// Sets the parent protocol directly, with no check on the measurement name; a null or
        /// empty name makes Description return an empty string.
        /// </summary>
        public CompositeAxisSettings(Protocol parent, string measurementName, Scale scale)
        {
            ParentProtocol = parent;
            Measurement = measurementName;
            Scale = scale;
        }

        private class _MeasurementNameAndScaleComparer : IEqualityComparer<CompositeAxisSettings>
        {
            /// <summary>
            /// Two nulls are equal and one null is not; otherwise the scales must match, and then
            /// the names are equal if both are null or if Measurement.NameComparer says they match
            /// when both are set.
            /// </summary>
            public bool Equals(CompositeAxisSettings x, CompositeAxisSettings y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                else if (x != null && y != null)
                {
                    if (x.Scale != y.Scale)
                    {
                        return false;
                    }
                    else if (x.Measurement == null && y.Measurement == null)
                    {
                        return true;
                    }
                    else if (x.Measurement != null && y.Measurement != null)
                    {
                        return Kaluza.Model.Measurement.NameComparer.Equals(x.Measurement, y.Measurement);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Starts from the scale's hash and XORs in the name's hash only when a name is
            /// present, so a nameless setting hashes to its scale alone.
            /// </summary>
            public int GetHashCode(CompositeAxisSettings obj)
            {
                var result = obj.Scale.GetHashCode();
                if (obj.Measurement != null)
                {
                    result ^= obj.Measurement.GetHashCode();
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the default scale of the first data set whose protocol yields a measurement for
        /// this name; with no such data set, or no data sets at all, it falls back to Scale.Linear.
        /// </summary>
        public Scale DefaultScale
        {
            get
            {
                foreach (var dsr in ParentProtocol.DataSetRefs)
                {
                    var measurement = GetMeasurementForDataSet(dsr);
                    if (measurement != null)
                    {
                        return measurement.DefaultScale;
                    }
                }
                return Scale.Linear;
            }
        }

        /// <summary>
        /// The lookup goes through the data set's protocol rather than ParentProtocol, so each data
        /// set resolves the name on its own; callers below treat a null result as an absent
        /// measurement.
        /// </summary>
        public Measurement GetMeasurementForDataSet(DataSetRef dataSet)
        {
            return dataSet.Protocol.Measurements[Measurement];
        }

        public bool IsValidForDataSet(DataSetRef dataSet)
        {
            Measurement m = GetMeasurementForDataSet(dataSet);
            return m != null && m.IsValid;
        }
        
        /// <summary>
        /// Stops at the first valid data set; an empty DataSetRefs list gives false.
        /// </summary>
        public bool IsValidAnyDataSet
        {
            get
            {
                foreach (var dsr in ParentProtocol.DataSetRefs)
                {
                    if (IsValidForDataSet(dsr))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Stops at the first invalid data set; an empty DataSetRefs list gives true, since nothing
        /// fails the check.
        /// </summary>
        public bool IsValidAllDataSets
        {
            get
            {
                foreach (var dsr in ParentProtocol.DataSetRefs)
                {
                    if (!IsValidForDataSet(dsr))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool IsTimeMeasurementForDataSet(DataSetRef dataSet)
        {
            Measurement m = GetMeasurementForDataSet(dataSet);
            return m != null && m.MeasurementType == SignalMeasurement.Time;
        }

        public bool IsTimeMeasurementAnyDataSet
        {
            // Any stops at the first data set whose measurement is a time measurement.
            get { return ParentProtocol.DataSetRefs.Any(IsTimeMeasurementForDataSet); }
        }
        public bool IsSortIndexMeasurementAnyDataSet
        {
            // True when the measurement in at least one data set has a SortType other than None.
            get { return ParentProtocol.DataSetRefs.Any(IsSortIndexMeasurementForDataSet); }
        }
        public bool IsSortIndexMeasurementForDataSet(DataSetRef dataSet)
        {
            Measurement m = GetMeasurementForDataSet(dataSet);
            return m != null && m.SortType != SortIndexType.None;
        }
        /// <summary>
        /// Returns an empty string when there is no name or no valid data set, the shared
        /// description when every valid data set's measurement has the same one, and null when they
        /// differ.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(Measurement) ||
                    !IsValidAnyDataSet)
                {
                    return string.Empty;
                }
                // This query is lazy, so Any, First and the loop below each run the lookups again.
                var likelyUniformMeasurements = ParentProtocol.DataSetRefs.Where(dsr => IsValidForDataSet(dsr)).Select(dsr => GetMeasurementForDataSet(dsr));
                if (likelyUniformMeasurements.Any())
                {
                    var first = likelyUniformMeasurements.First().Description;
                    foreach (var item in likelyUniformMeasurements)
                    {
                        // Ordinal comparison, so descriptions that differ only in case count as
                        // different and the result becomes null.
                        if (!string.Equals(first, item.Description, StringComparison.Ordinal))
                        {
                            return null;
                        }
                    }
                    return first;
                }
                else
                {
                    return null; //empty is not null -- this means we have no datasets
                }
            }
        }

        /// <summary>
        /// Combines the name and description through the Common_HeaderAndValue format only when the
        /// description is non-empty and differs from the name under current-culture comparison; a
        /// null description from mixed data sets, an empty one, or one equal to the name gives just
        /// the name.
        /// </summary>
        public string Header
        {
            get
            {
                string description = Description;
                if (string.Compare(Measurement, description, StringComparison.CurrentCulture) != 0 && 
                    !string.IsNullOrEmpty(description))
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.Common_HeaderAndValue, Measurement, description);
                }
                else
                {
                    return Measurement;
                }
            }
        }
    }
}
