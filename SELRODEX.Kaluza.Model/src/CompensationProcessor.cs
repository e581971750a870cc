/*
 * Builds spillover and autofluorescence compensation for a worklist entry and writes it into
 * compensation keyed by detector and compensation keyed by column. Sources come from FCS keyword
 * strings, DFC triples, CytoExpert or Navios metadata, or an existing list-mode compensation. Each
 * loader parses into shared state: Size, a Sources list with one entry per matrix index, and the
 * Spillover and Autofluorescence arrays, with SetSize making the loaders agree on one size. Load
 * runs the loaders a rule set selects, fills list-mode compensation, may transpose, and finally
 * fills detector compensation, choosing one source per detector through the priority comparer.
 * Malformed input logs a warning and drops only the affected array, while an unresolvable
 * spillover parameter or an out-of-range spillover value throws a KaluzaException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model
{
    internal class CompensationProcessor
    {
        /// <summary>
        /// Inclusive bounds for SpilloverIsValid, read once from application settings when the
        /// class is initialized.
        /// </summary>
        private static readonly double MaximumSpilloverValue = Settings.Default.MaximumSpilloverValue;
        private static readonly double MinimumSpilloverValue = Settings.Default.MinimumSpilloverValue;

        /// <summary>
        /// When true, both configure steps write Constants.DefaultAutofluorescenceValue instead of
        /// the Autofluorescence array. LoadDefaultAutofluorescence sets it, LoadFromListModeComp
        /// sets it when every value equals that default, and the Navios loader clears it.
        /// </summary>
        private bool UseDefaultAutofluorescence;
        /// <summary>
        /// Per-source autofluorescence, indexed like Sources; null when nothing was loaded or a
        /// loader rejected its input.
        /// </summary>
        private double[] Autofluorescence;

        /// <summary>
        /// One entry per matrix index. SetSize fills it with placeholders named FL1, FL2, …, and
        /// loaders replace entries once they resolve real parameters or columns.
        /// </summary>
        private List<ValueSource> Sources;
        /// <summary>
        /// Matrix dimension shared by all loaders; 0 means no loader has fixed it yet.
        /// </summary>
        private int Size;

        /// <summary>
        /// Square Size×Size matrix indexed by source index, with 1.0 on the diagonal from SetSize;
        /// null when absent or rejected.
        /// </summary>
        private double[,] Spillover;

        /// <summary>
        /// Orders candidate sources of one detector, built from the data set's signal priority.
        /// </summary>
        private ValuePriorityComparer PriorityComparerInstance;

        /// <summary>
        /// Order matters. List-mode compensation is filled before TransposeSpillover runs, so only
        /// the detector compensation sees the transposed matrix. The CytoExpert and Navios loaders
        /// run after the keyword loaders and match names against the sources those already set.
        /// </summary>
        public static void Load(FcsFile file, WorklistEntry entry)
        {
            CompensationProcessor processor = new CompensationProcessor(entry);

            // The rule set inspects the file's attributes and decides which of the steps below
            // apply.
            FcsRuleSet ruleSet = new FcsRuleSet();
            ruleSet.Execute(file.Attributes);

            if (ruleSet.LoadBdSpillover)
            {
                // BD and FCS spillover strings carry parameter names (fcs3 = false), while the
                // comp string below is read without names as negated percentages.
                processor.LoadSpilloverFromString(file, file.BdSpillover, false);
            }

            if (ruleSet.LoadCompSpillover)
            {
                processor.LoadSpilloverFromString(file, file.CompSpillover, true);
            }

            if (ruleSet.LoadDfcSpillover)
            {
                processor.LoadSpilloverFromDFC(file);
            }

            if (ruleSet.LoadFcsSpillover)
            {
                processor.LoadSpilloverFromString(file, file.FcsSpillover, false);
            }

            if (ruleSet.LoadDefaultAutofluorescence)
            {
                processor.LoadDefaultAutofluorescence();
            }

            if (ruleSet.LoadKeywordAutofluorescence)
            {
                processor.LoadAutofluorescenceFromString(file, file.Autofluorescence);
            }

            // CytoExpert autofluorescence is read only for files with the CYTEXPERTFIL keyword at
            // FCS version 3 or later.
            if (entry.DataSet.Metadata.ContainsKey("CYTEXPERTFIL") && (Int32)file.FileVersion >= 3)
            {
                processor.LoadCytoExpertAutoFlInfos(file, entry.DataSet.Metadata);
            }

            if (entry.DataSet.Metadata.ContainsKey(KeyWordAutofl20))
            {
                processor.LoadAutofluorescenceFromNavios(file, entry.DataSet.Metadata[KeyWordAutofl20]);
            }

            if (ruleSet.LoadReverseCompensation)
            {
                processor.ConfigureListModeCompensation(entry.DataSet.SourceCompensation);
            }

            if (ruleSet.TransposeReverseSpillover)
            {
                // Transposes the matrix already written into the data set's list-mode
                // compensation, not the processor's own matrix.
                entry.DataSet.SourceCompensation.Spillover.Transpose();
            }

            if (ruleSet.TransposeSpillover)
            {
                processor.TransposeSpillover();
            }

            // Runs unconditionally; it leaves the compensation untouched when no loader fixed a
            // size.
            processor.ConfigureDetectorCompensation(entry.Protocol.Compensation);
        }

        /// <summary>
        /// Rebuilds detector compensation from a stored list-mode compensation, using its
        /// column-level values as the loader input.
        /// </summary>
        public static void ConvertToDetectorComp(Int32 serializerVersion, ListmodeCompensation compensation)
        {
            WorklistEntry wkEntry = compensation.Owner.Owner;

            CompensationProcessor processor = new CompensationProcessor(wkEntry);

            // Compensation serialized at versions up to 182 first has its spillover copied onto
            // related columns.
            if (serializerVersion <= 182)
            {
                CopySpilloverToRelatedColumns(compensation.Spillover);
            }

            processor.LoadFromListModeComp(compensation);
            processor.ConfigureDetectorCompensation(wkEntry.Protocol.Compensation);
        }


        /// <summary>
        /// Records where one matrix index comes from: detector name, measurement name, signal type,
        /// and data set and column position. SourceIndex is the index into the matrix.
        /// </summary>
        private class ValueSource
        {
            public Boolean IsEnabled { get; private set; }
            public String DetectorName { get; private set; }

            public Int32 ColumnDataSet { get; private set; }
            public Int32 ColumnIndex { get; private set; }
            public Int32 SourceIndex { get; private set; }

            public String MeasurementName { get; private set; }

            public SignalMeasurement SignalType { get; private set; }

            internal ValueSource(Int32 sourceIndex, FcsParameterData parameter)
            {
                this.SourceIndex = sourceIndex;

                // Follows the Promotion chain to its last parameter and takes the name, detector,
                // signal and position from it; IsEnabled stays false for this kind of source.
                FcsParameterData calibration = parameter;
                while (calibration.Promotion != null) calibration = calibration.Promotion;
                this.MeasurementName = calibration.Name;
                this.DetectorName = calibration.Detector;
                this.SignalType = calibration.Signal;

                this.ColumnDataSet = calibration.DataSet;
                this.ColumnIndex = calibration.Position;
            }

            /// <summary>
            /// Column-based source used for list-mode conversion, and the only constructor that
            /// copies IsEnabled.
            /// </summary>
            internal ValueSource(Int32 sourceIndex, DataColumn column)
            {
                this.SourceIndex = sourceIndex;

                this.ColumnDataSet = column.SourceDataSetIndex;
                this.ColumnIndex = column.SourceColumnIndex;
                this.DetectorName = column.Detector;
                this.IsEnabled = column.IsEnabled;
                this.MeasurementName = column.Name;
                this.SignalType = column.SignalMeasurement;
            }


            /// <summary>
            /// Placeholder for an unresolved index. It has no measurement name, an Unknown signal
            /// and -1 positions, so ListModeColumns does not count it as located.
            /// </summary>
            internal ValueSource(Int32 sourceIndex, String detector)
            {
                this.ColumnDataSet = -1;
                this.ColumnIndex = -1;
                this.SignalType = SignalMeasurement.Unknown;

                this.SourceIndex = sourceIndex;
                this.DetectorName = detector;
            }
        }

        /// <summary>
        /// Sorts the better source first: non-null before null, then enabled before disabled, then
        /// by the position of its signal type in the priority sequence, then by lower SourceIndex.
        /// </summary>
        private class ValuePriorityComparer : IComparer<ValueSource>
        {
            private readonly IEnumerable<SignalMeasurement> MeasurementPriority;

            /// <summary>
            /// Compares the specified x.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            public Int32 Compare(ValueSource x, ValueSource y)
            {
                if ((x == null) && (y == null))
                {
                    return 0;
                }

                if (x == null)
                {
                    return +1;
                }

                if (y == null)
                {
                    return -1;
                }

                // Only reached when exactly one source is enabled. true.CompareTo(false) is 1, so
                // reversing the operands puts the enabled source first.
                if (x.IsEnabled ^ y.IsEnabled)
                {
                    return y.IsEnabled.CompareTo(x.IsEnabled);
                }

                // An earlier position in the priority sequence wins; e.g. with priority [P, Q], a
                // P source sorts before a Q source.
                Int32 xIndex = MeasurementPriority.FirstIndex(s => s == x.SignalType);
                Int32 yIndex = MeasurementPriority.FirstIndex(s => s == y.SignalType);
                Int32 result = xIndex.CompareTo(yIndex);
                if (result != 0)
                {
                    return result;
                }

                // Ties fall back to matrix order, lower index first.
                return x.SourceIndex - y.SourceIndex;
            }

            internal ValuePriorityComparer(IEnumerable<SignalMeasurement> measurementPriority)
            {
                this.MeasurementPriority = measurementPriority;
            }
        }

        //////////////////////////////////////////////////////////////////////////////
        // This private class is used by ConfigureListModeCompensation for mapping
        // between Sources and Columns.
        private class SourceToColumnMapping
        {
            public Int32 Source { get; private set; }
            public Int32 Column { get; private set; }

            internal SourceToColumnMapping(Int32 sourceIndex, Int32 colIndex)
            {
                this.Source = sourceIndex;
                this.Column = colIndex;
            }
        }

        /// <summary>
        /// Only the comparer is set up; Size stays 0 and the arrays stay null until a loader runs.
        /// </summary>
        private CompensationProcessor(WorklistEntry entry)
        {
            this.PriorityComparerInstance = new ValuePriorityComparer(entry.DataSet.SignalPriority);
        }

        /// <summary>
        /// Fixes the matrix size on the first call and rejects a later call with a different size,
        /// returning false so the caller logs and drops its data. Each array is reallocated only
        /// when its flag is set, which discards earlier values, while Sources is created once and
        /// kept. Example: after a 4-parameter spillover, SetSize(3, …) fails, and SetSize(4, true,
        /// false) resets Autofluorescence to four zeros and keeps the four sources.
        /// </summary>
        private Boolean SetSize(Int32 size, Boolean initializeAutofluorescence, Boolean initializeSpillover)
        {
            if (this.Size > 0 && size != this.Size)
            {
                return false;
            }

            this.Size = size;
            // Captured before the list exists, so placeholders are added only on the first
            // successful call.
            Boolean initializeValues = this.Sources == null;
            if (initializeAutofluorescence)
            {
                this.Autofluorescence = new Double[size];
            }

            if (initializeValues)
            {
                this.Sources = new List<ValueSource>(size);
            }

            if (initializeSpillover)
            {
                this.Spillover = new Double[size, size];
            }

            for (Int32 i = 0; i < size; i++)
            {
                if (initializeSpillover)
                {
                    // Identity diagonal; the DFC loader relies on it because it skips From == To
                    // triples.
                    this.Spillover[i, i] = 1.0;
                }

                if (initializeValues)
                {
                    // Placeholder names are 1-based: FL1 to FLn.
                    this.Sources.Add(new ValueSource(i, Invariant.Format("FL{0}", i + 1)));
                }
            }

            return true;
        }

        /// <summary>
        /// Autofluorescence must be a fraction from 0 to 1 inclusive.
        /// </summary>
        private static Boolean AutofluorescenceIsValid(Double value)
        {
            return (value >= 0.0) && (value <= 1.0);
        }

        // This array contains one source per detector, where indexes are into
        // columns (i.e. indexes are not measurement indexes).
        private ValueSource[] DetectorSources()
        {
            if (this.Sources == null)
            {
                throw new InvalidOperationException();
            }

            // Groups sources by detector with the detector name comparer and keeps the first of
            // each group under PriorityComparerInstance. Example: an enabled index-0 source and a
            // disabled index-1 source on one detector yield only the index-0 source.
            return this.Sources.GroupBy(
                src => src.DetectorName,
                Detector.NameComparer
            ).Select(
                group => group.OrderBy(s => s, this.PriorityComparerInstance).First()
            ).ToArray();
        }



        /// <summary>
        /// Writes autofluorescence and off-diagonal spillover keyed by detector name, reading
        /// matrix entries through each detector's chosen source index.
        /// </summary>
        internal void ConfigureDetectorCompensation(DetectorCompensation compensation)
        {
            // No size or no sources means nothing was loaded, so the compensation is left as it
            // is.
            if (this.Size == 0 || this.Sources == null)
            {
                return;
            }

            ValueSource[] detectorSources = this.DetectorSources();
            for (int i = 0; i < detectorSources.Length; i++)
            {
                String detectorI = detectorSources[i].DetectorName;
                Int32 sourceI = detectorSources[i].SourceIndex;

                // The default flag takes precedence over any loaded array.
                if (this.UseDefaultAutofluorescence)
                {
                    compensation.DefaultAutofluorescence = Constants.DefaultAutofluorescenceValue;
                }
                else if (this.Autofluorescence != null)
                {
                    compensation.Autofluorescence[detectorI] = this.Autofluorescence[sourceI];
                }

                if (this.Spillover != null)
                {
                    for (int j = 0; j < detectorSources.Length; j++)
                    {
                        // Diagonal entries are skipped. Example: detectors A and B with chosen
                        // sources 0 and 2 get Spillover[A, B] = matrix[0, 2] and Spillover[B, A] =
                        // matrix[2, 0].
                        if (i != j)
                        {
                            ValueSource detectorJ = detectorSources[j];
                            compensation.Spillover[detectorI, detectorJ.DetectorName] = this.Spillover[sourceI, detectorJ.SourceIndex];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each source with every data set column it matches, using indexes into ds.Columns.
        /// </summary>
        private IEnumerable<SourceToColumnMapping> ListModeColumns(DataSet ds)
        {
            // If any Source has been associated with a column index and the
            // indexed column is different than the one queued up to be processed
            // then skip this mapping, because this is an incorrect match.
            // Eg. For the Instinct cell digester, in data sets within a
            // single sample the column indexes are different for the same
            // measurements, because they have different sets of populations
            // and metrics.
            System.Func<ValueSource, DataColumn, bool> cond = null;
            if (this.Sources == null)
            {
                return Enumerable.Empty<SourceToColumnMapping>();
            }

            // If any source knows its position, every source is matched by data set and column
            // position; otherwise all are matched by detector name.
            if (this.Sources.Any(s => s.ColumnIndex >= 0))
            {
                cond = new Func<ValueSource, DataColumn, bool>(ColumnLocationsMatch);
            }
            else
            {
                cond = new Func<ValueSource, DataColumn, bool>(DetectorsMatch);
            }

            // The query is deferred, so each enumeration by the caller rescans sources and
            // columns. One source can map to several columns, e.g. a detector-name match maps it
            // to every column of its detector.
            return
                from s in this.Sources
                from c in ds.Columns
                where cond(s, c)
                select new SourceToColumnMapping(s.SourceIndex, ds.Columns.IndexOf(c));
        }
        private static Boolean DetectorsMatch(ValueSource s, DataColumn c)
        {
            return Detector.NameComparer.Equals(s.DetectorName, c.Detector);
        }
        private static Boolean ColumnLocationsMatch(ValueSource s, DataColumn c)
        {
            // The column position and the data set index must both agree.
            return (s.ColumnIndex == c.SourceColumnIndex) && (s.ColumnDataSet == c.SourceDataSetIndex);
        }

        /// <summary>
        /// Copies the loaded values into the column-indexed list-mode compensation of the owning
        /// data set, spreads spillover to related columns, and marks every mapped column as
        /// fluorescence.
        /// </summary>
        internal void ConfigureListModeCompensation(ListmodeCompensation compensation)
        {
            DataSet dataSet = compensation.Owner;

            IEnumerable<SourceToColumnMapping> mappings = this.ListModeColumns(dataSet);

            if (this.UseDefaultAutofluorescence)
            {
                // The default value goes to every column, mapped or not.
                for (Int32 i = 0; i < dataSet.Columns.Count; i++)
                {
                    compensation.Autofluorescence[i] = Constants.DefaultAutofluorescenceValue;
                }
            }
            else if (this.Autofluorescence != null)
            {
                foreach (SourceToColumnMapping s in mappings)
                {
                    compensation.Autofluorescence[s.Column] = this.Autofluorescence[s.Source];
                }
            }

            if (this.Spillover != null)
            {
                foreach (SourceToColumnMapping fromS in mappings)
                {
                    foreach (SourceToColumnMapping toS in mappings)
                    {
                        // Pairs from the same source are skipped, which also leaves the diagonal
                        // alone. Example: source 0 → column 3 and source 1 → column 5 set
                        // Spillover[3, 5] = matrix[0, 1].
                        if (fromS.Source != toS.Source)
                        {
                            compensation.Spillover[fromS.Column, toS.Column] = this.Spillover[fromS.Source, toS.Source];
                        }
                    }
                }
            }

            // Runs even when no spillover was loaded, spreading whatever the compensation already
            // holds.
            CopySpilloverToRelatedColumns(compensation.Spillover);

            // Column edits are grouped into one batch update, which the using block ends.
            using (compensation.Owner.Owner.StartBatchUpdate(SyncReason.DataSetChanged))
            {
                foreach (SourceToColumnMapping s in mappings)
                {
                    DataColumn c = compensation.Owner.Columns[s.Column];
                    c.SourceType = SourceType.Fluorescence;
                    // A column without a detector takes its own name as detector name.
                    if (String.IsNullOrEmpty(c.Detector))
                    {
                        c.Detector = c.Name;
                    }
                }
            }
        }


        /// <summary>
        /// Takes each non-zero off-diagonal entry between two columns of the same signal
        /// measurement on different detectors. It writes the same value to every column pair of
        /// those two detectors that shares a measurement. Example: 0.12 at [D1 measurement M, D2
        /// measurement M] is also written to [D1 measurement N, D2 measurement N]. Column positions
        /// double as matrix indexes.
        /// </summary>
        internal static void CopySpilloverToRelatedColumns(Spillover spillover)
        {
            DataSet dataSet = spillover.Owner.Owner;

            for (Int32 from = 0; from < spillover.Size; from++)
            {
                for (Int32 to = 0; to < spillover.Size; to++)
                {
                    double value = spillover[from, to];
                    // Diagonal and zero entries have nothing to spread.
                    if ((from == to) || (value == 0.0))
                    {
                        continue;
                    }
                    if (dataSet.Columns[from].SignalMeasurement != dataSet.Columns[to].SignalMeasurement)
                    {
                        continue;
                    }

                    string fromDetector = dataSet.Columns[from].Detector;
                    string toDetector = dataSet.Columns[to].Detector;
                    // Detector names are compared here with plain string equality, not
                    // Detector.NameComparer. A missing detector on either side, or two columns on
                    // the same detector, skips the entry.
                    if ((fromDetector == null) || (toDetector == null) || fromDetector == toDetector)
                    {
                        continue;
                    }

                    // Find the other signal measurements that originate from the affected detectors.
                    IEnumerable<SignalMeasurement> otherMeasurements = dataSet.Columns
                        .Where(c => c.Detector == fromDetector)
                        .Union(dataSet.Columns.Where(c => c.Detector == toDetector))
                        .Select(c => c.SignalMeasurement)
                        .Distinct();
                    foreach (SignalMeasurement otherMeasurement in otherMeasurements)
                    {
                        foreach (DataColumn fromColumn in dataSet.Columns.Where(c => c.Detector == fromDetector && c.SignalMeasurement == otherMeasurement))
                        {
                            foreach (DataColumn toColumn in dataSet.Columns.Where(c => c.Detector == toDetector && c.SignalMeasurement == otherMeasurement))
                            {
                                // The original measurement is among otherMeasurements, so the
                                // source entry is also rewritten with its own value.
                                spillover[dataSet.Columns.IndexOf(fromColumn), dataSet.Columns.IndexOf(toColumn)] = value;
                            }
                        }
                    }
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////////
        //
        // This method fills content into fields:
        //     this.Autofluorescence
        //     this.Sources
        //     this.Size
        //
        internal void LoadAutofluorescenceFromString(FcsFile file, String keyword)
        {
            ///////////////////////////
            // Split input to get individual values
            //
            // The first value is the muber of elements which follows
            // then comes the parameters names and the values themselves
            String[] values = keyword.Split(',');

            // Check if we are legal at all, and get the size is so
            if (values.Length <= 0)
            {
                this.LogIgnoredAutofluorescence("keyword is empty");
                return;
            }

            Int32 size = 0;
            if (!Invariant.TryParse(values[0], out size))
            {
                this.LogIgnoredAutofluorescence("first value in keyword is not numeric");
                return;
            }

            // The layout is n, then n parameter names, then n values; e.g. "2,FL1,FL2,0.01,0.02"
            // has 5 = 1 + 2 + 2 values. Int64 keeps the sum from overflowing, and a negative n
            // gives a count that no array length equals.
            Int64 count = 1L + size + size;
            if (values.Length != count)
            {
                this.LogIgnoredAutofluorescence("keyword contains {0} values (expected {1})", values.Length, count);
                return;
            }

            // Resets Autofluorescence to n zeros; fails when an earlier spillover fixed another
            // size.
            if (!this.SetSize(size, true, false))
            {
                this.LogIgnoredAutofluorescence("inconsistent sizes identified for compensation.");
                return;
            }

            for (Int32 i = 0; i < size; i++)
            {
                String name = values[i + 1];

                // Each name is resolved to an FCS parameter, and any miss drops the whole table.
                Int32 index = file.FindParameter(name);

                if (index < 0)
                {
                    this.LogIgnoredAutofluorescence("keyword contains a parameter ({0}) that does not exist in the FCS file", name);
                    return;
                }

                FcsParameterData parm = file.Parameters[index];
                // A source already named by a spillover loader must name the same measurement at
                // this index, so both arrays stay aligned. Placeholders have no name and accept
                // any parameter.
                if (!String.IsNullOrEmpty(this.Sources[i].MeasurementName) &&
                    !Measurement.NameComparer.Equals(this.Sources[i].MeasurementName, parm.Name))
                {
                    this.LogIgnoredAutofluorescence("keyword contains a parameter ({0}) that does not match spillover.", parm.Name);
                    return;
                }

                // Sources replaced before a later failure stay replaced; only Autofluorescence is
                // cleared.
                this.Sources[i] = new ValueSource(i, parm);
            }

            // Load autofluorescence values
            for (Int32 i = 0; i < size; i++)
            {
                // Values follow the names, so value i is at 1 + n + i.
                Int32 index = 1 + size + i;
                String svalue = values[index];

                Double value = 0.0;
                if (!Invariant.TryParse(svalue, out value))
                {
                    this.LogIgnoredAutofluorescence("non-numeric autofluorescence value at index {0}", index);
                    return;
                }

                if (!AutofluorescenceIsValid(value))
                {
                    this.LogIgnoredAutofluorescence("autofluorescence {0} out of range", value);
                    return;
                }

                this.Autofluorescence[i] = value;
            }
        }

        //////////////////////////////////////////////////////////////////////////////
        //
        // This method fills content into fields:
        //     this.Autofluorescence
        //     this.Sources
        //     this.Size
        //
        internal void LoadAutofluorescenceFromNavios(FcsFile file, String keyword)
        {
            String[] values = keyword.Split(',');

            // Check if we are legal at all, and get the size is so
            if (values.Length <= 0)
            {
                this.LogIgnoredAutofluorescence("keyword is empty");
                return;
            }

            Int32 size = 0;
            if (!Invariant.TryParse(values[0], out size))
            {
                this.LogIgnoredAutofluorescence("first value in keyword is not numeric");
                return;
            }

            Int64 count = 1L + size + size;
            if (values.Length != count)
            {
                this.LogIgnoredAutofluorescence("keyword contains {0} values (expected {1})", values.Length, count);
                return;
            }

            if (!this.SetSize(size, true, false))
            {
                this.LogIgnoredAutofluorescence("inconsistent sizes identified for compensation.");
                return;
            }

            Double[] paramRanges = new Double[size];

            for (Int32 i = 0; i < size; i++)
            {
                String name = values[i + 1];

                // Navios names are detector names, so the lookup is by detector rather than by
                // parameter name.
                Int32 index = file.FindParameterByDetectorName(name);

                if (index < 0)
                {
                    this.LogIgnoredAutofluorescence("keyword contains a parameter ({0}) that does not exist in the FCS file", name);
                    return;
                }

                FcsParameterData parm = file.Parameters[index];
                if (!String.IsNullOrEmpty(this.Sources[i].MeasurementName) &&
                    !Measurement.NameComparer.Equals(this.Sources[i].MeasurementName, parm.Name))
                {
                    this.LogIgnoredAutofluorescence("keyword contains a parameter ({0}) that does not match spillover.", parm.Name);
                    return;
                }

                this.Sources[i] = new ValueSource(i, parm);

                // Each parameter's range is kept to scale its raw value below.
                paramRanges[i] = file.GetParameterRange(index);
            }

            // Load autofluorescence values
            for (Int32 i = 0; i < size; i++)
            {
                Int32 index = 1 + size + i;
                String svalue = values[index];
                Double value = 0.0;
                if (!Invariant.TryParse(svalue, out value))
                {
                    this.LogIgnoredAutofluorescence("non-numeric autofluorescence value at index {0}", index);
                    return;
                }

                // Dividing by the range turns the raw value into a fraction; e.g. 50 with a range
                // of 1024 gives about 0.049, which must then lie in 0..1.
                value /= paramRanges[i];
                if (!AutofluorescenceIsValid(value))
                {
                    this.LogIgnoredAutofluorescence("autofluorescence {0} out of range", value);
                    return;
                }

                this.Autofluorescence[i] = value;
            }

            // Clearing the flag lets this table be used even after LoadDefaultAutofluorescence
            // ran.
            this.UseDefaultAutofluorescence = false;
        }

        /// <summary>
        /// Metadata keyword that Load checks before reading the Navios table.
        /// </summary>
        private const String KeyWordAutofl20 = "@AUTOFL20";

        internal void LoadDefaultAutofluorescence()
        {
            // No size is required. This is used to tell that
            // we should load a vector full of default afl
            this.UseDefaultAutofluorescence = true;
            // Any earlier array is dropped; a later loader that calls SetSize with the
            // autofluorescence flag reallocates it.
            this.Autofluorescence = null;
        }

        //////////////////////////////////////////////////////////////////////////////
        //
        // This method fills content into fields:
        //     this.Autofluorescence
        //     this.Sources
        //     this.Size
        //
        internal void LoadFromListModeComp(ListmodeCompensation comp)
        {
            DataSet ds = comp.Owner;

            // Reallocates both arrays at the compensation's size. The copy loops then run over the
            // data set's column count, which must not exceed that size.
            if (!this.SetSize(comp.Size, true, true))
            {
                this.LogIgnoredSpillover("inconsistent sizes identified for compensation.");
                return;
            }

            for (Int32 i = 0; i < ds.Columns.Count; i++)
            {
                // Column-based sources carry IsEnabled and column positions taken from the data
                // set.
                Sources[i] = new ValueSource(i, ds.Columns[i]);
                this.Autofluorescence[i] = comp.Autofluorescence[i];

                for (Int32 j = 0; j < ds.Columns.Count; j++)
                {
                    this.Spillover[i, j] = comp.Spillover[i, j];
                }
            }

            // A table holding only the default value is kept as the default flag. An empty table
            // also counts, since All is true when there are no elements.
            this.UseDefaultAutofluorescence =
                this.Autofluorescence.All(val => val == Constants.DefaultAutofluorescenceValue);
        }


        //////////////////////////////////////////////////////////////////////////////
        //
        // This method fills content into fields:
        //     this.Spillover
        //     this.Sources (for fcs3 = false)
        //     this.Size
        //
        internal void LoadSpilloverFromString(FcsFile file, String spilloverDefinition, Boolean fcs3)
        {
            /////////////////////////
            // Split input to get individual values
            //
            // The first value is the muber of elements which follows
            // then comes the parameters names and the values themselves
            String[] values = spilloverDefinition.Split(',');

            // Check if we are legal at all, and get the size is so
            if (values.Length <= 0)
            {
                LogIgnoredSpillover("keyword is empty");
                return;
            }

            Int32 size = 0;
            if (!Invariant.TryParse(values[0], out size))
            {
                this.LogIgnoredSpillover("first value in keyword is not numeric");
                return;
            }

            // A matrix smaller than 2×2 is rejected.
            if (size < 2)
            {
                this.LogIgnoredSpillover("keyword contains less than two parameters");
                return;
            }

            // Expects 1 + n² values, plus n names unless fcs3; e.g. n = 3 gives 13 values with
            // names and 10 without. Int64 keeps n² from overflowing.
            Int64 count = 1L + ((Int64)size * size) + (fcs3 ? 0 : size);
            if (values.Length != count)
            {
                this.LogIgnoredSpillover("keyword contains {0} values (expected {1})", values.Length, count);
                return;
            }

            // Only Spillover is reallocated, to identity; Sources and Autofluorescence keep any
            // earlier content.
            if (!this.SetSize(size, false, true))
            {
                this.LogIgnoredSpillover("inconsistent sizes identified for compensation.");
                return;
            }

            if (!fcs3)
            {
                for (int i = 0; i < size; i++)
                {
                    var parameterName = values[i + 1];

                    //If this is SPILLOVER FCS2.0
                    //(does not consider the SPILLOVER used by the Guava)
                    var index = file.FindParameter(parameterName);

                    // A name that isn't found is tried as a 1-based parameter number; e.g. "3"
                    // becomes index 2.
                    if (index < 0)
                    {
                        // Try a 1-based reference.
                        int reference = -1;
                        if (Invariant.TryParse(parameterName, out reference))
                        {
                            index = reference - 1;
                        }
                    }

                    // An unresolvable name clears Spillover and aborts the whole load with an
                    // exception, rather than just skipping the matrix.
                    if (!file.IsValidParameterIndex(index))
                    {
                        LogIgnoredSpillover("keyword contains a parameter ({0}) that does not exist in the FCS file", parameterName);
                        throw new KaluzaException(ModelMessages.SpilloverInvalid());
                    }

                    this.Sources[i] = new ValueSource(i, file.Parameters[index]);
                }
            }

            // Values are laid out in blocks by from and read at 1 + names + from·n + to, then
            // stored at [to, from]. Example: n = 2 with names, from = 1 and to = 0 reads index 5
            // into Spillover[0, 1].
            for (Int32 to = 0; to < size; to++)
            {
                for (Int32 from = 0; from < size; from++)
                {
                    Int32 index = 1 + (fcs3 ? 0 : size) + (from * size) + to;
                    String svalue = values[index];

                    Double value = 0.0;
                    if (!Invariant.TryParse(svalue, out value))
                    {
                        this.LogIgnoredSpillover("non-numeric spillover value at index {0}", index);
                        return;
                    }

                    if (fcs3)
                    {
                        // Name-less comp values are negated and converted from percent before the
                        // range check.
                        value = UnitConverter.PercentToDouble(-value);
                    }

                    // An out-of-range value aborts with an exception, whereas a non-numeric one
                    // above only drops the matrix.
                    if (!SpilloverIsValid(value))
                    {
                        LogIgnoredSpillover("spillover value {0} out of range", value);
                        throw new KaluzaException(ModelMessages.SpilloverOutOfRange(to, from, value));
                    }

                    this.Spillover[to, from] = value;
                }
            }
        }

        /// <summary>
        /// Reads per-channel autofluorescence from the COMPCH, COMPAF and COMPGAIN keywords for
        /// both signal types and attaches parameter names and ranges from the $Pn keywords. Each
        /// value is stored at the index of the source whose measurement name matches. Any exception
        /// is caught and logged, which clears Autofluorescence.
        /// </summary>
        internal void LoadCytoExpertAutoFlInfos(FcsFile file, MetadataCollection metadata)
        {
            try
            {
                Dictionary<string, CytoExpertAutoFlInfo> autoFlInfos = new Dictionary<string, CytoExpertAutoFlInfo>();
                // Both passes share one dictionary, so a parse failure in either clears everything
                // gathered so far.
                FetchCytoExpertAutoFlInfoBySingalType(metadata, "A", autoFlInfos);
                FetchCytoExpertAutoFlInfoBySingalType(metadata, "H", autoFlInfos);

                if (autoFlInfos.Count <= 0)
                {
                    return;
                }

                // Without the channel table there are no parameter names to resolve, so nothing is
                // loaded.
                List<CytoExpertChannelInfo> infos = GetCytoExpertChannelInfos(metadata);
                if (infos == null)
                {
                    return;
                }

                foreach (CytoExpertChannelInfo info in infos)
                {
                    string channelName = info.ChannelName;
                    // Matches channels by name and copies the range and parameter name into the
                    // autofluorescence entry.
                    if (channelName != null && autoFlInfos.ContainsKey(channelName))
                    {
                        autoFlInfos[channelName].AutoFlRange = info.Range;
                        autoFlInfos[channelName].ParameterName = info.ParameterName;
                    }
                }

                // The size must equal the number of channels read; this also resets
                // Autofluorescence to zeros.
                if (!this.SetSize(autoFlInfos.Count, true, false))
                {
                    this.LogIgnoredAutofluorescence("CytoExpert Auto Fl error : inconsistent sizes identified for compensation.");
                    return;
                }

                foreach (var autoFlInfo in autoFlInfos.Values)
                {
                    int index = file.FindParameter(autoFlInfo.ParameterName);
                    if (index < 0)
                    {
                        this.LogIgnoredAutofluorescence("CytoExpert Auto Fl error : Keyword contains a parameter ({0}) that does not exist in the FCS file", autoFlInfo.ParameterName);
                        return;
                    }

                    FcsParameterData parm = file.Parameters[index];
                    // Matched with ordinal string equality against the current source names; -1
                    // means no source carries this name.
                    int sourceIndex = Sources.FindIndex(t => t.MeasurementName.Equals(parm.Name));
                    if (sourceIndex == -1)
                    {
                        this.LogIgnoredAutofluorescence("CytoExpert Auto Fl error : Keyword contains a parameter ({0}) that does not match spillover.", parm.Name);
                        return;
                    }

                    if (sourceIndex >= Sources.Count)
                    {
                        this.LogIgnoredAutofluorescence("CytoExpert Auto Fl error : The index is out of source range for parameter {0}.", parm.Name);
                        return;
                    }

                    this.Sources[sourceIndex] = new ValueSource(sourceIndex, parm);

                    if (sourceIndex >= this.Autofluorescence.Count())
                    {
                        this.LogIgnoredAutofluorescence("CytoExpert Auto Fl error : The index is out of fluorescence range for parameter {0}.", parm.Name);
                        return;
                    }

                    if (!AutofluorescenceIsValid(autoFlInfo.AutoFlValue))
                    {
                        this.LogIgnoredAutofluorescence("CytoExpert Auto Fl error : Autofluorescence {0} out of range", autoFlInfo.AutoFlValue);
                        return;
                    }

                    this.Autofluorescence[sourceIndex] = autoFlInfo.AutoFlValue;
                }
            }
            catch (Exception e)
            {
                this.LogIgnoredAutofluorescence("CytoExpert Auto Fl error : {0}", e.Message);
                return;
            }
        }

        /// <summary>
        /// Builds one entry per channel from three tab-separated lists that share positions:
        /// channel names, autofluorescence percentages and gains. The key is the channel name plus
        /// the type suffix, e.g. channel X with type "A" becomes "X-A". It runs only when all three
        /// keywords exist, and a type other than A or H does nothing.
        /// </summary>
        private void FetchCytoExpertAutoFlInfoBySingalType(MetadataCollection metadata, string type, Dictionary<string, CytoExpertAutoFlInfo> autoFLInfos)
        {
            if (metadata == null || autoFLInfos == null || !type.Equals("A") && !type.Equals("H"))
            {
                return;
            }

            string compchKeyWord = String.Format("COMPCH{0}", type);
            string compafKeyWord = String.Format("COMPAF{0}", type);
            string compgainKeyWord = String.Format("COMPGAIN{0}", type);

            if (metadata.ContainsKey(compchKeyWord) &&
                metadata.ContainsKey(compafKeyWord) &&
                metadata.ContainsKey(compgainKeyWord))
            {
                String compch = metadata[compchKeyWord];
                var compChList = compch.Split('\t');
                String compaf = metadata[compafKeyWord];
                var compAFList = compaf.Split('\t');
                var compgain = metadata[compgainKeyWord];
                var compGainList = compgain.Split('\t');

                // Iterates over the COMPAF list and reads the other two lists at the same
                // position; a channel already present keeps its first entry.
                for (int i = 0; i < compAFList.Length; i++)
                {
                    string channelName = String.Format("{0}-{1}", compChList[i], type);
                    if (!autoFLInfos.ContainsKey(channelName))
                    {
                        CytoExpertAutoFlInfo autoFLInfo = new CytoExpertAutoFlInfo();
                        autoFLInfo.ChannelName = channelName;
                        double gainFactor = 0.0;
                        if (!Invariant.TryParse(compAFList[i], out gainFactor))
                        {
                            this.LogIgnoredAutofluorescence("CytoExpert channel error : The auto fl value in keyword is not numeric");
                            // Clearing drops the entries of both signal types, so the caller sees
                            // an empty dictionary and loads nothing.
                            autoFLInfos.Clear();
                            return;
                        }
                        autoFLInfo.SetAutoFlValuePercent(gainFactor);
                        
                        double value = 0.0;
                        if (!Invariant.TryParse(compGainList[i], out value))
                        {
                            this.LogIgnoredAutofluorescence("CytoExpert channel error : The auto fl gain value in keyword is not numeric");
                            autoFLInfos.Clear();
                            return;
                        }
                        autoFLInfo.SetAutoFlGain(value);
                        autoFLInfos.Add(autoFLInfo.ChannelName, autoFLInfo);
                    }
                }
                               
            }
        }

        /// <summary>
        /// Builds one record per parameter, 1 to $PAR, from the $PnN, $PnS and $PnR keywords; a
        /// null result tells the caller to stop.
        /// </summary>
        private List<CytoExpertChannelInfo> GetCytoExpertChannelInfos(MetadataCollection metadata)
        {
            if (metadata == null)
            {
                return null;
            }
            if (!metadata.ContainsKey("$PAR"))
            {
                return null;
            }
            string parameterCount = metadata["$PAR"];
            int count = 0;
            if (!Invariant.TryParse(parameterCount, out count))
            {
                this.LogIgnoredAutofluorescence("CytoExpert channel info error : The parameter count value in keyword is not numeric.");
                return null;
            }

            List<CytoExpertChannelInfo> channelInfos = new List<CytoExpertChannelInfo>();
            // FCS parameter keywords are 1-based; e.g. i = 2 reads $P2N, $P2S and $P2R.
            for (int i = 1; i <= count; i++)
            {
                string parameterKeyWord = String.Format("$P{0}N", i);
                string NameKeyWord = String.Format("$P{0}S", i);
                string RangeKeyWord = String.Format("$P{0}R", i);

                if (!metadata.ContainsKey(parameterKeyWord) &&
                    !metadata.ContainsKey(NameKeyWord) &&
                    !metadata.ContainsKey(RangeKeyWord))
                {
                    this.LogIgnoredAutofluorescence("CytoExpert channel info error : Keyword is not found.");
                    channelInfos.Clear();
                    return null;
                }

                CytoExpertChannelInfo info = new CytoExpertChannelInfo();
                info.ParameterName = metadata[parameterKeyWord];
                info.Description = metadata[NameKeyWord];

                int RangeValue = 0;
                // A non-numeric range discards the whole list.
                if (!Invariant.TryParse(metadata[RangeKeyWord], out RangeValue))
                {
                    this.LogIgnoredAutofluorescence("CytoExpert channel info error : The range value ({0}) in keyword is not numeric.", RangeKeyWord);
                    channelInfos.Clear();
                    return null;
                }
                info.Range = RangeValue;

                channelInfos.Add(info);
            }

            return channelInfos;
        }

        //////////////////////////////////////////////////////////////////////////////
        //
        // This method fills content into fields:
        //     this.Spillover
        //     this.Sources
        //     this.Size
        //
        internal void LoadSpilloverFromDFC(FcsFile file)
        {
            // Triples use 1-based parameter numbers, so the largest From or To is the matrix size;
            // e.g. triples reaching parameter 5 give a 5×5 matrix.
            Int32 size = file.DfcSpillover.Max(
                tuple => tuple.From > tuple.To ? tuple.From : tuple.To
                );

            foreach (FcsCompensationTriple tuple in file.DfcSpillover)
            {
                // Every triple is checked before anything is sized, so a bad reference changes
                // nothing except clearing Spillover.
                if (!file.IsValidParameterIndex(tuple.From - 1) || !file.IsValidParameterIndex(tuple.To - 1))
                {
                    this.LogIgnoredSpillover("keyword refers to a parameter ({0} or {1}) that does not exist in the FCS file", tuple.From, tuple.To);
                    return;
                }
            }

            if (!this.SetSize(size, false, true))
            {
                this.LogIgnoredSpillover("inconsistent sizes identified for compensation.");
                return;
            }

            for (Int32 i = 0; i < size; i++)
            {
                // Sources are the first n FCS parameters in file order.
                this.Sources[i] = new ValueSource(i, file.Parameters[i]);
            }

            foreach (FcsCompensationTriple tuple in file.DfcSpillover)
            {
                // Diagonal triples are skipped, which keeps the 1.0 set by SetSize.
                if (tuple.From != tuple.To)
                {
                    Double sp = UnitConverter.PercentToDouble(tuple.Value);
                    if (!SpilloverIsValid(sp))
                    {
                        LogIgnoredSpillover("spillover value {0} out of range", tuple.Value);
                        throw new KaluzaException(ModelMessages.SpilloverOutOfRange(tuple.From, tuple.To, tuple.Value));
                    }

                    // Converted to 0-based and stored at [To - 1, From - 1]; e.g. From = 2 and To
                    // = 1 go to Spillover[0, 1].
                    this.Spillover[tuple.To - 1, tuple.From - 1] = sp;
                }
            }
        }

        /// <summary>
        /// Clearing the array makes both configure steps skip autofluorescence. The text is
        /// appended to a fixed prefix and then formatted with args, so braces in text act as
        /// placeholders.
        /// </summary>
        private void LogIgnoredAutofluorescence(String text, params Object[] args)
        {
            this.Autofluorescence = null;
            String message = Invariant.Format("Ignoring malformed autofluorescence: " + text, args);
            ExceptionLoggerUtilities.AppendWarningToLogFile(message);
        }

        /// <summary>
        /// Clearing the matrix makes both configure steps skip spillover; the message is built the
        /// same way as for autofluorescence.
        /// </summary>
        private void LogIgnoredSpillover(String text, params Object[] args)
        {
            this.Spillover = null;
            String message = Invariant.Format("Ignoring malformed spillover: " + text, args);
            ExceptionLoggerUtilities.AppendWarningToLogFile(message);
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private static Boolean SpilloverIsValid(Double spilloverValue)
        {
            return (spilloverValue >= MinimumSpilloverValue) && (spilloverValue <= MaximumSpilloverValue);
        }

        /// <summary>
        /// Swaps each entry above the diagonal with its mirror in place, so [to, from] becomes
        /// [from, to]. The diagonal is untouched, and a null matrix is left as it is.
        /// </summary>
        internal void TransposeSpillover()
        {
            if (this.Spillover == null)
            {
                return;
            }

            for (Int32 to = 0; to < this.Spillover.GetLength(0); to++)
            {
                for (Int32 from = to + 1; from < this.Spillover.GetLength(0); from++)
                {
                    Double temp = this.Spillover[to, from];
                    this.Spillover[to, from] = this.Spillover[from, to];
                    this.Spillover[from, to] = temp;
                }
            }
        }
    }
}
