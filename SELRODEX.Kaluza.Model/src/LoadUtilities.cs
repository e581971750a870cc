/*
 * Helpers for the loading layer that turn loaded data columns, transformation tables and worklist
 * control numbers into protocol state. Column loading gives every column a detector name, splits
 * detectors shared by columns of different source types, then fills detector voltage and gain and
 * creates measurements. The transformation methods set linear, logarithmic or logicle coefficients
 * on a measurement and record the measurement name and scale for each transformation name in
 * static maps, which FindMeasurementName and FindMeasurementScale read later. Control numbers are
 * stored per child position by StoreControlNumber and resolved into detector names by
 * UpdateControlDetectors. All three static maps use Dictionary.Add, so a repeated key throws until
 * the matching Clear method runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Implements a collection of common operations used in loading experiment data and worklists.
    /// </summary>
    /// <remarks>Generally used by the loading layer of Kaluza and by tests</remarks>
    internal static class LoadUtilities
    {
        #region Columns

        /// <summary>
        /// Primes a Measurements collection with information gathered from a specified table of columns.
        /// </summary>
        public static void CreateMeasurements(DataColumnList columns)
        {
            // Existing non-empty detector names seed the generator, so names made up later never
            // collide with them under Detector.NameComparer.
            var unique = new UniqueNameGenerator(from c in columns where !String.IsNullOrEmpty(c.Detector) select c.Detector, Detector.NameComparer);
            // Must run before the loop below, because the detector lookup and measurement creation
            // rely on every column having a detector name.
            UpdateDataColumns(columns, unique);

            var protocol = columns.Owner.Owner.Protocol;
            foreach (var column in columns.Where(c => c.IsEnabled))
            {
                // A column whose detector is not found still gets a measurement; only the voltage
                // and gain copy is skipped.
                var detector = protocol.Detectors[column.Detector];
                if (detector != null)
                {
                    // Voltage and gain are copied only while the detector still holds zero, so the
                    // first enabled column with a nonzero value wins and later columns do not
                    // overwrite it.
                    if (detector.Voltage == 0 && column.Voltage != 0)
                        detector.Voltage = Convert.ToInt32(column.Voltage);
                    if (detector.Gain == 0.0M && column.Gain != 0)
                        detector.Gain = Convert.ToDecimal(column.Gain);
                }

                protocol.FindOrCreateMeasurement(column);
            }

            // Runs once after every enabled column has been turned into a measurement.
            protocol.UpdateMeasurements();
        }

        private static void UpdateDataColumns(DataColumnList columns, UniqueNameGenerator detectorNames)
        {
            // if lin sourced time parameter, convert to explicitly remove asinh from the default configuration
            foreach (var column in (from c in columns where c.SourceType == SourceType.Unknown && c.SignalMeasurement == SignalMeasurement.Time select c))
                column.SignalMeasurement = SignalMeasurement.Unknown;

            // ensure each column is mapped to a detector
            foreach (var column in (from p in columns where String.IsNullOrEmpty(p.Detector) select p))
                column.Detector = detectorNames.MakeUnique(column.Name);

            // ensure each column has a unique scale
            var comparer = new DisabledColumnComparer();
            // Only detector groups for which Uniform reports false on SourceType are split; other
            // groups keep their shared detector name.
            foreach (var group in (from c in columns group c by c.Detector into g
                                   where !g.Uniform(c => c.SourceType)
                                   select g))
            {
                var mapping = new Dictionary<SourceType, string>();
                // Columns are ranked Disabled 0, Hidden 1, Visible 2, Compensation 3 and sorted
                // highest first, so the most active column keeps the original detector name.
                // Example: detector FL1 with a Visible column of source A and a Disabled column of
                // source B gives A the name FL1 and B the name FL1 (2), if that is free.
                var ordered = group.OrderByDescending(D => D.State, comparer);
                var first = ordered.First();
                // The first column's name is already in the generator's set, so it is mapped
                // directly instead of going through MakeUnique.
                mapping[first.SourceType] = first.Detector;
                foreach (var column in ordered)
                {
                    if (!mapping.ContainsKey(column.SourceType))
                        mapping.Add(column.SourceType, detectorNames.MakeUnique(column.Detector));

                    // Every column of the same source type in the group shares one name;
                    // column.Detector still holds the group's original name until this line runs,
                    // so MakeUnique always starts from that name.
                    column.Detector = mapping[column.SourceType];
                }
            }
        }

        /// <summary>
        /// Finalizes changes made to the specified dataset.
        /// </summary>
        public static void FinalizeDataSet(DataSet item)
        {
            item.Columns.UpdateEngine();
        }

        /// <summary>
        /// Keeps the set of names already handed out or present, and every returned name is added
        /// to it, so no two calls return the same name.
        /// </summary>
        private class UniqueNameGenerator
        {
            private const string Indexed_Name_Format = "{0} ({1})";

            private HashSet<string> ExistingNames;

            public UniqueNameGenerator(IEnumerable<string> existingNames, IEqualityComparer<string> comparer)
            {
                ExistingNames = new HashSet<string>(existingNames, comparer);
            }

            public string MakeUnique(string desired)
            {
                string result;
                if (ExistingNames.Contains(desired))
                {
                    // Suffixes start at 2: for "FL1" with "FL1" and "FL1 (2)" taken, the loop
                    // returns "FL1 (3)".
                    int i = 2;
                    do
                        result = String.Format(CultureInfo.CurrentCulture, Indexed_Name_Format, desired, i++);
                    while (ExistingNames.Contains(result));
                }
                else
                    result = desired;

                // The name is recorded even when it was free, so a second call with the same
                // desired name gets a suffix.
                ExistingNames.Add(result);

                return result;
            }
        }

        /// <summary>
        /// Ranks column states for ordering; a state outside the four listed throws
        /// KeyNotFoundException from the lookup.
        /// </summary>
        private class DisabledColumnComparer : IComparer<DataColumnState>
        {
            public int Compare(DataColumnState x, DataColumnState y)
            {
                var lookup = new Dictionary<DataColumnState, int>
                {
                    {DataColumnState.Disabled, 0},
                    {DataColumnState.Hidden, 1},
                    {DataColumnState.Visible, 2},
                    {DataColumnState.Compensation, 3}
                };
                return lookup[x].CompareTo(lookup[y]);
            }
        }

        #endregion

        #region Protocol

        /// <summary>
        /// Copies over scale coefficients from an input protocol to another protocol.
        /// </summary>
        public static void CopyMeasurementsCoefficientsOnly(Protocol source, Protocol target)
        {
            // first, take cues from the source scales and apply them to the target scales
            foreach (var s in source.Measurements)
            {
                // Target measurements are matched by name and created when absent.
                var tScale = target.FindOrCreateMeasurement(s.Name);
                // Each source scale's coefficients are copied through a visitor dispatched on the
                // target's coefficient object for the same scale, so the target must hold an entry
                // for every scale key of the source.
                foreach (Scale scale in s.ScaleCoefficients.Keys)
                {
                    // create a dispatch visitor
                    var visitor = new CopyScaleCoefficientsVisitor(s.ScaleCoefficients[scale]);
                    // bind back in data information using the dispatcher
                    tScale.ScaleCoefficients[scale].Accept(visitor);
                }
                // do not lock down the target when dealing with the coefficients only
                tScale.InitScaleCoefficients(false);
            }
        }

        /// <summary>
        /// Sets the protocol mode.
        /// </summary>
        public static void SetProtocolMode(Protocol pObject, ScaleModeType smType)
        {
            pObject.CurrentMode = smType;
        }

        /// <summary>
        /// Initializes data get name get methods from a table of column transformations.
        /// </summary>
        /// <param name="protocol">Protocol containing target measurement</param>
        /// <param name="name">Name of the transformation to map</param>
        /// <returns>Measurement created to support this transformation</returns>
        public static Measurement MeasurementFromColumnTransformation(Protocol protocol, string name)
        {
            // Registers the transformation with Scale.Unknown; a transformation name registered
            // twice before ClearMeasurementCache throws from Dictionary.Add.
            var measure = protocol.FindOrCreateMeasurement(name);
            _TransformationMeasurementMap.Add(name, measure.Name);
            _TransformationScaleMap.Add(name, Scale.Unknown);
            return measure;
        }

        /// <summary>
        /// Initializes data from a table of linear transformations.
        /// </summary>
        public static Measurement MeasurementFromLinearScale(Protocol protocol, string name, String source, double displayRange, double offset)
        {
            // The measurement is found by the source name; the transformation name serves only as
            // the key in the cache maps.
            var measure = protocol.FindOrCreateMeasurement(source);
            // A zero range is replaced by the default so that Max never becomes zero.
            if (DoubleUtilities.IsZero(measure.Range))
                measure.Range = Constants.DefaultMeasurementRange;

            // modify the current linear coefficients
            var coefficients = measure.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;
            coefficients.DisplayRange = displayRange;
            coefficients.Offset = offset;
            if (measure.MeasurementType == SignalMeasurement.Time && measure.Range == 0)
            {
                coefficients.Max = Constants.DefaultMeasurementRange;
                coefficients.Min = 0;
            }
            else
            {
                // Min is the offset and Max is the range; with range 1000 and offset 10 the linear
                // scale spans 10 to 1000.
                coefficients.Max = measure.Range;
                coefficients.Min = offset;
            }

            _TransformationMeasurementMap.Add(name, measure.Name);
            _TransformationScaleMap.Add(name, Scale.Linear);
            return measure;
        }

        /// <summary>
        /// Initializes data from a table of log transformations.
        /// </summary>
        public static Measurement MeasurementFromLogScale(Protocol protocol, string name, String source, double displayRange, double decades)
        {
            // Same lookup and range defaulting as the linear variant, but for the logarithmic
            // coefficients.
            var measure = protocol.FindOrCreateMeasurement(source);
            if (DoubleUtilities.IsZero(measure.Range))
                measure.Range = Constants.DefaultMeasurementRange;

            var coefficients = measure.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
            coefficients.DisplayRange = displayRange;
            coefficients.Decades = decades;
            if (measure.MeasurementType == SignalMeasurement.Time && measure.Range == 0)
            {
                coefficients.Max = Constants.DefaultMeasurementRange;
                coefficients.Min = 1;
            }
            else if (coefficients.Decades >= Constants.MinimumLogDecades)
            {
                // Min sits the given number of decades below Max: range 10000 with 4 decades gives
                // Min = 10000 / 10^4 = 1.
                coefficients.Max = measure.Range;
                coefficients.Min = (measure.Range) / (Math.Pow(10.0, coefficients.Decades));
            }
            else
                throw new NotSupportedException("unsupported decades value");

            _TransformationMeasurementMap.Add(name, measure.Name);
            _TransformationScaleMap.Add(name, Scale.Logarithmic);
            return measure;
        }

        /// <summary>
        /// Initializes data from a table of logicle transformations.
        /// </summary>
        public static Measurement MeasurementFromLogicleScale(Protocol protocol, string name, String source, double displayRange, double decades, double width)
        {
            var measure = protocol.FindOrCreateMeasurement(source);
            if (DoubleUtilities.IsZero(measure.Range))
                measure.Range = Constants.DefaultMeasurementRange;

            var coefficients = measure.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
            coefficients.DisplayRange = displayRange;
            coefficients.Decades = decades;
            // Width is clamped to at least 0.01 before it is stored or used for Min.
            if (width < 0.01)
                width = 0.01;
            coefficients.Width = width;
            if (measure.MeasurementType == SignalMeasurement.Time && measure.Range == 0)
            {
                coefficients.Max = Constants.DefaultMeasurementRange;
                coefficients.Min = 0;
            }
            else if (coefficients.Decades >= 1.0)
            {
                coefficients.Max = measure.Range;
                // Min is the value KaluzaMath.InverseLogicle returns for 0 with this range, width
                // and decades; decades below 1 throw after the other coefficients were already
                // written.
                coefficients.Min = KaluzaMath.InverseLogicle(0, measure.Range, width, decades);
            }
            else
                throw new NotSupportedException("unsupported decades value");

            _TransformationMeasurementMap.Add(name, measure.Name);
            _TransformationScaleMap.Add(name, Scale.Logicle);
            return measure;
        }

        /// <summary>
        /// Sets linear coefficients on a measurement.
        /// </summary>
        public static void LoadLinearCoefficients(Measurement value, double displayrange, double offset)
        {
            // Same coefficient setup as MeasurementFromLinearScale on a measurement already in
            // hand, without the time case and without updating the transformation maps.
            if (DoubleUtilities.IsZero(value.Range))
                value.Range = Constants.DefaultMeasurementRange;

            var coefficients = value.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;
            coefficients.DisplayRange = displayrange;
            coefficients.Offset = offset;
            coefficients.Max = value.Range;
            coefficients.Min = coefficients.Offset;
        }

        /// <summary>
        /// Sets log coefficients on a measurement.
        /// </summary>
        public static void LoadLogCoefficients(Measurement value, double dDecades, double dDisplayRange)
        {
            if (DoubleUtilities.IsZero(value.Range))
                value.Range = Constants.DefaultMeasurementRange;

            var coefficients = value.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
            coefficients.Decades = dDecades;
            // Decades is stored before the check, so a rejected value stays on the coefficients
            // while DisplayRange keeps its old value.
            if (coefficients.Decades >= Constants.MinimumLogDecades)
            {
                coefficients.Max = value.Range;
                coefficients.Min = (value.Range) / (Math.Pow(10.0, coefficients.Decades));
            }
            else
                throw new NotSupportedException("unsupported decades value");
            coefficients.DisplayRange = dDisplayRange;
        }

        /// <summary>
        /// Sets logicle coefficients on a measurement.
        /// </summary>
        public static void LoadLogicleCoefficients(Measurement value, double dDecades, double dDisplayRange, double dWidth)
        {
            // Mirrors MeasurementFromLogicleScale without the time case or cache registration,
            // including the 0.01 width floor and the rule that decades must be at least 1.
            if (DoubleUtilities.IsZero(value.Range))
                value.Range = Constants.DefaultMeasurementRange;

            var coefficients = value.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
            coefficients.Decades = dDecades;
            coefficients.DisplayRange = dDisplayRange;
            if (dWidth < 0.01)
                dWidth = 0.01;
            coefficients.Width = dWidth;
            if (coefficients.Decades >= 1.0)
            {
                coefficients.Max = value.Range;
                coefficients.Min = KaluzaMath.InverseLogicle(0, value.Range, dWidth, dDecades);
            }
            else
                throw new NotSupportedException("unsupported decades value");
        }

        /// <summary>
        /// Gets the configured transformation measurement name as configured when the transformation was initialized.
        /// </summary>
        public static string FindMeasurementName(string transformationName)
        {
            // Only names registered by the MeasurementFrom methods since the last
            // ClearMeasurementCache are found; any other name throws NotSupportedException instead
            // of KeyNotFoundException.
            if (!_TransformationMeasurementMap.ContainsKey(transformationName))
                throw new NotSupportedException("cannot find measurement");

            return _TransformationMeasurementMap[transformationName];
        }

        /// <summary>
        /// Gets the configured transformation measurement scale as configured when the transformation was initialized.
        /// </summary>
        public static Scale FindMeasurementScale(string transformationName)
        {
            if (!_TransformationScaleMap.ContainsKey(transformationName))
                throw new NotSupportedException("cannot find measurement");

            return _TransformationScaleMap[transformationName];
        }

        /// <summary>
        /// Must run between loads, since the maps reject a transformation name that is already
        /// present.
        /// </summary>
        public static void ClearMeasurementCache()
        {
            _TransformationScaleMap.Clear();
            _TransformationMeasurementMap.Clear();
        }

        public static void ClearControlNumberCache()
        {
            _ChildControlNumberMap.Clear();
        }

        /// <summary>
        /// Resolves stored control numbers into detector names for a compensation parent. The early
        /// return leaves the control number cache untouched.
        /// </summary>
        public static void UpdateControlDetectors(WorklistEntry parent)
        {
            if (parent.ContainerType != ContainerType.Compensation || parent.Children.Count == 0)
                return;

            var detecors = parent.Protocol.Compensation.CompensatedDetectorNames.ToList();
            bool dependent = false;
            // With no compensated detectors on the parent, each child's own compensated detector
            // list is used instead.
            if (detecors.Count == 0)
                dependent = true;

            // Keys are child positions recorded by StoreControlNumber, and stored positions that
            // do not fall within the parent's children are skipped.
            foreach (int index in _ChildControlNumberMap.Keys)
            {
                int controlNumber = _ChildControlNumberMap[index];
                if (index >= 0 && index < parent.Children.Count)
                {
                    // can't look at the protocol of the parent so use the the protocol of the child.
                    if (dependent)
                        detecors = parent.Children[index].Protocol.Compensation.CompensatedDetectorNames.ToList();

                    // The control number indexes the detector list: control 1 with detectors A, B,
                    // C gives B; a number outside the list clears the detector and sets the
                    // child's component type to None.
                    if (controlNumber >= 0 && controlNumber < detecors.Count)
                    {
                        // have mapping of controls to detectors
                        parent.Children[index].ControlDetector = detecors[controlNumber];
                    }
                    else
                    {
                        parent.Children[index].ControlDetector = String.Empty;
                        parent.Children[index].ComponentType = ComponentType.None;
                    }
                }
            }

            // Cleared after resolving, so the positions do not carry over to the next parent.
            ClearControlNumberCache();
        }

        /// <summary>
        /// Records a control number only for Control entries whose number is not -1 and whose
        /// owner's owner is a compensation container.
        /// </summary>
        public static void StoreControlNumber(WorklistEntry entry, int controlNumber)
        {
            if (entry.ComponentType == ComponentType.Control && controlNumber != -1 && 
                entry.Owner != null && entry.Owner.Owner != null && entry.Owner.Owner.ContainerType == ContainerType.Compensation)
            {
                // The key is the entry's position among its owner's entries, found by UniqueId; a
                // second entry at the same position before the cache is cleared throws from
                // Dictionary.Add.
                _ChildControlNumberMap.Add(entry.Owner.FirstIndex(E => E.UniqueId == entry.UniqueId), controlNumber);
            }
        }

        /// <summary>
        /// Transformation name to the scale it was set up with, filled by the MeasurementFrom
        /// methods.
        /// </summary>
        private static Dictionary<string, Scale> _TransformationScaleMap = new Dictionary<string, Scale>();
        /// <summary>
        /// Transformation name to the name of the measurement that holds its coefficients.
        /// </summary>
        private static Dictionary<string, string> _TransformationMeasurementMap = new Dictionary<string, string>();

        /// <summary>
        /// Child position to control number; positions carry no parent identity, so every stored
        /// entry applies to the next UpdateControlDetectors call.
        /// </summary>
        private static Dictionary<int, int> _ChildControlNumberMap = new Dictionary<int, int>();

        #endregion
    }
}
