namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Text;
    using SELRODEX.Kaluza.Core;
    using System.Collections.Generic;

    /// <summary>
    /// Represents meta-data for a single column of parameter data.
    /// </summary>
    public sealed class DataColumn : IEquatable<DataColumn>
    {
        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="owner">The owning collection</param>
        /// <param name="name">The name of column</param>
        internal DataColumn(DataColumnList owner, String name)
        {
            // A new column starts with an "(empty)" description because IsValidDescription rejects
            // empty strings, so the default already passes the same check as the setter.
            _Description = "(empty)";
            // A HighBits of -1 keeps the column out of BuildEngineMap's search for the first
            // column with HighBits >= 0, so it never supplies LowCol or HighCol.
            _HighBits    = -1;
            _Name        = name;
            _OriginalName = String.Empty;
            _Owner       = owner;
            _Scale       = Scale.Linear;
            _SignalMeasurement = SignalMeasurement.Unknown;
            _SourceType  = SourceType.Unknown;
            // New columns start Visible, so IsEnabled is true and the next UpdateEngine gives them
            // an engine index and $P keywords.
            _State       = DataColumnState.Visible;
            _ColumnType  = DataColumnType.Normal;
            _sortType = SortIndexType.None;
        }

        /// <summary>
        /// Get or set the description of the column
        /// </summary>
        /// <value>The description of the column, this value cannot be null</value>
        public String Description
        {
            get 
            {
                return _Description; 
            }
            set
            {
                // The value is checked before it is stored, so a rejected description leaves both
                // the field and the engine metadata unchanged.
                Exception exception = IsValidDescription(value);
                if (exception != null)
                {
                    throw exception;
                }
                _Description = value;
                // The description is written to the $PnS keyword, so the metadata is rebuilt to
                // match.
                _Owner.UpdateEngine();
            }
        }

        /// <summary>
        /// Get or set the detector of the column
        /// </summary>
        /// <value>The detector of the column, this value may be null</value>
        public String Detector
        {
            get
            {
                return _Detector;
            }
            set
            {
                // A null detector is accepted, but empty or untrimmed text is not. The detector is
                // not written to the engine metadata, so there is no UpdateEngine call here.
                Exception exception = IsValidDetector(value);
                if (exception != null)
                {
                    throw exception;
                }
                _Detector = value;
            }
        }

        /// <summary>
        /// Gets the display range.
        /// </summary>
        public Double DisplayRange
        {
            get
            {
                // Image columns report their measured maximum when it is positive; zero or
                // negative falls back to Range. For example, Range 1024 with maximum 350 gives 350
                // for an image column and 1024 for any other source.
                if ((_SourceType == SourceType.Time) && (_MaximumValue > 0))
                {
                    return _MaximumValue;
                }
                return _Range;
            }
        }

        /// <summary>
        /// Gets the engine index.
        /// </summary>
        /// <value>The engine index.</value>
        public Int32? EngineIndex
        {
            get
            {
                return _EngineIndex;
            }
        }

        /// <summary>
        /// Gain value of the parameter
        /// </summary>
        public double Gain
        {
            get
            {
                return _Gain;
            }
        }

        /// <summary>
        /// Gets or sets the formula information of the column.
        /// </summary>
        public String FormulaInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the names of the parameters referenced by the column.
        /// </summary>
        public List<String> ReferencedParams
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if the column is selected to be displayed.
        /// </summary>
        public Boolean IsEnabled
        {
            get
            {
                // Both Disabled and Hidden count as not enabled. UpdateEngine gives such columns
                // no engine index and writes no $P keywords for them.
                return _State != DataColumnState.Disabled && _State != DataColumnState.Hidden;
            }
        }

        /// <summary>
        /// Get the log base
        /// </summary>
        /// <value>The log base.</value>
        public Double LogBase
        {
            get
            {
                return _LogBase;
            }
        }

        /// <summary>
        /// Gets the log decades.
        /// </summary>
        /// <value>The log decades.</value>
        public Double LogDecades
        {
            get
            {
                return _LogDecades;
            }
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        public Double MaximumValue
        {
            get
            {
                return _MaximumValue;
            }
        }

        /// <summary>
        /// Get or set the name of the column
        /// </summary>
        /// <value>The name of the column, this value cannot be null</value>
        public String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                Exception exception = IsValidName(value);
                if (exception != null)
                {
                    throw exception;
                }
                // Names are compared ignoring case. Renaming "fsc" to "FSC" skips the duplicate
                // search, so a column can change only the case of its own name.
                if ((_Owner != null) && !this.EqualsName(value))
                {
                    // Any other column whose name matches ignoring case blocks the rename.
                    int index = _Owner.IndexOfName(value);
                    if (index >= 0)
                    {
                        throw new ArgumentException("name already exists in collection");
                    }
                }
                _Name = value;
                // The name is written to the $PnN keyword, so the metadata is rebuilt after the
                // rename.
                _Owner.UpdateEngine();
            }
        }

        /// <summary>
        /// Gets the original name.
        /// </summary>
        /// <value>The original name.</value>
        public String OriginalName
        {
            get
            {
                return _OriginalName;
            }
        }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>The owner.</value>
        public DataColumnList Owner
        {
            get
            {
                return _Owner;
            }
        }

        /// <summary>
        /// Gets the range.
        /// </summary>
        /// <value>The range.</value>
        public Double Range
        {
            get
            {
                return _Range;
            }
        }


        /// <summary>
        /// Gets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public Scale Scale
        {
            get
            {
                return _Scale;
            }
        }

        /// <summary>
        /// Gets or sets the states the signal measurement of the data
        /// </summary>
        public SignalMeasurement SignalMeasurement
        {
            get
            {
                return _SignalMeasurement;
            }
            set
            {
                _SignalMeasurement = value;
            }
        }
        /// <summary>
        /// Gets the source column index.
        /// </summary>
        /// <value>The source column index.</value>
        public Int32 SourceColumnIndex
        {
            get
            {
                return _SourceColumnIndex;
            }
        }

        /// <summary>
        /// Gets the source data set index.
        /// </summary>
        /// <value>The source data set index.</value>
        public Int32 SourceDataSetIndex
        {
            get
            {
                return _SourceDataSetIndex;
            }
        }
        
        /// <summary>
        /// Gets or sets the the type of the source
        /// </summary>
        /// <value>The type of the source.</value>
        public SourceType SourceType
        {
            get
            {
                return _SourceType;
            }
            set
            {
                _SourceType = value;
            }
        }

        /// <summary>
        /// Gets the type of the column.
        /// </summary>
        /// <value>The type of the column.</value>
        public DataColumnType ColumnType
        {
            get
            {
                return _ColumnType;
            }
            set
            {
                _ColumnType = value;
            }
        }

        /// <summary>
        /// Get or set the state of the column
        /// </summary>
        /// <value>The state of the column.</value>
        public DataColumnState State
        {
            get
            {
                return _State;
            }
            set
            {
                // Disabled can only be reached through SetDisabled; this setter refuses it.
                if (value == DataColumnState.Disabled)
                {
                    throw new ArgumentException("cannot set the state of a column to disabled");
                }

                // Disabled is a final state; once there, a column cannot be moved back to Visible
                // or Hidden.
                if (_State == DataColumnState.Disabled)
                {
                    throw new NotSupportedException("cannot change the state of a disabled column");
                }
                // Setting the current state again does nothing and does not rebuild the engine
                // metadata.
                if (_State != value)
                {
                    var oldValue = _State;
                    _State = value;

                    // if existing or new state is hidden
                    if (oldValue == DataColumnState.Hidden || value == DataColumnState.Hidden)
                    {
                        // clear the id, so it will be regenerated. This is needed to ensure that hidden params
                        // do not produce an engine warning even though they have expanded lists off by default
                        _Owner.Owner.EngineID = null;
                    }

                    // A change between Visible and Hidden changes IsEnabled, so engine indexes and
                    // $P keywords must be renumbered.
                    _Owner.UpdateEngine();
                }
            }
        }

        /// <summary>
        /// Gets the voltage.
        /// </summary>
        public Double Voltage
        {
            get
            {
                return _Voltage;
            }
        }

        /// <summary>
        /// Gets or sets the type of the sort.
        /// </summary>
        /// <value>The type of the sort.</value>
        public SortIndexType SortType
        {
            get
            {
                return _sortType;
            }
            set
            {
                _sortType = value;
            }
        }
        /// <summary>
        /// Copies this instance to another instance.
        /// </summary>
        /// <param name="other">The other instance to copy to.</param>
        public void CopyTo(DataColumn other)
        {
            // The cast does not change the type, so this only serves as the null check on the
            // target.
            DataColumn dc = other as DataColumn;
            if (dc == null)
            {
                throw new ArgumentNullException("other");
            }

            // Fields are written directly, which skips validation, the duplicate-name check and
            // the per-setter engine refresh. Only the single refresh at the end runs. EngineIndex
            // is not copied; that refresh recomputes it.
            dc._Name                 = _Name;
            dc._Description          = _Description;
            dc._Detector             = _Detector;
            dc._Gain                 = _Gain;
            dc._HighBits             = _HighBits;
            dc._LogBase              = _LogBase;
            dc._LogDecades           = _LogDecades;
            dc._MaximumValue         = _MaximumValue;
            dc._OriginalName         = _OriginalName;
            dc._Range                = _Range;
            dc._Scale                = _Scale;
            dc._SignalMeasurement    = _SignalMeasurement;
            dc._SourceColumnIndex    = _SourceColumnIndex;
            dc._SourceDataSetIndex   = _SourceDataSetIndex;
            dc._SourceType           = _SourceType;
            dc._State                = _State;
            dc._Voltage              = _Voltage;
            dc._ColumnType           = _ColumnType;
            dc.FormulaInfo = FormulaInfo;
            // The target receives the same list instance, not a copy of its items.
            dc.ReferencedParams = ReferencedParams;
            dc.SortType = _sortType;
            // The refresh runs on the target's owner, because that is the list whose metadata
            // reflects the copied values.
            dc._Owner.UpdateEngine();
        }

        /// <summary>
        /// Compares this instance to another instance.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        public Boolean Equals(DataColumn other)
        {
            if (other == null)
            {
                return false;
            }

            // FormulaInfo, ReferencedParams, EngineIndex and Owner are not part of equality. Name
            // is compared ignoring case, and every other field exactly.
            return
                Object.Equals(_Description, other._Description) &&
                Object.Equals(_Detector, other._Detector) &&
                Object.Equals(_Gain, other._Gain) && 
                Object.Equals(_HighBits, other._HighBits) &&
                Object.Equals(_LogBase, other.LogBase) &&
                Object.Equals(_LogDecades, other._LogDecades) &&
                Object.Equals(_MaximumValue, other._MaximumValue) &&
                this.EqualsName(other._Name) &&
                Object.Equals(_OriginalName, other._OriginalName) &&
                Object.Equals(_Range, other._Range) &&
                Object.Equals(_Scale, other._Scale) &&
                Object.Equals(_SignalMeasurement, other._SignalMeasurement) &&
                Object.Equals(_SourceColumnIndex, other._SourceColumnIndex) &&
                Object.Equals(_SourceDataSetIndex, other._SourceDataSetIndex) &&
                Object.Equals(_SourceType, other._SourceType) &&
                Object.Equals(_State, other._State) &&
                Object.Equals(_Voltage, other._Voltage) &&
                Object.Equals(_ColumnType, other._ColumnType) &&
                Object.Equals(_sortType, other.SortType);
        }

        /// <summary>
        /// Compares this instance to another instance.
        /// </summary>
        /// <param name="obj">The other instance to compare to.</param>
        public override Boolean Equals(Object obj)
        {
            DataColumn dc = obj as DataColumn;
            return this.Equals(dc);
        }

        /// <summary>
        /// Equalses the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Boolean EqualsName(String name)
        {
            return String.Equals(_Name, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the hash code of this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // The name is upper-cased with the invariant culture so names that differ only in case
            // hash alike, which matches EqualsName in Equals. ColumnType is left out, but equal
            // columns still get equal hashes.
            return
                _Description.GetHashCode() ^
                (_Detector == null ? 0 : _Detector.GetHashCode()) ^
                _Gain.GetHashCode() ^
                _HighBits.GetHashCode() ^
                _LogBase.GetHashCode() ^
                _LogDecades.GetHashCode() ^
                _MaximumValue.GetHashCode() ^
                _Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture).GetHashCode() ^
                _OriginalName.GetHashCode() ^
                _Range.GetHashCode() ^
                _Scale.GetHashCode() ^
                _SignalMeasurement.GetHashCode() ^
                _SourceColumnIndex.GetHashCode() ^
                _SourceDataSetIndex.GetHashCode() ^
                _SourceType.GetHashCode() ^
                _State.GetHashCode() ^
                _Voltage.GetHashCode() ^
                _sortType.GetHashCode();
        }

        /// <summary>
        /// Determines whether the value is a valid description.
        /// </summary>
        /// <param name="value">The value.</param>
        public static Exception IsValidDescription(String value)
        {
            if (value == null)
            {
                return new ArgumentNullException("value");
            }

            if (value.Length == 0)
            {
                return new ArgumentException("value is empty");
            }

            // Any leading or trailing whitespace is rejected rather than trimmed, so callers must
            // pass trimmed text.
            if (value != value.Trim())
            {
                return new ArgumentException("value contains leading or trailing whitespace");
            }

            foreach (Char ch in value)
            {
                // Only code points below 32 are rejected, such as tab and newline; other
                // characters, including 127 and above, are allowed.
                int ci = ch;
                if (ci < 32)
                {
                    return new ArgumentException("value contains invalid characters");
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the value is a valid detector name.
        /// </summary>
        /// <param name="value">The value.</param>
        public static Exception IsValidDetector(String value)
        {
            // Unlike the name and description checks, null is valid here and means no detector,
            // while an empty string is still rejected.
            if (value != null)
            {
                if (value.Length == 0)
                {
                    return new ArgumentException("value is empty");
                }

                if (value != value.Trim())
                {
                    return new ArgumentException("value contains leading or trailing whitespace");
                }

                foreach (Char ch in value)
                {
                    int ci = ch;
                    if (ci < 32)
                    {
                        return new ArgumentException("value contains invalid characters");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the value is a valid parameter name.
        /// </summary>
        /// <param name="value">The value.</param>
        public static Exception IsValidName(String value)
        {
            // Names follow the same rules as descriptions: non-null, non-empty, trimmed and free
            // of control characters. Uniqueness is checked by the Name setter and by
            // DataColumnList.CanAdd.
            if (value == null)
            {
                return new ArgumentNullException("value");
            }

            if (value.Length == 0)
            {
                return new ArgumentException("value is empty");
            }

            if (value != value.Trim())
            {
                return new ArgumentException("value contains leading or trailing whitespace");
            }

            foreach (Char ch in value)
            {
                int ci = ch;
                if (ci < 32)
                {
                    return new ArgumentException("value contains invalid characters");
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_Name);
            sb.Append(" (");
            sb.Append(_Scale.ToString());
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the high bits.
        /// </summary>
        /// <value>The high bits.</value>
        internal Int32 HighBits
        {
            get
            {
                return _HighBits;
            }
            set
            {
                _HighBits = value;
            }
        }


        /// <summary>
        /// Marks this instance as disabled.
        /// </summary>
        internal void SetDisabled()
        {
            // The field is set directly because the State setter refuses Disabled.
            _State = DataColumnState.Disabled;
            _Owner.UpdateEngine();
        }
        /// <summary>
        /// Set the engine index
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetEngineIndex(Int32? value)
        {
            // This does not call UpdateEngine because UpdateEngine itself calls it; a refresh here
            // would recurse.
            _EngineIndex = value;
        }

        /// <summary>
        /// Gains the setter
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetGain(Double value)
        {
            _Gain = value;
            _Owner.UpdateEngine();
        }


        /// <summary>
        /// Set the log base
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetLogBase(Double value)
        {
            // Zero is allowed and only negative values are rejected. The value reaches the engine
            // in the $PnE keyword.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            _LogBase = value;
            _Owner.UpdateEngine();
        }

        /// <summary>
        /// Sets the log decades
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetLogDecades(Double value)
        {
            // Zero is allowed and only negative values are rejected. The value is the first part
            // of the $PnE keyword.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            _LogDecades = value;
            _Owner.UpdateEngine();
        }

        /// <summary>
        /// Sets the maximum value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetMaximumValue(Double value)
        {
            // The maximum is not written to engine metadata, so no refresh follows; it only
            // affects DisplayRange.
            _MaximumValue = value;
        }

        /// <summary>
        /// Sets the original name
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetOriginalName(String value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // An empty original name is allowed here, unlike Name, and it is also the constructor
            // default.
            if (value != value.Trim())
            {
                throw new ArgumentException("value contains leading or trailing whitespace");
            }

            _OriginalName = value;
        }

        /// <summary>
        /// Sets the range.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetRange(Double value)
        {
            _Range = value;
            _Owner.UpdateEngine();
        }

        /// <summary>
        /// Set the scale
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetScale(Scale value)
        {
            // Scale is not written to engine metadata, so no refresh follows.
            _Scale = value;
        }

        /// <summary>
        /// Sets the source indexes
        /// </summary>
        public void SetSourceIndexes(Int32 ds, Int32 column)
        {
            if (ds < 0)
            {
                throw new ArgumentOutOfRangeException("ds");
            }

            if (column < 0)
            {
                throw new ArgumentOutOfRangeException("column");
            }

            // Both indexes are stored before a single refresh, because UpdateEngine orders columns
            // by data set and then by source column.
            _SourceColumnIndex  = column;
            _SourceDataSetIndex = ds;
            _Owner.UpdateEngine();
        }

        /// <summary>
        /// Set the voltage
        /// </summary>
        /// <param name="value">The value.</param>
        internal void SetVoltage(Double value)
        {
            // The voltage is written to the $PnV keyword.
            _Voltage = value;
            _Owner.UpdateEngine();
        }


        /// <summary>
        /// Gets the description of the parameter.
        /// </summary>
        private String _Description;

        /// <summary>
        /// Gets the detector of the column.
        /// </summary>
        private String _Detector;

        /// <summary>
        /// Gets the engine index.
        /// </summary>
        /// <value>The engine index.</value>
        private Int32? _EngineIndex;

        /// <summary>
        /// Gain voltage of the parameter
        /// </summary>
        private Double _Gain;

        /// <summary>
        /// Gets the high bits.
        /// </summary>
        /// <value>The high bits.</value>
        private Int32 _HighBits;

        /// <summary>
        /// Gets the log base.
        /// </summary>
        private Double _LogBase;

        /// <summary>
        /// Gets the log decades.
        /// </summary>
        /// <value>The log decades.</value>
        private Double _LogDecades;

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        private Double _MaximumValue;

        /// <summary>
        /// The name of the column.
        /// </summary>
        private String _Name;

        /// <summary>
        /// Gets the original name.
        /// </summary>
        /// <value>The original name.</value>
        private String _OriginalName;

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>The owner.</value>
        private DataColumnList _Owner;

        /// <summary>
        /// Gets the range.
        /// </summary>
        /// <value>The range.</value>
        private Double _Range;

        /// <summary>
        /// Gets the scale.
        /// </summary>
        /// <value>The scale.</value>
        private Scale _Scale;

        /// <summary>
        /// Holds the states the signal measurement of the data (channel, beads, .....)
        /// </summary>
        private SignalMeasurement _SignalMeasurement;

        /// <summary>
        /// Gets the source column index.
        /// </summary>
        /// <value>The source column index.</value>
        private Int32 _SourceColumnIndex;

        /// <summary>
        /// Gets the source data set index.
        /// </summary>
        /// <value>The source data set index.</value>
        private Int32 _SourceDataSetIndex;

        /// <summary>
        /// Gets the the type of the source
        /// </summary>
        /// <value>The type of the source.</value>
        private SourceType _SourceType;

        /// <summary>
        /// State of the column
        /// </summary>
        /// <value>The state of the column.</value>
        private DataColumnState _State;

        /// <summary>
        /// Gets the voltage
        /// </summary>
        private Double _Voltage;

        /// <summary>
        /// The type of the column.
        /// </summary>
        private DataColumnType _ColumnType;

        /// <summary>
        /// The type of the sort.
        /// </summary>
        private SortIndexType _sortType;
    }
}
