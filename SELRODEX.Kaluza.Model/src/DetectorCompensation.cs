using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Encapsulates spillover and autofluorescence for a particular protocol, using detector
    /// names.
    /// </summary>
    public partial class DetectorCompensation : ICompensation, IEquatable<DetectorCompensation>
    {
        private static IComparer<string> CaseInsensitiveOrdering;
        private bool IsValid;
        private int _Revision;
        private AutofluorescenceVector AutofluorescenceValues;
        private SpilloverMatrix SpilloverValues;
        private string[] DetectorCache;
        private double[] AutofluorescenceCache;
        private double[,] SpilloverMatrixCache;
        private int[,] SpilloverMapCache;

        #region Encapsulations

        /// <summary>
        /// Incremented only when a compensation is changed in a way that will alter the compensated
        /// output. This is used to decide when data files must be reprocessed after a deferred write.
        /// </summary>
        public int Revision
        {
            get {
                // A frozen compensation reports int.MinValue and never recomputes, because
                // UpdateCompensation throws on frozen instances.
                if (this.IsFrozen)
                    return int.MinValue;
                this.UpdateCompensation();
                return this._Revision;
            }
        }

        /// <summary>
        /// The cached amount of autofluorescence applied by this compensation. It is a
        /// one-dimensional array with one entry per valid measurement, excluding time
        /// measurements, scaled by the range of each measurement.
        /// </summary>
        public double[] GetAutofluorescenceVector()
        {
            this.UpdateCompensation();
            return AutofluorescenceCache;
        }

        /// <summary>
        /// The cached spillover matrix. It is a two-dimensional square array with
        /// one row and column per compensated detector, in the same order as
        /// CompensatedDetectorNames.
        /// </summary>
        public double[,] GetSpilloverMatrix()
        {
            this.UpdateCompensation();
            return this.SpilloverMatrixCache;
        }

        /// <summary>
        /// The cached map of the spillover matrix. It maps between a measurement and
        /// the spillover matrix value that is applied to create a compensated signal.
        /// This allows for correct compensation when there are multiple detectors of
        /// the same name, each with a different set of measurements.
        /// </summary>
        public int[,] GetSpilloverMap()
        {
            this.UpdateCompensation();
            return this.SpilloverMapCache;
        }

        /// <summary>
        /// Get the autofluorescence values in this compensation.
        /// </summary>
        public IAutofluorescenceValues Autofluorescence
        {
            get { return AutofluorescenceValues; }
        }

        /// <summary>
        /// The detector names covered by this compensation, in protocol order, limited to biological
        /// detectors with at least one valid measurement. This list represents the rows and columns
        /// with which the spillover matrix is indexed.
        /// </summary>
        public IEnumerable<string> CompensatedDetectorNames
        {
            get {
                // Frozen instances skip the update. That update would throw, and it would also
                // overwrite a custom ordering given to Freeze(string[]).
                if (!this.IsFrozen)
                    this.UpdateCompensation();
                return this.DetectorCache;
            }
        }

        /// <summary>
        /// Check whether this compensation is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return AutofluorescenceValues.IsEmpty && SpilloverValues.IsEmpty; }
        }

        /// <summary>
        /// The protocol containing this compensation.
        /// </summary>
        public Protocol Protocol { get; internal set; }

        /// <summary>
        /// Get the spillover values in this compensation.
        /// </summary>
        public ISpilloverValues Spillover
        {
            get { return SpilloverValues; }
        }

        /// <summary>
        /// Clear all values from this compensation.
        /// </summary>
        public void Clear()
        {
            this.CheckNotFrozen();
            // Linked updates are held back while both value sets change, then sent once
            // afterwards, so linked compensations never see a half-cleared state.
            using (LinkedCompensation.Suspend()) {
                AutofluorescenceValues.Clear();
                SpilloverValues.Clear();
                this.Invalidate();
            }
            LinkedCompensation.Update(this);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DetectorCompensation);
        }

        public bool Equals(DetectorCompensation other)
        {
            if (other == null)
                return false;
            // Events and protocol deliberately not considered
            return this.AutofluorescenceValues.Equals(other.AutofluorescenceValues) &&
                this.SpilloverValues.Equals(other.SpilloverValues);
        }

        /// <summary>
        /// Removes any values remaining from detectors that are no longer in the protocol.
        /// </summary>
        public void FlushUnusedValues()
        {
            this.CheckNotFrozen();
            // Flushing reads CompensatedDetectorNames, which may rebuild the cache. Detectors that
            // are missing or have no valid measurement lose their values.
            using (LinkedCompensation.Suspend()) {
                AutofluorescenceValues.FlushUnusedValues();
                SpilloverValues.FlushUnusedValues();
            }
            LinkedCompensation.Update(this);
        }

        public override int GetHashCode()
        {
            return new HashCodeAccumulator()
                .CombineHashCode(this.AutofluorescenceValues)
                .CombineHashCode(this.SpilloverValues)
                .Result;
        }

        public void Invalidate()
        {
            this.IsValid = false;
        }

        #endregion
        #region Copy & Serialize

        /// <summary>
        /// Create new instance with same values.
        /// </summary>
        public DetectorCompensation Clone()
        {
            DetectorCompensation clone = new DetectorCompensation(this.Protocol);
            clone.CopyCore(this);
            return clone;
        }

        /// <summary>
        /// Copies values from another compensation.
        /// </summary>
        public void Copy(DetectorCompensation source)
        {
            this.CopyCore(source);
            this.IsFrozen = source.IsFrozen;
            // A frozen target can no longer rebuild its detector list, so the source's list is
            // copied. It is cloned so that neither instance shares the array.
            if (this.IsFrozen)
                this.DetectorCache = (string[]) source.DetectorCache.Clone();
            LinkedCompensation.Update(this);
        }

        internal void CopyCore(DetectorCompensation source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            using (LinkedCompensation.Suspend()) {
                AutofluorescenceValues.Copy(source.AutofluorescenceValues);
                SpilloverValues.Copy(source.SpilloverValues);
                this.Invalidate();
            }
        }

        internal void Import(DetectorCompensation source)
        {
            this.CopyCore(source);
            LinkedCompensation.Update(this);
        }

        #endregion
        #region Constructors

        /// <summary>
        /// This class is used exclusively by Kaluza, compensation instances should be accessed
        /// through the owning protocol directly.
        /// </summary>
        internal DetectorCompensation(Protocol owner)
        {
            this.AutofluorescenceCache = new double[0];
            this.DetectorCache = new string[0];
            this.SpilloverMatrixCache = new double[0, 0];
            this.SpilloverMapCache = new int[0, 0];
            this.AutofluorescenceValues = new AutofluorescenceVector(this);
            this.Protocol = owner;
            this.SpilloverValues = new SpilloverMatrix(this);
        }

        /// <summary>
        /// A single shared comparer gives DefinedValues and hash codes a stable, case-insensitive
        /// order.
        /// </summary>
        static DetectorCompensation()
        {
            CaseInsensitiveOrdering = new CaseInsensitiveComparer();
        }

        #endregion
        #region Internal

        /// <summary>
        /// The DefaultAutofluorescence is the value of autofluorescence that will be used
        /// for detector signals that do not have a defined autofluorescence value in this
        /// compensation.
        /// </summary>
        public double DefaultAutofluorescence
        {
            get { return AutofluorescenceValues.DefaultAutofluorescence; }
            set { AutofluorescenceValues.DefaultAutofluorescence = value; }
        }

        internal IEnumerable<AutofluorescenceValue> DefinedAutofluorescenceValues
        {
            get { return AutofluorescenceValues.DefinedValues; }
        }

        internal IEnumerable<SpilloverValue> DefinedSpilloverValues
        {
            get { return SpilloverValues.DefinedValues; }
        }

        /// <summary>
        /// Whether this compensation is a snapshot that can no longer be modified.
        /// </summary>
        internal bool IsFrozen { get; private set; }

        /// <summary>
        /// Prevent further modification to this compensation.
        /// </summary>
        internal void Freeze()
        {
            // The cache must be brought up to date before freezing, because UpdateCompensation
            // refuses to run once IsFrozen is set.
            this.UpdateCompensation();
            this.IsFrozen = true;
        }

        /// <summary>
        /// Use a custom cache ordering. This is used when generating
        /// a protocol export for an instrument where data files are aligned to a specific
        /// ordering with FCS parameters.
        /// </summary>
        internal void Freeze(string[] detectors)
        {
            this.UpdateCompensation();
            this.IsFrozen = true;
            // Replaces the computed order with the caller's order after the final update. Only the
            // detector list is reordered; the numeric caches keep the protocol order.
            this.DetectorCache = (string[]) detectors.Clone();
        }

        /// <summary>
        /// Change the name of a detector, automatically updating any signals that use it, as
        /// this class does not subscribe to protocol events.
        /// </summary>
        /// <param name="oldName">Old name</param>
        /// <param name="newName">New name</param>
        internal void RenameDetector(string oldName, string newName)
        {
            this.Invalidate();
            AutofluorescenceValues.Rename(oldName, newName);
            SpilloverValues.Rename(oldName, newName);
            // Only the link is checked here; no linked update is pushed. The rename itself goes
            // through Rename, which does not raise updates.
            LinkedCompensation.CheckLink(this.Protocol.Owner);
        }

        #endregion

        //
        // Cache
        //

        #region Cache

        private void CheckNotFrozen()
        {
            if (this.IsFrozen)
                throw new InvalidOperationException("Cannot operate on a frozen compensation.");
        }

        /// <summary>
        /// Compares two matrices entry by entry; a null matrix equals only another null.
        /// </summary>
        private static bool ArraysAreEqual<T>(T[,] a, T[,] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.GetLength(0) == b.GetLength(0) && a.GetLength(1) == b.GetLength(1)
                && a.Cast<T>().SequenceEqual(b.Cast<T>());
        }

        private void UpdateCompensation()
        {
            this.CheckNotFrozen();
            if (this.IsValid)
                return;
            // Produce a new cache in a local variable first
            string[] compensatedDetectors = this.GenerateCompensatedDetectors();
            double[] autofluorescence = this.GenerateAutofluorescence();
            double[,] spilloverMatrix = this.GenerateSpilloverMatrix(compensatedDetectors);
            int[,] spilloverMap = GenerateSpilloverMap(compensatedDetectors);
            // Detect changes
            bool changed = !autofluorescence.SequenceEqual(AutofluorescenceCache);
            changed = changed || !ArraysAreEqual(SpilloverMatrixCache, spilloverMatrix);
            changed = changed || !ArraysAreEqual(SpilloverMapCache, spilloverMap);
            // Update the cache
            this.DetectorCache = compensatedDetectors;
            // When nothing changed, the old arrays are kept. Callers holding an earlier array
            // therefore keep the same instance across revalidations.
            if (changed) {
                this._Revision++;
                this.AutofluorescenceCache = autofluorescence;
                this.SpilloverMatrixCache = spilloverMatrix;
                this.SpilloverMapCache = spilloverMap;
            }
            this.IsValid = true;
        }

        private string[] GenerateCompensatedDetectors()
        {
            return this.Protocol.Detectors
                .Where(d => d.SourceType == SourceType.Fluorescence && d.Measurements.Any(m => m.IsValid))
                .Select(d => d.Name)
                .ToArray();
        }

        private double[] GenerateAutofluorescence()
        {
            // Determine autofluorescence for each valid signal; only biological detectors
            // receive a value
            Measurement[] validSignals = this.Protocol.Measurements
                .Where(m => m.IsValid && m.MeasurementType != SignalMeasurement.Time)
                .ToArray();
            var autofluorescence = new double[validSignals.Length];
            for (int i = 0; i < autofluorescence.Length; i++) {
                if (validSignals[i].Detector.SourceType == SourceType.Fluorescence)
                    autofluorescence[i] = this.Autofluorescence[validSignals[i].Detector] * validSignals[i].Range;
                else
                    autofluorescence[i] = 0;
            }
            return autofluorescence;
        }

        private double[,] GenerateSpilloverMatrix(string[] compensated)
        {
            // Generate the legacy spillover matrix for compatibility
            double[,] matrix = new double[compensated.Length, compensated.Length];
            for (int r = 0; r < compensated.Length; r++) {
                for (int c = 0; c < compensated.Length; c++) {
                    matrix[r, c] = this.Spillover[compensated[r], compensated[c]];
                }
            }
            return matrix;
        }

        private int[,] GenerateSpilloverMap(string[] compensated)
        {
            // Maps each compensated detector name to its row/column index in the spillover matrix,
            // which is in CompensatedDetectorNames order.
            var SpilloverIndices = new Dictionary<string, int>(Detector.NameComparer);
            for (int i = 0; i < compensated.Length; i++) {
                SpilloverIndices[compensated[i]] = i;
            }
            var SignalIndices = new Dictionary<string, int>(Measurement.NameComparer);
            Measurement[] signals = this.Protocol.Measurements
                .Where(m => m.IsValid && m.MeasurementType != SignalMeasurement.Time)
                .ToArray();
            for (int i = 0; i < signals.Length; i++) {
                // If two signals share a name under Measurement.NameComparer, the later one
                // overwrites the earlier index.
                SignalIndices[signals[i].Name] = i;
            }
            // Indexing function
            Func<string, string, int> IndexOf = (d1, d2) => 100 + SpilloverIndices[d1] * SpilloverIndices.Count + SpilloverIndices[d2];
            // Dynamic voltage resolution
            Func<Measurement, string, Measurement> ResolveMeasurement = (m, d) => {
                var detector = this.Protocol.Detectors[d];
                // No attempt to be smart about different acquisition range or ranges/widths
                var candidate = detector.Measurements.FirstOrDefault(c => c.IsValid && c.MeasurementType == m.MeasurementType && c.MeasurementType != SignalMeasurement.Time);
                // This lookup is reached only for biological signals, and each contributor is a
                // detector with at least one valid measurement.
                candidate = candidate ?? detector.Measurements.First(c => c.IsValid && c.MeasurementType != SignalMeasurement.Time);
                return candidate;
            };

            // Generate the spillover map
            int[,] Map = new int[signals.Length, signals.Length];
            // Every signal starts mapped to 1 on its own diagonal. Non-biological signals keep
            // this value, because the loop below skips them.
            for (int row = 0; row < signals.Length; row++) {
                Map[row, row] = 1;
            }
            foreach (var m in signals) {
                if (m.Detector.SourceType != SourceType.Fluorescence) {
                    continue;
                }
                var source = m.Detector.Name;
                // The loop also visits the source detector itself. The else branch then replaces
                // the diagonal 1 with the matrix's own diagonal index.
                foreach (var contrib in SpilloverIndices.Keys) {
                    if (!Detector.NameComparer.Equals(source, contrib)) {
                        Measurement voltageCandidate = ResolveMeasurement(m, contrib);
                        // The row is the receiving signal and the column is the contributor's
                        // resolved measurement. When several detectors share a name, each
                        // measurement still finds its own column.
                        int rowindex = SignalIndices[m.Name];
                        int colindex = SignalIndices[voltageCandidate.Name];
                        Map[rowindex, colindex] = IndexOf(source, contrib);
                    }
                    else {
                        int sigindex = SignalIndices[m.Name];
                        Map[sigindex, sigindex] = IndexOf(source, source);
                    }
                }
            }
            return Map;
        }

        internal void UpdateDetectors(string[] detectors)
        {
            if (detectors == null)
                throw new ArgumentNullException("detectors");
            // This list only lasts until the next rebuild, which regenerates it from the protocol
            // unless the instance is frozen.
            this.DetectorCache = detectors;
            this.Invalidate();
        }

        internal void UpdateRuntimeState(int revision, double[] autofluorescence,
            double[,] spilloverMatrix, int[,] spilloverMap)
        {
            if (autofluorescence == null)
                throw new ArgumentNullException("autofluorescence");
            if (autofluorescence == null)
                throw new ArgumentNullException("autofluorescence");
            if (autofluorescence == null)
                throw new ArgumentNullException("autofluorescence");
            this._Revision = revision;
            // The supplied caches are installed, and then the instance is invalidated. The next
            // read regenerates the caches and bumps the supplied revision only if the regenerated
            // values differ from them.
            this.AutofluorescenceCache = autofluorescence;
            this.SpilloverMatrixCache = spilloverMatrix;
            this.SpilloverMapCache = spilloverMap;
            this.Invalidate();
        }

        #endregion
        #region Detector autofluorescence

        /// <summary>
        /// Encapsulates a dictionary mapping from detectors to autofluorescence levels. Detector
        /// names are from IDetectors rather than IDetector instances so that the vector can be
        /// used independently of a protocol.
        /// </summary>
        internal class AutofluorescenceVector : IAutofluorescenceValues, IEquatable<AutofluorescenceVector>
        {
            private double _DefaultAutofluorescence;
            private const double Epsilon = 0.0000001;

            private DetectorCompensation Compensation;
            private Dictionary<string, double> Values;

            public double this[Detector source] {
                get {
                    // Check parameter
                    if (source == null)
                        throw new ArgumentNullException("source");
                    // Names are compared only within the owning protocol, which is why detectors
                    // from other protocols are refused.
                    if (!ReferenceEquals(source.Protocol, this.Compensation.Protocol))
                        throw new InvalidOperationException("source is from a different protocol");
                    return this.Get(source.Name);
                }
                set {
                    if (source == null)
                        throw new ArgumentNullException("source");
                    if (!ReferenceEquals(source.Protocol, this.Compensation.Protocol))
                        throw new InvalidOperationException("source is from a different protocol");
                    this.Set(source.Name, value);
                }
            }

            public double this[string source] {
                get {
                    // Both null and empty names are reported as ArgumentNullException.
                    if (string.IsNullOrEmpty(source))
                        throw new ArgumentNullException("source");
                    return this.Get(source);
                }
                set {
                    if (string.IsNullOrEmpty(source))
                        throw new ArgumentNullException("source");
                    this.Set(source, value);
                }
            }

            public double DefaultAutofluorescence
            {
                get { return _DefaultAutofluorescence; }
                internal set {
                    if (Model.Autofluorescence.IsValid(value) == false)
                        throw new ArgumentOutOfRangeException("value");
                    // Record the new default value
                    if (DoubleUtilities.AreClose(this._DefaultAutofluorescence, value) == false) {
                        this._DefaultAutofluorescence = value;
                        Compensation.Invalidate();
                        LinkedCompensation.Update(Compensation);
                    }
                }
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as AutofluorescenceVector);
            }

            public bool Equals(AutofluorescenceVector other)
            {
                if (other == null)
                    return false;
                // See that there are the same values defined
                if (this.Values.Keys.SetEquals(other.Values.Keys, (k1, k2) => Detector.NameComparer.Equals(k1, k2))) {
                    // See if any of the values are different
                    foreach (string detector in this.Values.Keys) {
                        // This comparison is exact, while Set uses AreClose, so nearly equal
                        // values still count as different here.
                        if (this.Values[detector] != other.Values[detector])
                            return false;
                    }
                }
                else {
                    return false;
                }
                // Compare the default autofluorescence
                return this.DefaultAutofluorescence.Equals(other.DefaultAutofluorescence);
            }

            public override int GetHashCode()
            {
                // Order the items reproducibly
                var accumulator = new HashCodeAccumulator();
                accumulator.CombineHashCode(this.DefaultAutofluorescence);
                // Keys are hashed in a case-insensitive order, so the result does not depend on
                // dictionary insertion order.
                var ordered = Values.Keys.OrderBy(s => s, CaseInsensitiveOrdering);
                foreach (string detector in ordered) {
                    accumulator.CombineHashCode(detector, Detector.NameComparer);
                    accumulator.CombineHashCode(this.Values[detector]);
                }
                return accumulator.Result;
            }

            /// <summary>
            /// Check whether there are any non-default autofluorescence values in this
            /// vector.
            /// </summary>
            public bool IsEmpty
            {
                // Empty means no overrides and a default of exactly 0.
                get { return this.Values.Count == 0 && this.DefaultAutofluorescence == 0; }
            }

            internal IEnumerable<AutofluorescenceValue> DefinedValues
            {
                get {
                    foreach (string detector in this.Values.Keys) {
                        yield return new AutofluorescenceValue(detector, Values[detector]);
                    }
                }
            }

            internal double Get(string detectorName)
            {
                if (this.Values.ContainsKey(detectorName) == true) {
                    return this.Values[detectorName];
                }
                else {
                    return this.DefaultAutofluorescence;
                }
            }

            internal void Set(string detectorName, double value)
            {
                if (Model.Autofluorescence.IsValid(value) == false)
                    throw new ArgumentOutOfRangeException("value");
                // The dictionary holds only values that differ from the default. A value close to
                // the default is removed, so Get falls back to the default.
                if (DoubleUtilities.AreClose(this.DefaultAutofluorescence, value) == false) {
                    this.Values[detectorName] = value;
                }
                else {
                    this.Values.Remove(detectorName);
                }
                Compensation.Invalidate();
                LinkedCompensation.Update(Compensation);
            }

            #region Constructors

            internal AutofluorescenceVector(DetectorCompensation owner)
            {
                this.Compensation = owner;
                this.Values = new Dictionary<string, double>(Detector.NameComparer);
            }

            #endregion
            #region Copy & Serialize

            internal void Clear()
            {
                this.Values.Clear();
                // This goes through the property setter, which invalidates and raises a linked
                // update only if the default was not already close to 0.
                this.DefaultAutofluorescence = 0;
            }

            internal void Copy(AutofluorescenceVector source)
            {
                this.Values.Clear();
                // The default is assigned before the entries. Its setter may raise a linked update
                // while Values is still empty, unless the caller has suspended linking.
                this.DefaultAutofluorescence = source.DefaultAutofluorescence;
                foreach (var kvp in source.Values) {
                    this.Values.Add(kvp.Key, kvp.Value);
                }
            }

            // Removes any autofluorescence values remaining from detectors that are not
            // present in the protocol
            internal void FlushUnusedValues()
            {
                // Workaround for inability to modify container while iterating
                var unused = from detector in this.Values.Keys
                             where this.Compensation.CompensatedDetectorNames.Contains(detector, Detector.NameComparer) == false
                             select detector;
                string[] unusedArray = unused.ToArray();
                foreach (string detector in unusedArray) {
                    this.Values.Remove(detector);
                }
            }

            #endregion
            #region Internal

            internal void Rename(string oldDetector, string newDetector)
            {
                // Rename the value in the detector autofluorescence dictionary 
                double af = this.Get(oldDetector);
                if (this.Values.Remove(oldDetector) == true) {
                    // Add throws if newDetector already has an entry.
                    this.Values.Add(newDetector, af);
                }
            }

            #endregion
        }

        /// <summary>
        /// Simple immutable class for pairing a detector and autofluorescence value for
        /// enumeration.
        /// </summary>
        internal class AutofluorescenceValue
        {
            //
            // Properties
            //

            /// <summary>
            /// The detector having this autofluorescence.
            /// </summary>
            public string Detector { get; private set; }

            /// <summary>
            /// The autofluorescence.
            /// </summary>
            public double Value { get; private set; }

            //
            // Constructors
            //

            internal AutofluorescenceValue(string detector, double value)
            {
                this.Detector = detector;
                this.Value = value;
            }
        }
        #endregion
        #region Spillover matrix

        /// <summary>
        /// Encapsulates the spillover values between pairs of detectors, keyed by the detector
        /// receiving spillover and then by the contributing detector.
        /// </summary>
        internal class SpilloverMatrix : ISpilloverValues, IEquatable<SpilloverMatrix>
        {
            private DetectorCompensation Compensation;
            private Dictionary<string, Dictionary<string, double>> Values;

            public double this[Detector signal, Detector spilloverContributor] {
                get {
                    if (signal == null)
                        throw new ArgumentNullException("signal");
                    if (spilloverContributor == null)
                        throw new ArgumentNullException("spilloverContributor");
                    this.CheckProtocol(signal.Protocol);
                    this.CheckProtocol(spilloverContributor.Protocol);
                    return this.Get(signal.Name, spilloverContributor.Name);
                }
                set {
                    if (signal == null)
                        throw new ArgumentNullException("signal");
                    if (spilloverContributor == null)
                        throw new ArgumentNullException("spilloverContributor");
                    this.CheckProtocol(signal.Protocol);
                    this.CheckProtocol(spilloverContributor.Protocol);
                    this.Set(signal.Name, spilloverContributor.Name, value);
                }
            }

            public double this[string signal, string spilloverContributor] {
                get {
                    if (String.IsNullOrEmpty(signal))
                        throw new ArgumentNullException("signal");
                    if (String.IsNullOrEmpty(spilloverContributor))
                        throw new ArgumentNullException("spilloverContributor");
                    return this.Get(signal, spilloverContributor);
                }
                set {
                    if (String.IsNullOrEmpty(signal))
                        throw new ArgumentNullException("signal");
                    if (String.IsNullOrEmpty(spilloverContributor))
                        throw new ArgumentNullException("spilloverContributor");
                    this.Set(signal, spilloverContributor, value);
                }
            }

            public bool IsEmpty
            {
                get { return this.Values.Count == 0; }
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as SpilloverMatrix);
            }

            public bool Equals(SpilloverMatrix other)
            {
                if (other == null)
                    return false;
                return this.DefinedValues.SequenceEqual(other.DefinedValues);
            }

            public override int GetHashCode()
            {
                var accumulator = new HashCodeAccumulator();
                foreach (SpilloverValue value in this.DefinedValues) {
                    accumulator.CombineHashCode(value);
                }
                return accumulator.Result;
            }

            internal IEnumerable<SpilloverValue> DefinedValues
            {
                get {
                    // Using OrderBy leads to correct operation of the hash code
                    foreach (string sourceKey in this.Values.Keys.OrderBy(sourceKey => sourceKey, CaseInsensitiveOrdering)) {
                        var innerMap = this.Values[sourceKey];
                        foreach (string contributorKey in innerMap.Keys.OrderBy(contributorKey => contributorKey, CaseInsensitiveOrdering)) {
                            yield return new SpilloverValue(sourceKey, contributorKey, innerMap[contributorKey]);
                        }
                    }
                }
            }

            internal double Get(string signal, string contributor)
            {
                // A detector's spillover onto itself is always 1 and is never stored.
                if (Detector.NameComparer.Equals(signal, contributor) == true)
                    return 1;
                if (this.Values.ContainsKey(signal) == true) {
                    Dictionary<string, double> row = this.Values[signal];
                    if (row.ContainsKey(contributor) == true) {
                        return row[contributor];
                    }
                }
                return 0;
            }

            internal void Set(string signal, string contributor, double value)
            {
                // Diagonal writes are silently ignored, which keeps the Get rule above true.
                if (Detector.NameComparer.Equals(signal, contributor) == true) {
                    return;
                }
                if (Model.Spillover.IsValid(value) == false)
                    throw new ArgumentOutOfRangeException("value");
                // Zero is never stored. Writing 0 removes the entry, and an empty row is dropped,
                // so IsEmpty means every off-diagonal value is 0.
                if (value != 0) {
                    // Create a new list if necessary
                    if (Values.ContainsKey(signal) == false) {
                        Values.Add(signal, new Dictionary<string, double>(Detector.NameComparer));
                    }
                    Dictionary<string, double> row = Values[signal];
                    row[contributor] = value;
                }
                else {
                    RemoveValue(signal, contributor);
                }
                Compensation.Invalidate();
                LinkedCompensation.Update(Compensation);
            }

            // Removes any entry in the matrix for the given contributor
            private void RemoveValue(string signal, string contributor)
            {
                if (this.Values.ContainsKey(signal)) {
                    Dictionary<string, double> dependants = this.Values[signal];
                    if (dependants.ContainsKey(contributor)) {
                        dependants.Remove(contributor);
                    }
                    if (dependants.Count == 0) {
                        this.Values.Remove(signal);
                    }
                }
            }

            #region Constructors

            internal SpilloverMatrix(DetectorCompensation owner)
            {
                this.Compensation = owner;
                this.Values = new Dictionary<string, Dictionary<string, double>>(Detector.NameComparer);
            }

            #endregion
            #region Copy & Serialize

            internal void Clear()
            {
                this.Values.Clear();
            }

            internal void Copy(SpilloverMatrix source)
            {
                this.Values.Clear();
                foreach (var kvp in source.Values) {
                    // Each row is copied into a new dictionary, so the two matrices share no inner
                    // rows.
                    this.Values.Add(kvp.Key, new Dictionary<string, double>(kvp.Value, Detector.NameComparer));
                }
            }

            // Removes any spillover values remaining from detectors that are not present in the protocol
            internal void FlushUnusedValues()
            {
                var present = new HashSet<string>(this.Compensation.CompensatedDetectorNames, Detector.NameComparer);
                // Workaround for inability to modify container while iterating
                foreach (string name in this.Values.Keys.Where(name => present.Contains(name) == false).ToArray()) {
                    this.Values.Remove(name);
                }
                // After whole rows are removed, contributor entries for removed detectors are
                // cleared from the rows that remain. A row left empty here is kept.
                foreach (var matrixRow in this.Values.Values) {
                    // Workaround for inability to modify container while iterating, again
                    foreach (string key in matrixRow.Keys.Where(key => present.Contains(key) == false).ToArray()) {
                        matrixRow.Remove(key);
                    }
                }
            }

            #endregion
            #region Supporting Methods

            private void CheckProtocol(Protocol detectorSource)
            {
                // Only reference identity counts, so a detector from a clone's protocol is
                // rejected.
                if (ReferenceEquals(detectorSource, this.Compensation.Protocol) == false)
                    throw new InvalidOperationException("detector is from a different protocol.");
            }

            internal void Rename(string oldDetector, string newDetector)
            {
                // Rename the outer layer
                if (this.Values.ContainsKey(oldDetector)) {
                    // Add throws if newDetector already has a row. The row is moved, not copied.
                    this.Values.Add(newDetector, this.Values[oldDetector]);
                    this.Values.Remove(oldDetector);
                }
                // Rename the inner layers
                double value;
                foreach (var innerDictionary in this.Values.Values) {
                    if (innerDictionary.TryGetValue(oldDetector, out value)) {
                        // Add throws if a row already has a value for newDetector.
                        innerDictionary.Add(newDetector, value);
                        innerDictionary.Remove(oldDetector);
                    }
                }
            }

            #endregion
        }

        internal class SpilloverValue : IEquatable<SpilloverValue>
        {
            //
            // Properties
            //

            /// <summary>
            /// The detector receiving spillover.
            /// </summary>
            public string Signal { get; private set; }

            /// <summary>
            /// The detector causing the spillover.
            /// </summary>
            public string Contributor { get; private set; }

            /// <summary>
            /// The amount of spillover.
            /// </summary>
            public double Value { get; private set; }

            //
            // Constructors
            //

            internal SpilloverValue(string signal, string contributor, double value)
			{
                this.Signal = signal;
                this.Contributor = contributor;
                this.Value = value;
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as SpilloverValue);
            }

            public bool Equals(SpilloverValue other)
            {
                if (other == null)
                    return false;
                return Detector.NameComparer.Equals(Signal, other.Signal)
                    && Detector.NameComparer.Equals(Contributor, other.Contributor)
                    && Value == other.Value;
            }

            public override int GetHashCode()
            {
                return new HashCodeAccumulator()
                    .CombineHashCode(Signal, Detector.NameComparer)
                    .CombineHashCode(Contributor, Detector.NameComparer)
                    .CombineHashCode(Value)
                    .Result;
            }
        }
        #endregion
        #region CaseInsensitiveComparer

        private class CaseInsensitiveComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Ordinal comparison that ignores case, independent of the current culture.
                return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }
        }

        #endregion
    }
}
