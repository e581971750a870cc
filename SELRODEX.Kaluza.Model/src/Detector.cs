#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SELRODEX.Kaluza.CytometerDriver;
using SELRODEX.Kaluza.Core;

#endregion

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Equality covers description, gain, name, source type and voltage but not the protocol or
    /// OriginalName, so detectors from different protocols can be equal.
    /// </summary>
    [DebuggerDisplay( "Detector: Name={Name}" )]
    public class Detector : IEquatable<Detector>
    {
        #region Static Members

        /// <summary>
        /// The comparer used when comparing description names.
        /// </summary>
        /// <remarks>
        /// Allows for a case sensitive comparison
        /// </remarks>
        static IEqualityComparer<string> CaseSensitiveComparer = Protocol.DescriptionComparer;

        /// <summary>
        /// The default comparer used to order detectors.
        /// </summary>
        static IComparer<Detector> _DefaultOrdering = new DetectorDefaultOrder();

        #endregion

        #region Properties and Fields

        /// <summary>
        /// Gets an <see cref="IComparer{T}"/> object that orders <see cref="Detector"/> objects.
        /// </summary>
        /// <value>The <see cref="IComparer{T}"/> object that orders <see cref="Detector"/> objects.</value>
        /// <remarks>
        /// <para>
        /// This ordering is intended to preserve the ordering of the detectors in the original FCS file. A detector
        /// is considered to come before another detector if one of its measurements comes before a measurement of
        /// the other detector. If neither detector is associated with any measurements, then the ordering is
        /// undefined.
        /// </para>
        /// <para>
        /// Because of the failure to specify the ordering of detectors in this instance, the ordering is <b>not</b> a
        /// strict total order. For example, if neither of detector A nor detector B have measurements, they will compare
        /// as equal. This fact limits the usefulness of the ordering for various uses, and in particular, it
        /// is ill-advised to use this ordering for operations that require a strict total ordering, such as
        /// binary searching.
        /// </para>
        /// </remarks>
        public static IComparer<Detector> DefaultOrdering
        {
            // Not a strict total order: detectors with no measurements compare as equal to each
            // other and sort after all detectors that have measurements.
            get { return _DefaultOrdering; }
        }

        /// <summary>
        /// Gets the description of <see cref="Detector"/> object.
        /// </summary>
        /// <value>
        /// The description of the <see cref="Detector"/> object.
        /// </value>
        /// <exception cref="KaluzaException">
        /// The property is set to an invalid value.
        /// </exception>
        public string Description
        {
            get { return _Description; }
            internal set
            {
                // Validation runs first, so an invalid value throws and leaves the description
                // unchanged.
                CheckDescription(value);
                SetDescriptionCore(value);
            }
        }

        string _Description = string.Empty;

        /// <summary>
        /// Gets the gain of the detector.
        /// </summary>
        /// <value>
        /// The gain of the detector.
        /// </value>
        public decimal Gain
        {
            get { return _Gain; }
            internal set
            {
                // Assigning the same value does nothing, so no linking pass is started.
                if ( value != _Gain )
                {
                    _Gain = value;
                    // Pushes the change to the other linked entries; this needs Protocol and its
                    // Owner to be set.
                    LinkedDetectorSettings.Update( this.Protocol.Owner );
                }
            }
        }

        decimal _Gain;

        /// <summary>
        /// Gets all the measurements that use this detector, in order of priority for reporting (same order as
        /// the <see cref="Measurement.SignalPriorityComparer"/> ordering).
        /// </summary>
        /// <value>
        /// The list of measurements or an empty list if there are no measurements for this detector.
        /// </value>
        public IEnumerable<Measurement> Measurements
        {
            get
            {
                // This is worked out again on every access, by filtering the protocol's
                // measurements on the detector name, so it is never out of date but costs a scan
                // each time.
                return Protocol.Measurements
                    .Where( entry => NameComparer.Equals( Name, entry.DetectorName ) )
                    .OrderBy( entry => entry, Measurement.SignalPriorityComparer );
            }
        }

        /// <summary>
        /// Gets the name of the detector object - use to identify the detector instead of description.
        /// </summary>
        /// <value>
        /// The name of the detector object.
        /// </value>
        /// <exception cref="KaluzaException">
        /// The property is set to an invalid value.
        /// </exception>
        public string Name
        {
            get { return _Name; }
            internal set
            {
                // CheckName rejects bad formats; SetNameCore then rejects duplicates and renames
                // the measurements and compensations that use the old name.
                CheckName(value);
                SetNameCore(value);
            }
        }

        string _Name = string.Empty;

        /// <summary>
        /// Gets the <see cref="IEqualityComparer{T}"/> that implements the comparison strategy for <see cref="Detector.Name"/>.
        /// </summary>
        /// <value>
        /// The <see cref="IEqualityComparer{T}"/> that implements the comparison strategy for <see cref="Name"/>.
        /// </value>
        public static IEqualityComparer<string> NameComparer
        {
            get { return Protocol.NameComparer; }
        }

        /// <summary>
        /// Gets the <see cref="Protocol"/> object that owns the inheriting object.
        /// </summary>
        /// <value>
        /// The <see cref="Protocol"/> object that owns the inheriting object.
        /// </value>
        public Protocol Protocol { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="SourceType"/> of the detector.
        /// </summary>
        /// <value>
        /// The <see cref="SourceType"/> of the detector.
        /// </value>
        public SourceType SourceType
        {
            get { return _SourceType; }
            internal set
            {
                // Measurements are read after the change so that the protocol is told about each
                // measurement that uses this detector.
                SetSourceTypeCore( value );

                // Inform the protocol that each measurement has changed.

                foreach ( Measurement measurement in Measurements )
                {
                    Protocol.MeasurementChanged( measurement, null );
                }
            }
        }

        SourceType _SourceType = SourceType.Unknown;

        /// <summary>
        /// Gets the voltage of the detector.
        /// </summary>
        /// <value>
        /// The voltage of the detector.
        /// </value>
        public int Voltage
        {
            get { return _Voltage; }
            internal set
            {
                if ( _Voltage != value )
                {
                    _Voltage = value;
                    // Same as Gain: only a real change sets off propagation across the linked
                    // worklist.
                    LinkedDetectorSettings.Update( this.Protocol.Owner );
                }
            }
        }

        int _Voltage;

        /// <summary>
        /// Gets or sets the original name of this detector in the FCS file.
        /// </summary>
        /// <value>
        /// The original name of this detector in the FCS file.
        /// </value>
        public string OriginalName { get; set; }

        #endregion

        #region Methods

        public override bool Equals( object obj )
        {
            return Equals( obj as Detector );
        }

        public bool Equals( Detector other )
        {
            if ( other == null )
            {
                return false;
            }

            bool isEqual;

            // Description compares with the description comparer and name with the name comparer;
            // GetHashCode must use the same comparers for the same fields.
            isEqual =
                   CaseSensitiveComparer.Equals( _Description, other._Description )
                && object.Equals( Gain, other.Gain )
                && NameComparer.Equals( _Name, other._Name )
                && object.Equals( _SourceType, other._SourceType )
                && object.Equals( Voltage, other.Voltage );

            return isEqual;
        }

        public override int GetHashCode()
        {
            var hcAccum = new HashCodeAccumulator()
                .CombineHashCode( _Description, CaseSensitiveComparer )
                .CombineHashCode( Gain )
                .CombineHashCode( _Name, NameComparer )
                .CombineHashCode( _SourceType )
                .CombineHashCode( Voltage );
            return hcAccum.Result;
        }

        public static KaluzaException IsValidDescription( string description )
        {
            // Rules:
            // A description is valid if it:
            // ... is not null
            // ... has a non-zero length
            // ... does not have leading spaces
            // ... does not have trailing spaces

            if ( description == null )
            {
                return new KaluzaException( ModelMessages.ValidationEmpty() );
            }

            if ( description.Length == 0 )
            {
                return new KaluzaException( ModelMessages.ValidationEmpty() );
            }

            // A string that trims to something different has leading whitespace. Trimming removes
            // any whitespace, not only spaces.
            if ( CaseSensitiveComparer.Equals( description, description.TrimStart() ) == false )
            {
                return new KaluzaException( ModelMessages.ValidationLeadingSpace() );
            }

            if ( CaseSensitiveComparer.Equals( description, description.TrimEnd() ) == false )
            {
                return new KaluzaException( ModelMessages.ValidationTrailingSpace() );
            }

            return null;
        }

        public static KaluzaException IsValidName( string name )
        {
            // Rules:
            // A name is valid if it:
            // ... is not null
            // ... has a non-zero length
            // ... does not have leading spaces
            // ... does not have trailing spaces

            if ( name == null )
            {
                return new KaluzaException( ModelMessages.ValidationEmpty() );
            }

            if ( name.Length == 0 )
            {
                return new KaluzaException( ModelMessages.ValidationEmpty() );
            }

            if ( NameComparer.Equals( name, name.TrimStart() ) == false )
            {
                return new KaluzaException( ModelMessages.ValidationLeadingSpace() );
            }

            if ( NameComparer.Equals( name, name.TrimEnd() ) == false )
            {
                return new KaluzaException( ModelMessages.ValidationTrailingSpace() );
            }

            return null;
        }

        internal static void CheckDescription( string description )
        {
            KaluzaException exception = IsValidDescription( description );

            if ( exception != null )
            {
                throw exception;
            }
        }

        internal static void CheckName( string name )
        {
            KaluzaException exception = IsValidName( name );

            if ( exception != null )
            {
                throw exception;
            }
        }

        /// <summary>
        /// This constructor leaves Protocol null, so Measurements, Gain, Voltage and renaming would
        /// fail on such a detector. It sets fields directly, so no validation or linking runs.
        /// </summary>
        public Detector( DataColumn sourceColumn )
        {
            _Description = sourceColumn.Detector;
            _Gain = Convert.ToDecimal( sourceColumn.Gain );
            _Name = sourceColumn.Detector;
            _SourceType = sourceColumn.SourceType;
            _Voltage = Convert.ToInt32( sourceColumn.Voltage );
        }

        internal Detector( Protocol owner )
        {
            this.Protocol = owner;
            this.OriginalName = string.Empty;
        }

        /// <summary>
        /// CheckName throws before any field is set if the name is invalid.
        /// </summary>
        internal Detector( Protocol owner,
            string detectorName,
            SourceType sourceType )
            : this( owner )
        {
            // Update detectors without suspending linking so that downstream clients
            // of link events will be able to cache results from calls to QueryCompensation
            // (otherwise, clients will be told that no compensation is applicable even
            // after their QueryCompensation() has terminated).

            using ( LinkedCompensation.Suspend() )
            {
                CheckName( detectorName );
                _Name = detectorName;
                _Description = detectorName;
                SetSourceTypeCore( sourceType );
            }
        }

        internal Detector( Protocol owner, DataColumn sourceColumn )
            : this( owner )
        {
            // Update detectors without suspending linking so that downstream clients
            // of link events will be able to cache results from calls to QueryCompensation
            // (otherwise, clients will be told that no compensation is applicable even
            // after their QueryCompensation() has terminated).

            using ( LinkedCompensation.Suspend() )
            {
                _Description = sourceColumn.Detector;
                // Goes through the Gain and Voltage setters, not the fields, so
                // LinkedDetectorSettings.Update runs, unless linking is already suspended.
                Gain = Convert.ToDecimal( sourceColumn.Gain );
                _Name = sourceColumn.Detector;
                SetSourceTypeCore( sourceColumn.SourceType );
                Voltage = Convert.ToInt32( sourceColumn.Voltage );
            }
        }

        internal Detector( Protocol owner, DetectorInformation info )
            : this( owner )
        {
            // Update detectors without suspending linking so that downstream clients
            // of link events will be able to cache results from calls to QueryCompensation
            // (otherwise, clients will be told that no compensation is applicable even
            // after their QueryCompensation() has terminated).

            using ( LinkedCompensation.Suspend() )
            {
                _Description = info.Name;
                _Name = info.Name;
                SetSourceTypeCore( HardwareConfiguration.ToSourceType( info.DetectorType ) );
            }
        }

        internal Detector( Protocol owner, FcsParameterData parameterInfo )
            : this( owner )
        {
            // Update detectors without suspending linking so that downstream clients
            // of link events will be able to cache results from calls to QueryCompensation
            // (otherwise, clients will be told that no compensation is applicable even
            // after their QueryCompensation() has terminated).

            using ( LinkedCompensation.Suspend() )
            {
                // When the parameter's description only repeats its name, the detector name is
                // used as the description instead.
                _Description = parameterInfo.Name == parameterInfo.Description ? parameterInfo.Detector : parameterInfo.Description;
                Gain = Convert.ToDecimal( parameterInfo.Gain );
                _Name = parameterInfo.Detector;
                SetSourceTypeCore( parameterInfo.Source );
                Voltage = Convert.ToInt32( parameterInfo.Voltage );
            }
        }

        /// <summary>
        /// Suspends both kinds of linking so that copying gain and voltage does not start
        /// propagation. The name is copied without the duplicate check.
        /// </summary>
        public void Copy( Detector source )
        {
            using ( LinkedCompensation.Suspend() )
            {
                using ( LinkedDetectorSettings.Suspend() )
                {
                    _Name = source.Name;
                    _Description = source.Description;
                    _SourceType = source.SourceType;
                    Gain = source.Gain;
                    Voltage = source.Voltage;
                    OriginalName = source.OriginalName;
                }
            }
        }

        /// <summary>
        /// Same as setting Description except it does not raise a detector changed event
        /// </summary>
        /// <remarks>
        /// This method is internal only and is only required when changing the name of a
        /// detector in FcsMetaDataUpdater.
        /// </remarks>
        internal void SetDescriptionCore( string newDescription )
        {
            _Description = newDescription;

            foreach ( Measurement measurement in Measurements )
            {
                measurement.SetDescriptionCore( newDescription );
            }
        }

        /// <summary>
        ///     Same as setting Name except it does not raise a detector changed event
        /// </summary>
        /// <remarks>
        ///     This method is internal only and is only required when changing the name of a
        ///     detector in FcsMetaDataUpdater.
        /// </remarks>
        /// <exception cref="KaluzaException">
        ///     Thrown when a detector with the given name already exists.
        /// </exception>
        internal void SetNameCore( string newName )
        {
            // We need to rename this detector a *lot* of times (the name is embedded in lots of
            // measurements and all the compensations so it's hard to keep track of stuff).
            // So let's do this manually. First check that no detector with this name already
            // exists.

            if ( this.Protocol.Detectors.Contains( newName ) )
            {
                throw new KaluzaException( ModelMessages.NameDuplicated( newName ) );
            }

            // We will have to do a lot of renaming so let's keep a list of measurements we need
            // to rename.

            List<Measurement> measurementsToRename =
                this.Protocol.Measurements.Where( m =>
                    NameComparer.Equals( this._Name, m.DetectorName ) )
                    .ToList();

            string oldName = _Name;
            _Name = newName;
            //  Rename each measurement.

            foreach ( Measurement toRename in measurementsToRename )
            {
                toRename.DetectorName = newName;
            }

            // Rename the detector in all compensation objects (all this does is make a properly
            // recursive copy of all the compensation objects, replacing the old detector name
            // in each one. It tried to preserve IDs and Guids as many places reference these).
            this.Protocol.Compensation.RenameDetector( oldName, newName );

            // Check the link on the worklist entry because it could now be disconnecting
            // compensation.
            LinkedCompensation.CheckLink( this.Protocol.Owner );
        }

        internal void SetSourceTypeCore( SourceType value )
        {
            _SourceType = value;

            // Since the source type has changed, we need to refresh the compensation.
            this.Protocol.Compensation.Invalidate();

            // Check the link on the worklist entry because it could now be disconnecting
            // compensation.
            LinkedCompensation.CheckLink( this.Protocol.Owner );
        }

        #endregion

        #region Classes

        class DetectorDefaultOrder : IComparer<Detector>
        {
            /// <seealso cref="IComparer{T}.Compare"/>
            public int Compare( Detector x, Detector y )
            {
                // Null counts as having no measurements, so null detectors sort last along with
                // detectors without measurements.
                bool measurelessX = ( x == null || x.Measurements.Any() == false );
                bool measurelessY = ( y == null || y.Measurements.Any() == false );

                if ( measurelessX )
                {
                    if ( measurelessY == false )
                    {
                        return 1;
                    }

                    return 0;
                }

                if ( measurelessY )
                {
                    return -1;
                }

                // Detectors are ordered by their lowest measurement ID; for example, IDs {4,7}
                // come before {5}.
                int minXDetectorMeasurementId = x.Measurements.Min( m => m.ID );
                int minYDetectorMeasurementId = y.Measurements.Min( m => m.ID );
                return minXDetectorMeasurementId.CompareTo( minYDetectorMeasurementId );
            }
        }

        #endregion
    }
}
