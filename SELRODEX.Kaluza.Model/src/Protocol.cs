/*
 * Holds one worklist entry's analysis protocol: its detectors, measurements, gates, sheets,
 * compensation, customized parameters and acquisition settings. Detectors and measurements are
 * kept in private lists that callers reach only through read-only name-indexed wrappers, and every
 * add or remove of a detector is followed by CheckLink calls on LinkedCompensation and
 * LinkedDetectorSettings. Bulk edits run inside Suspend scopes, and copies run inside an owner
 * batch update, so the link checks and the measurement-change handler stay quiet until the work is
 * done. Cytometer information is loaded from a CytInfoList keyed by the protocol's CYT value, and
 * it sets the scale mode and the data set formatting. Protocols that share a LinkIdentifier can be
 * brought into line by copying one onto the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.CytometerDriver;
using System.Configuration;
using System.IO;
using SELRODEX.Kaluza.Model.Utility;

namespace SELRODEX.Kaluza.Model
{
   /// <summary>
   /// The protocol belongs to exactly one WorklistEntry, which is set at construction and never
   /// changed. Equality compares content rather than reference, and names compare without regard to
   /// case through NameComparer.
   /// </summary>
   [DebuggerDisplay("Protocol: Name={Name}")]
   public sealed class Protocol : IEquatable<Protocol>
   {
      #region Constructors and Initializers

      /// <summary>
      /// Builds an empty protocol for the given entry. The settings collections and read-only
      /// wrappers are created first, then cytinfo is loaded, and the per-user configuration may
      /// then override the scale mode. A null owner throws ArgumentNullException before any field
      /// is set.
      /// </summary>
      internal Protocol(WorklistEntry owner)
      {
          // Set explicitly because LoadCytInfo below can call InitProtocolMode, which reads this
          // flag. The Version setter has not run yet at that point, so Version is still 0.
          VersionIsOld = false;
          // Both link helpers are suspended for the whole construction, so the half-built detector
          // list is never link-checked. The using blocks end them in reverse order when the
          // constructor finishes or throws.
          using (LinkedCompensation.Suspend())
          using (LinkedDetectorSettings.Suspend())
          {
              if (owner == null)
                  throw new ArgumentNullException("owner");

              _Analysis = owner.Analysis;
              _BitField = new BitField();
              // The data set references are created with this protocol as parent before
              // LoadCytInfo runs. LoadCytInfo enumerates them, and the CYT getter reads their
              // default data set.
              _DataSetRefs = new DataSetRefCollection(this);
              _Detectors = new List<Detector>();
              _customQCList = new List<CustomQCIndex>();
              DefaultEventColor = new ColorPattern(128, 128, 128);
              // Each new protocol starts with its own fresh link identifier, so it is linked to no
              // other protocol until LinkProtocolTo or CopyTo gives it another one.
              _LinkIdentifier = Invariant.CreateGuidString();
              _Measurements = new List<Measurement>();
              _Name = string.Empty;
              _Owner = owner;

              _Gates = new GateList(this);
              _GateConstraints = new GateConstraintCollection(this);
              _GateHistory = new GateHistoryList(this);
              _SheetItemConstraints = new SheetItemConstraintCollection(this);
              _Sheets = new SheetList(this);

              // The wrappers read straight from the private lists, so later additions show through
              // them. Name lookups use the comparers of Detector and Measurement rather than this
              // class's NameComparer.
              Detectors = new ReadOnlyNamedListWrapper<Detector>(_Detectors, d => d.Name, Detector.NameComparer);
              Measurements = new ReadOnlyNamedListWrapper<Measurement>(_Measurements, m => m.Name, Measurement.NameComparer);

              Compensation = new DetectorCompensation(this);
              CustomizedParameters = new Dictionary<string, CustomizedParameter>();

              // Passing true lets LoadCytInfo set CurrentMode from the cytinfo entry once a
              // matching entry is found.
              LoadCytInfo(true);

            // Assigned after LoadCytInfo, so InitProtocolMode saw the default version. 201 is not
            // below 200, so this assignment leaves VersionIsOld false.
            this.Version = 201;

            // If no settings file exists, set default ScaleModeType based on Application Type
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            // Only when the per-user settings file does not exist yet is the mode chosen by
            // application type. This replaces whatever InitProtocolMode set just above; otherwise
            // the cytinfo-derived mode stays.
            if (configuration != null && !File.Exists(configuration.FilePath))
            {
                // Use Linear for Gallios Acquisition, use Log otherwise
                if (AnalysisModel.ApplicationType == ApplicationType.GalliosAcquisition)
                    CurrentMode = Kaluza.Core.ScaleModeType.Legacy;
                else
                    CurrentMode = Kaluza.Core.ScaleModeType.FullRange;
            }
            _LISExportItem = new LISExportItem();
              // Reset after the mode setup, so a new protocol always reports its cytinfo as not
              // loaded, even if InitProtocolMode set the flag to true during LoadCytInfo.
              CYTInforLoaded = false;
          }
      }

      /// <summary>
      /// Chooses CurrentMode from the protocol version and the cytinfo entry, and records in
      /// CYTInforLoaded whether that succeeded. It is called from LoadCytInfo only when that method
      /// gets true and finds an entry.
      /// </summary>
      private void InitProtocolMode()
      {
          // VersionIsOld stays true once a version below 200 was ever assigned. So a protocol set
          // to 150 and later to 201 returns here with its mode unchanged, while one set only to
          // 150 continues and becomes Legacy.
          if (VersionIsOld && Version > 200)
              return;

          bool bHasProt = false;
          try
          {
              // Read inside the try so that a failure in the owner lookup falls through to the
              // cytinfo fallback in the catch block.
              bHasProt = this.Owner.HasProtocol;

              // Old versions are forced to Legacy. A new-version protocol takes the cytinfo scale
              // mode only when its owner has no protocol yet; otherwise the current mode is kept.
              if (VersionIsOld)
                  this.CurrentMode = Core.ScaleModeType.Legacy;
              else if (!bHasProt)//only before LoadprotocolFromFCS()
                  this.CurrentMode = _CytInfoInstance.CytScaleMode;    //set mode according to cytinfo in db and settings
              this.CYTInforLoaded = true;
          }
          catch (Exception)
          {
              // On failure the mode still follows cytinfo when an instance is present, but
              // CYTInforLoaded is cleared so callers can tell the full path did not complete. With
              // no instance the exception is swallowed and nothing changes.
              if (_CytInfoInstance != null)
              {
                  this.CurrentMode = _CytInfoInstance.CytScaleMode;//set mode according to cytinfo in db and settings
                  this.CYTInforLoaded = false;
              }
              
          }
      }

      /// <summary>
      /// Same construction as the single-argument constructor, except that AddDataSetRefs is passed
      /// to the DataSetRefCollection constructor. That collection is also created later in this
      /// version, after the owner field is assigned.
      /// </summary>
      internal Protocol(WorklistEntry owner, bool AddDataSetRefs)
      {
          VersionIsOld = false;
          using (LinkedCompensation.Suspend())
          using (LinkedDetectorSettings.Suspend())
          {
              if (owner == null)
                  throw new ArgumentNullException("owner");

              _Analysis = owner.Analysis;
              _BitField = new BitField();
              _Detectors = new List<Detector>();
              _customQCList = new List<CustomQCIndex>();
              DefaultEventColor = new ColorPattern(128, 128, 128);
              _LinkIdentifier = Invariant.CreateGuidString();
              _Measurements = new List<Measurement>();
              _Name = string.Empty;
              _Owner = owner;

              // This is the only place the flag is used; how it changes the initial data set
              // references is decided inside DataSetRefCollection.
              _DataSetRefs = new DataSetRefCollection(this, AddDataSetRefs);

              _Gates = new GateList(this);
              _GateConstraints = new GateConstraintCollection(this);
              _GateHistory = new GateHistoryList(this);
              _SheetItemConstraints = new SheetItemConstraintCollection(this);
              _Sheets = new SheetList(this);

              Detectors = new ReadOnlyNamedListWrapper<Detector>(_Detectors, d => d.Name, Detector.NameComparer);
              Measurements = new ReadOnlyNamedListWrapper<Measurement>(_Measurements, m => m.Name, Measurement.NameComparer);

              Compensation = new DetectorCompensation(this);
              CustomizedParameters = new Dictionary<string, CustomizedParameter>();

              LoadCytInfo(true);

            this.Version = 201;

            // If no settings file exists, set default ScaleModeType based on Application Type
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (configuration != null && !File.Exists(configuration.FilePath))
            {
                // Use Linear for Gallios Acquisition, use Log otherwise
                if (AnalysisModel.ApplicationType == ApplicationType.GalliosAcquisition)
                    CurrentMode = Core.ScaleModeType.Legacy;
                else
                    CurrentMode = Core.ScaleModeType.FullRange;
            }
            _LISExportItem = new LISExportItem();
              CYTInforLoaded = false;
          }
      }

      /// <summary>
      /// Reloads the cytinfo store, seeds it with the default entry if it is empty, and selects the
      /// entry that matches CYT. For a non-default CYT with a matching entry, it also pushes the
      /// entry's data set identifier and signal priority into every referenced data set.
      /// </summary>
      public void LoadCytInfo(bool bInitProtocolMode = false)
      {
          CytInfoList CytInfoList
              = new CytInfoList();
          CytInfoList.Reload();
          // An empty store gets the built-in default entry through a separate CytInfoList
          // instance, so the default name can be looked up afterwards.
          if (CytInfoList.GetCytoInfoCount() == 0)
          {
              //Load default *XFP
              AddNewCytInfo(CytInformation.DefaultCyto);
          }

          // An empty CYT or the default name, compared without regard to case through ToLower,
          // selects the default entry. In that branch no data set formatting is applied.
          if (String.IsNullOrEmpty(this.CYT) || this.CYT.ToLower().Equals(Constants.DefaultCytoName.ToLower()))
          {
              this.CytInfoInstance = CytInfoList.RetrieveCytoInfoByCyt(Constants.DefaultCytoName);
              if (bInitProtocolMode)
                  InitProtocolMode();
          }
          else
          {
              // An unknown CYT leaves CytInfoInstance null. Then no mode is set and the data sets
              // are left as they are.
              this.CytInfoInstance = CytInfoList.RetrieveCytoInfoByCyt(this.CYT);
              //When dataset is created by cytconstant mlb, cytinfo has not been loaded ever
              if (this.CytInfoInstance != null)
              {
                  if (bInitProtocolMode)
                      InitProtocolMode();
                  // Each data set reference receives the same identifier formula and priority. A
                  // null DataSetIdentifier leaves the existing DisplayFormula in place.
                  foreach (DataSetRef datasetref in _DataSetRefs)
                  {
                      if (_CytInfoInstance.DataSetIdentifier != null)
                          datasetref.DataSet.DisplayFormula = _CytInfoInstance.DataSetIdentifier;
                      if (_CytInfoInstance.Priority != null && _CytInfoInstance.Priority.Length > 0)
                      {
                          // The priority is applied only if it has no repeats. For example, three
                          // entries of which two are distinct give distinctCount 2, which does not
                          // equal Length 3, so the data set keeps its current priority.
                          int distinctCount = _CytInfoInstance.Priority.Distinct<SignalMeasurement>().Count<SignalMeasurement>();
                          if (distinctCount == _CytInfoInstance.Priority.Length)
                          {
                              datasetref.DataSet.SetSignalPriority(_CytInfoInstance.Priority);
                          }
                      }
                  }
              }
          }
      }

      /// <summary>
      /// Get DefaultCytInfo
      /// </summary>
      public CytInformation GetDefaultCytInfo()
      {
          CytInfoList CytInfoList = new CytInfoList();
          CytInfoList.Reload();
          return CytInfoList.RetrieveCytoInfoByCyt(Constants.DefaultCytoName);
      }

      /// <summary>
      /// Add a new Cyto Information
      /// </summary>
      /// <param name="cytInfoObject"></param>
      public void AddNewCytInfo(CytInformation cytInfoObject)
      {
          // Each call builds and reloads its own list before creating the entry, so it does not
          // depend on any list instance held elsewhere.
          CytInfoList CytInfoList = new CytInfoList();
          CytInfoList.Reload();
          CytInfoList.CreateCytInfo(cytInfoObject);
      }
      #endregion

      #region Methods

      #region Detectors

      /// <summary>
      /// Adds a detector after validating its name. A name already present in Detectors, as judged
      /// by Detector.NameComparer, throws KaluzaException, and nothing is added.
      /// </summary>
      internal Detector AddDetector(String detectorName, SourceType detectorType)
      {
         Detector.CheckName(detectorName);
         if (Detectors.Contains(detectorName))
            throw new KaluzaException(ModelMessages.NameDuplicated(detectorName));

         var detector = new Detector(this, detectorName, detectorType);
         _Detectors.Add(detector);

         // Run after every change to the detector list. Inside a Suspend scope these calls happen
         // while the helpers are suspended.
         LinkedCompensation.CheckLink(Owner);
         LinkedDetectorSettings.CheckLink(Owner);
         return detector;
      }

      /// <summary>
      /// Adds without any name or duplicate check and without touching detectors. Callers are
      /// expected to have validated the name and set up the detector themselves.
      /// </summary>
      internal Measurement _AddMeasurement(String measurementName, SignalMeasurement measurementType)
      {
         var measurement = new Measurement(this, measurementName, measurementType);
         _Measurements.Add(measurement);
         return measurement;
      } 

      /// <summary>
      /// Adds a measurement under a unique name and links it to a detector named after the
      /// requested name, creating that detector with an unknown source type if none exists. The
      /// description keeps the requested name even when the measurement name gets a suffix.
      /// </summary>
      public Measurement AddMeasurement(string name)
      {
         Measurement.CheckName(name);
         // If "FL1" and "FL1 (2)" already exist, UniqueName returns "FL1 (3)". A free name is
         // returned unchanged.
         var checkedName = UniqueName(name, s => Measurements.Contains(s) == false);

         // The detector is looked up by the original name, not by the suffixed name, so a renamed
         // duplicate still shares the existing detector.
         var detector = Detectors[name];
         if (detector == null)
            detector = AddDetector(name, SourceType.Unknown);

         var measurement = _AddMeasurement(checkedName, SignalMeasurement.Unknown);
         measurement.SetDescriptionCore(name);
         measurement.DetectorName = detector.Name;
         return measurement;
      } 

      /// <summary>
      /// Replaces this protocol's measurements with copies of another entry's measurements.
      /// Detectors are not cleared, so existing detectors are reused by name and only missing ones
      /// are copied in.
      /// </summary>
      public void SetupQcpMeasurement(WorklistEntry copyEntry)
      {
          this._Measurements.Clear();

          // Update TimeStep for Time
          foreach (var m in copyEntry.Protocol.Measurements)
          {
              if (m.MeasurementType == SignalMeasurement.Time)
              {
                  // Time measurements of the source entry get their TimeStep recomputed and
                  // written back onto the source measurement itself before it is copied, so the
                  // copy carries the current step.
                  var timeStep = m.GetOrCalculateTimeStepForDataSet(false);
                  m.TimeStep = timeStep;
              }

              // The measurement list was cleared above, so the duplicate-name check in
              // AddMeasurement can fail only if the source protocol holds two measurements with
              // the same name.
              this.AddMeasurement(m);
          }
      }

      /// <summary>
      /// Adds a copy of a measurement from another protocol, bringing its detector along if this
      /// protocol lacks a detector of that name. A null source throws ArgumentNullException, and a
      /// name that already exists throws KaluzaException.
      /// </summary>
      public Measurement AddMeasurement(Measurement source)
      {
         if (source == null)
            throw new ArgumentNullException("source");

         if (Measurements.Contains(source.Name))
            throw new KaluzaException(ModelMessages.NameDuplicated(source.Name));

         // The new detector copies the source measurement's detector, so voltage, gain and other
         // settings come with it. An existing detector with that name is kept as it is.
         if (!Detectors.Contains(source.DetectorName))
         {
            var detector = new Detector(this);
            detector.Copy(source.Detector);
            _Detectors.Add(detector);

            LinkedCompensation.CheckLink(Owner);
            LinkedDetectorSettings.CheckLink(Owner);
         }

         // The measurement is built with this protocol as its parent and then takes the source's
         // values through Copy, so it does not stay attached to the source protocol.
         Measurement measurement = new Measurement(this, false);
         measurement.Copy(source);
         _Measurements.Add(measurement);
         return measurement;
      }

      /// <summary>
      /// Adds a measurement of a given signal type on a named detector. An existing detector is
      /// reused only if its source type also matches. The name checks and the duplicate check run
      /// before any change is made.
      /// </summary>
      internal Measurement AddMeasurement(String detectorName, SourceType detectorType, String measurementName,
               SignalMeasurement measurementType)
      {
         Detector.CheckName(detectorName);
         Measurement.CheckName(measurementName);

         if (Measurements.Contains(measurementName))
            throw new KaluzaException(ModelMessages.NameDuplicated(measurementName));

         var detector = Detectors[detectorName];
         if (detector == null || detector.SourceType != detectorType)
            detector = AddDetector(detectorName, detectorType);

         Measurement measurement = _AddMeasurement(measurementName, measurementType);
         measurement.ChangeDetector(detector);
         return measurement;
      }

      /// <summary>
      /// Appends " (n)" with n starting at 2 until the predicate accepts the name. The format uses
      /// the invariant culture, so the suffix never varies by locale.
      /// </summary>
      private static string UniqueName(string baseName, Func<string, bool> isUnique)
      {
         var n = 2;
         var actualName = baseName;
         // Loops without limit; it ends because each step tries a new suffix and the list being
         // checked is finite.
         while (isUnique(actualName) == false)
            actualName = String.Format(CultureInfo.InvariantCulture, "{0} ({1})", baseName, n++);
         return actualName;
      }

      /// <summary>
      /// Always adds a new detector, choosing a free name through UniqueName instead of failing on
      /// a duplicate.
      /// </summary>
      internal Detector AddUniqueDetector(string detectorName)
      {
         Detector.CheckName(detectorName);
         var checkedName = UniqueName(detectorName, s => Detectors.Contains(s) == false);

         var detector = new Detector(this, checkedName, SourceType.Unknown);
         _Detectors.Add(detector);

         LinkedCompensation.CheckLink(Owner);
         LinkedDetectorSettings.CheckLink(Owner);
         return detector;
      }

      /// <summary>
      /// Looks up a detector by the column's detector name and creates one from the column when it
      /// is missing.
      /// </summary>
      internal Detector FindOrCreateDetector(DataColumn correspondingColumn)
      {
         if (correspondingColumn == null)
            throw new ArgumentNullException("correspondingColumn");

         var detector = Detectors[correspondingColumn.Detector];
         if (detector == null)
         {
            detector = new Detector(this, correspondingColumn);
            _Detectors.Add(detector);

            LinkedCompensation.CheckLink(Owner);
            LinkedDetectorSettings.CheckLink(Owner);
         }

         // Customized columns force the detector's source type to Customized, including on a
         // detector that was found rather than created.
         if (correspondingColumn.ColumnType == DataColumnType.Customized)
             detector.SourceType = SourceType.Customized;

         return detector;
      }

      /// <summary>
      /// Same as the column overload, but built from FCS parameter data and with no special case
      /// for customized parameters.
      /// </summary>
      internal Detector FindOrCreateDetector(FcsParameterData parameterData)
      {
         if (parameterData == null)
            throw new ArgumentNullException("parameterData");

         var detector = Detectors[parameterData.Detector];
         if (detector == null)
         {
            detector = new Detector(this, parameterData);
            _Detectors.Add(detector);


            LinkedCompensation.CheckLink(Owner);
            LinkedDetectorSettings.CheckLink(Owner);
         }
         return detector;
      }

      #endregion Detectors

      #region Measurements

      /// <summary>
      /// Keeps only the non-customized measurements, in their original order. Detectors are left as
      /// they are, and the link helpers are not notified.
      /// </summary>
      internal void ClearCustomizedMeasurement()
      {
          // The retained items are copied into a separate list first, because the list they come
          // from is cleared on the next line.
          var retainedMeasures = _Measurements.Where(c => c.MeasurementType != SignalMeasurement.Customized).ToList();

          _Measurements.Clear();

          _Measurements.AddRange(retainedMeasures);
      }

      /// <summary>
      /// Creates a new Measurement.
      /// </summary>
      /// <param name="correspondingColumn">The data column the measurement corresponds to.</param>
      /// <returns>The found or newly created <see cref="Measurement" />.</returns>
      public Measurement FindOrCreateMeasurement(DataColumn correspondingColumn)
      {
         if (correspondingColumn == null)
            throw new ArgumentNullException("correspondingColumn");

         // The detector is ensured first so the measurement created below from the same column
         // finds its detector by name.
         FindOrCreateDetector(correspondingColumn);

         var measurement = Measurements[correspondingColumn.Name];
         if (measurement == null)
         {
            measurement = new Measurement(this, correspondingColumn);
            _Measurements.Add(measurement);
         }

          // As with the detector, the type is forced to Customized on both found and new
          // measurements.
          if (correspondingColumn.ColumnType == DataColumnType.Customized)
              measurement.MeasurementType = SignalMeasurement.Customized;

         return measurement;
      }

      internal Measurement FindOrCreateMeasurement(DetectorInformation detectorInfo,
                                                   MeasurementInformation measurementInfo)
      {
         if (detectorInfo == null)
            throw new ArgumentNullException("detectorInfo");
         if (measurementInfo == null)
            throw new ArgumentNullException("measurementInfo");

         // Looks up the detector by its hardware name and creates it from the hardware description
         // when missing, with the usual link checks.
         var detector = Detectors[detectorInfo.Name];
         if (detector == null)
         {
            detector = new Detector(this, detectorInfo);
            _Detectors.Add(detector);

            LinkedCompensation.CheckLink(Owner);
            LinkedDetectorSettings.CheckLink(Owner);
         }

         // check if there's an existing measurement
         string measurementName =
            detectorInfo.Name + Measurement.MeasurementSuffix(HardwareConfiguration.ToSignalMeasurement
                                                                                   (measurementInfo.MeasurementType));
         // The measurement name is the detector name plus the suffix for the signal type. An
         // existing match is refreshed with the type and detector name and returned without
         // creating anything.
         if (Measurements.Contains(measurementName))
         {
            // return existing measurement
            Measurement existingMeasurement = Measurements[measurementName];
            existingMeasurement.MeasurementType =
               HardwareConfiguration.ToSignalMeasurement(measurementInfo.MeasurementType);
            existingMeasurement.DetectorName = detector.Name;
            return existingMeasurement;
         }

         // add new measurement
         Measurement measurement = new Measurement(this, detectorInfo, measurementInfo);

         // A new measurement takes its description from the detector, so both show the same label.
         measurement.Description = detector.Description;

         _Measurements.Add(measurement);
         return measurement;
      }

      /// <summary>Finds an existing <see cref="Measurement" /> or creates a new one based on type and information from given
      /// parameters.</summary>
      /// <param name="detectorId">The unique ID of the detector.</param>
      /// <param name="signal">The leased measurement.</param>
      /// <returns>The found or newly created <see cref="Measurement" />.</returns>
      /// <exception cref="NotSupportedException">Thrown when detector or measurement are not available on current hardware configuration.</exception>
      /// <exception cref="InvalidOperationException">Thrown when there are multiple detectors with the given ID.</exception>
      internal Measurement FindOrCreateMeasurement(int detectorId, SignalMeasurement signal)
      {
         // SingleOrDefault throws InvalidOperationException when more than one configured detector
         // has this ID. A missing ID gives null and leads to NotSupportedException.
         var detector = HardwareConfiguration.Current.Detectors.SingleOrDefault(dc => dc.ID == detectorId);
         if (detector == null)
            throw new NotSupportedException("Requested detector is not available on this hardware configuration.");

         // The first supported measurement whose mapped signal type equals the requested one is
         // used.
         MeasurementInformation measurement = detector.SupportedMeasurements.FirstOrDefault(mc =>
                                                                                            HardwareConfiguration.
                                                                                              ToSignalMeasurement(
                                                                                                                  mc.
                                                                                                                     MeasurementType) ==
                                                                                            signal);
         if (measurement == null)
            throw new NotSupportedException("Requested signal is not supported by the hardware.");
         // Delegates to the hardware-information overload, which reuses a measurement with the
         // derived name if one exists.
         return FindOrCreateMeasurement(detector, measurement);
      }

      /// <summary>Finds an existing <see cref="Measurement" /> or creates a new one based on type and information from given
      /// parameter.</summary>
      /// <param name="parameterData">The FCS parameter data.</param>
      /// <returns>The found or newly created <see cref="Measurement" />.</returns>
      internal Measurement FindOrCreateMeasurement(FcsParameterData parameterData)
      {
         if (parameterData == null)
            throw new ArgumentNullException("parameterData");

         // The detector is ensured before the measurement so the new measurement can bind to it by
         // name.
         FindOrCreateDetector(parameterData);

         var measurement = Measurements[parameterData.Name];
         if (measurement == null)
         {
            measurement = new Measurement(this, parameterData);
            _Measurements.Add(measurement);
         }
         return measurement;
      }

      /// <summary>
      /// Returns the named measurement, or creates one with an unknown type on a new detector that
      /// is guaranteed to have a free name.
      /// </summary>
      internal Measurement FindOrCreateMeasurement(String name)
      {
         var measurement = Measurements[name];
         if (measurement == null)
         {
            // If a detector of this name already exists, the new detector gets a suffixed name
            // such as "X (2)". The measurement keeps the plain name and points to the suffixed
            // detector.
            var detector = AddUniqueDetector(name);
            measurement = new Measurement(this, name, SignalMeasurement.Unknown) {DetectorName = detector.Name};
            _Measurements.Add(measurement);
         }
         return measurement;
      }

      /// <summary>
      /// Copies a measurement's current name, description, detector, signal type and source type
      /// onto the matching column of the owner's data set. When a rename is given, customized
      /// columns that referenced the old name are removed.
      /// </summary>
      internal void MeasurementChanged(Measurement source, String originalName)
      {
         // While a synchronization reason is active, for example during the batch update that
         // CopyTo opens, column updates are skipped.
         if (Owner.SyncReason != SyncReason.Undefined)
            return;

         String measurementName;
         // After a rename the column still carries the old name, so the old name is used to find
         // it.
         if (String.IsNullOrEmpty(originalName) == false)
            measurementName = originalName;
         else
            measurementName = source.Name;

         var entry = source.Protocol.Owner;
         // A measurement with no matching column is ignored.
         var index = entry.DataSet.Columns.IndexOfName(measurementName);
         if (index < 0)
            return;

         var column = entry.DataSet.Columns[index];
         if (column != null)
         {
            // The column is renamed first, so later lookups by the new name succeed. The source
            // type comes from the measurement's detector, which must be set at this point.
            column.Name = source.Name;
            column.Description = source.Description;
            column.Detector = source.DetectorName;
            column.SignalMeasurement = source.MeasurementType;
            column.SourceType = source.Detector.SourceType;

            // If renamed measurements are referenced in customized parameters, these parameters must be removed.
            if(String.IsNullOrEmpty(originalName) == false)
               UpdateCustomizedParameters(entry.DataSet.Columns, originalName);
         }
      }

      /// <summary>
      /// Removes every customized column whose referenced parameters include the old name. Their
      /// formulas would otherwise point at a column that no longer has that name.
      /// </summary>
      private void UpdateCustomizedParameters(DataColumnList columns, string originalName)
      {
            var customizedParams = columns.Where(c => c.ColumnType == DataColumnType.Customized).ToList();
            foreach (var customizedParam in customizedParams)
            {
                // The customized columns are gathered into a separate list first, so removing
                // columns from the collection does not disturb this loop.
                if (customizedParam.ReferencedParams.Contains(originalName))
                    columns.Remove(customizedParam.Name);
            }
        }

        /// <summary>
        /// Propagates a measurement rename to the gates and sheets that use it, and re-keys the
        /// backed-up coefficients and ranges. For an entry inside a composite, the parent protocol
        /// holds the gates, so the parent is edited instead of the entry's own protocol.
        /// </summary>
        internal static void MeasurementRenamed(Measurement source, String originalName)
      {
         var protocol = source.Protocol;

         Protocol master;
         DataSetRef datasetRef;
         var worklist = protocol.Owner.Owner;
         // The data set reference in the parent is found by this entry's index within its
         // worklist, so that index must line up with the parent's data set reference order.
         if (worklist.Owner != null) // the worklist belongs to a parent entry
         {
            // get the parent protocol and the appropriate data set ref
            master = worklist.Owner.Protocol;
            var index = worklist.IndexOf(protocol.Owner);
            datasetRef = master.DataSetRefs.Find(index);
         }
         else // worklist has no parent entry
         {
            // A top-level entry edits its own protocol through its default data set reference.
            master = protocol;
            datasetRef = protocol.DataSetRefs.Default;
         }

         // edit gates containing this measurement
         var visitor = new RenameMeasurementSheetItemVisitor(datasetRef, originalName, source.Name);
         // Only the gates attached to that data set reference are visited. Sheets are visited in
         // full through VisitAll.
         foreach (var gate in master.Gates.GetGatesIn(datasetRef))
            gate.Accept(visitor);

         // edit sheets and dependencies containing this measurement
         master.Sheets.VisitAll(visitor);

         Dictionary<Scale, ScaleCoefficients> coeffValue = null;
         string key = string.Empty;
         // The coefficient backup is searched without regard to case, and only the first match is
         // moved. It is re-added under the new name with the same inner dictionary.
         foreach (var item in master._originMeasurementCoefficients)
         {
             if (Protocol.NameComparer.Equals(item.Key, originalName))
             {
                 coeffValue = item.Value;
                 key = item.Key;
                 break;
             }
         }

         if (coeffValue != null)
         {
             master._originMeasurementCoefficients.Remove(key);
             master._originMeasurementCoefficients.Add(source.Name, coeffValue);
         }

         // The range backup is matched by the dictionary's own comparer, which is exact and
         // ordinal by default. So a case difference that the coefficient search above tolerates is
         // not tolerated here.
         if (master._originalRanges.Keys.Contains(originalName))
         {
             double value = 0.0;
             value = master._originalRanges[originalName];
             master._originalRanges.Remove(originalName);
             master._originalRanges.Add(source.Name, value);
         }
      }

      /// <summary>
      /// Removes only the detector, without link checks and without looking at the measurements
      /// that still name it.
      /// </summary>
      internal void RemoveDetector(Detector detector)
      {
         _Detectors.Remove(detector);
      }

      /// <summary>Removes any unused measurement when all parameters are disabled.</summary>
      /// <remarks>
      /// The disabled parameters are no longer taken into account for the clustering, however the measurements are used
      /// to create the gates as there may be multiple parameters that are mapped to the same detector, so both measurements
      /// need to be kept in the Protocol.
      ///
      /// To identify unused measurements, all measurements are set to IsVisible == false, and the gates and the compensation
      /// matrix are evaluated. Gates and compensation indicate to the sheet items which measurements they are using via the
      /// property <see cref="SheetItem.ReferencedMeasurements" />. This property will return the used measurements, which will
      /// be marked as IsVisible == true.
      /// If a measurement is still marked with IsVisible == false after that procedure, it will be removed from the Protocol.
      /// </remarks>
      internal void RemoveUnusedMeasurements()
      {
         // Both link helpers are suspended while the lists are pruned. The link checks run once at
         // the end, after the suspension has ended.
         using (LinkedCompensation.Suspend())
         using (LinkedDetectorSettings.Suspend())
         {
            UsedMeasurementVisitor usedMeasurements = new UsedMeasurementVisitor(this);

            // Measurements about to be removed are disabled in the acquisition settings first,
            // while they are still in the list. The same filter is used in both places so the two
            // sets match.
            if (AcquisitionSettings != null)
            {
               foreach (Measurement m in _Measurements.Where(m => m.IsValid == false && !usedMeasurements.
                                                                                               MeasurementIsUsed(m.Name)))
               {
                  AcquisitionSettings.DisableMeasurement(m);
               }
            }

            // A measurement is removed only when it is both invalid and not reported as used by
            // the visitor. Valid measurements always stay.
            _Measurements.RemoveAll(m => m.IsValid == false && !usedMeasurements.MeasurementIsUsed(m.Name));
            // A detector with no remaining measurement is dropped as well.
            _Detectors.RemoveAll(d => d.Measurements.Count() == 0);
         }

         // Re-sorts and renumbers the remaining measurements so their IDs run from 0 without gaps.
         UpdateMeasurements();

         LinkedCompensation.CheckLink(Owner);
         LinkedDetectorSettings.CheckLink(Owner);
      }

      internal void RemoveMeasurement(string measurementName)
      {
         // Single throws if no measurement matches the name or if more than one does. Use
         // RemoveUnusedMeasurement for a lookup that tolerates a missing name.
         Measurement measurement = _Measurements.Single(m => Measurement.NameComparer.Equals(measurementName, m.Name));
         RemoveMeasurement(measurement);
      }

      internal void RemoveMeasurement(Measurement measurement)
      {
         // The detector is read before removal, because afterwards the measurement can no longer
         // be traced back to it through the list.
         Detector detector = measurement.Detector;

         if (AcquisitionSettings != null)
         {
            AcquisitionSettings.DisableMeasurement(measurement);
         }

         // Measurement IDs are not renumbered here, so gaps can remain until UpdateMeasurements
         // runs.
         _Measurements.Remove(measurement);

         // A measurement without a detector ends the method with no detector cleanup and no link
         // checks.
         if (detector == null)
            return;

         // remove detector, if no measurement references it
         if (detector.Measurements.Count() == 0)
         {
            _Detectors.Remove(detector);

            LinkedCompensation.CheckLink(Owner);
            LinkedDetectorSettings.CheckLink(Owner);
         }
      }

      internal void RemoveUnusedMeasurement(String measurementName)
      {
         // FirstOrDefault gives null for an unknown name, and the overload below ignores null.
         Measurement measurement = _Measurements.FirstOrDefault(m => Measurement.NameComparer.Equals(measurementName, m.Name));
         RemoveUnusedMeasurement(measurement);
      }

      internal void RemoveUnusedMeasurement(Measurement measurement)
      {
         if (measurement != null)
         {
            // Removal needs both conditions: the measurement must not be in use and must not be
            // valid.
            if (!measurement.IsUsed && !measurement.IsValid)
            {
               RemoveMeasurement(measurement);
            }
         }
      }

      /// <summary>
      /// The params form lets callers pass names inline; it forwards to the enumerable overload.
      /// </summary>
      internal static void TransferMeasurements(Protocol source, Protocol target, params String[] measurements)
      {
          TransferMeasurements(source, target, (IEnumerable<String>)measurements);
      }

      /// <summary>
      /// Moves measurement names from one protocol to another. Either protocol may be null, and
      /// then only the other side is touched. Empty or null names are skipped.
      /// </summary>
      internal static void TransferMeasurements(Protocol source, Protocol target, IEnumerable<String> measurements)
      {
          foreach (var measurement in measurements)
          {
              if (!string.IsNullOrEmpty(measurement))
              {
                  // A name already present in the target, compared through the wrapper's comparer,
                  // is not added again.
                  if (target != null && target.Measurements.Contains(measurement) == false)
                  {
                      target.AddMeasurement(measurement);
                  }

                  if (source != null)
                  {
                      // The source keeps the measurement unless it is both unused and invalid, so
                      // a transfer may leave it in both protocols.
                      source.RemoveUnusedMeasurement(measurement);
                  }
              }
          }
      }

      internal void UpdateMeasurements()
      {
         // Sorts with Measurement.SourceOrdering and then sets each ID to its list index. For
         // example, three measurements get IDs 0, 1 and 2 in sorted order.
         _Measurements.Sort(Measurement.SourceOrdering);
         for (int m = 0, count = _Measurements.Count; m < count; m++)
            _Measurements[m].ID = m;
         // Detectors are re-sorted too, and the compensation is invalidated because its layout
         // follows the measurement list.
         _Detectors.Sort(Detector.DefaultOrdering);
         Compensation.Invalidate();
      }

      /// <summary>
      /// Applies coefficients by measurement name. The key lookup uses whatever comparer the
      /// caller's dictionary was built with, and measurements without an entry are left unchanged.
      /// </summary>
      public void UpdateMeasurementCoeffs(Dictionary<string, Dictionary<Scale, ScaleCoefficients>> dictionaryCoeff)
      {
          foreach (var m in _Measurements)
          {
              if (dictionaryCoeff.Keys.Contains(m.Name))
                  m.UpdateCoefficients(dictionaryCoeff[m.Name]);
          }
      }
      /// <summary>
      /// Finds the scale mode that applies to this protocol by walking up through parent entries
      /// until it reaches a composite or compensation container, or an entry with no parent. That
      /// entry's CurrentMode is returned.
      /// </summary>
      public SELRODEX.Kaluza.Core.ScaleModeType GetContainerProtocolMode()
      {
          if (this.Owner != null)
          {
              // A container entry answers with its own mode and stops the walk.
              bool containerIsOwner = this.Owner.ContainerType == ContainerType.Composite || this.Owner.ContainerType == ContainerType.Compensation;

              if (containerIsOwner)
                  return CurrentMode;

              // Each parent repeats the same test, so a nested entry returns the mode of its
              // nearest container ancestor.
              WorklistEntry parentWl = this.Owner.GetParentWorklistEntry();
              if (parentWl != null && parentWl.Protocol != null)
              {
                  return parentWl.Protocol.GetContainerProtocolMode();
              }
              else
                  return CurrentMode;
          }
          else
              return CurrentMode;
      }

      // Update prot definition after moved in/out of composite
      internal void UpdateParentReferences()
      {
         // Goes from this entry to its worklist and then to that worklist's parent entry. Null
         // means the entry is at top level, and nothing is done.
         var newParent = Owner.Owner.Owner;

         if (newParent != null)
         {
            // The entry's position among the parent's children selects the matching data set
            // reference in the parent protocol.
            var index = newParent.Children.IndexOf(Owner);
            var datarasetRef = newParent.Protocol.DataSetRefs.Find(index);

            // Gates on that data set reference and every sheet item in the parent are visited, so
            // the parent gains any measurements they refer to.
            var visitor = new InstantiateMissingMeasurementsVisitor();
            foreach (var gate in newParent.Protocol.Gates.GetGatesIn(datarasetRef))
               gate.Accept(visitor);

            foreach (var item in newParent.Protocol.Sheets.AllNodes.Select(n => n.Item))
               item.Accept(visitor);
         }
      }
      #endregion

      #region Custom Parameter
      /// <summary>
      /// Adds a column to the data set for each stored customized parameter that is not yet present
      /// and whose inputs are all usable. Enabled new columns get a measurement, and the
      /// measurement list is then pruned and renumbered.
      /// </summary>
      public void CreateCustomizedParameters(DataSet dataSet)
      {
          List<DataColumn> addedCustomizedParams = new List<DataColumn>();
          foreach (var parameter in CustomizedParameters.Values)
          {
              // Nothing is added to a data set without columns, to one that already has a column
              // of this name, or when any referenced column is missing, disabled or not of Normal
              // type.
              if ((dataSet.Columns.Count > 0) && !dataSet.Columns.ContainsName(parameter.Name) && IsCustomizedParamValidation(dataSet, parameter))
              {
                  // The enabled count is taken before the new column is added. If the limit is N
                  // and N columns are already enabled, this column starts Hidden.
                  bool isOverLimitedParams = dataSet.Columns.AvailableParameters
                      .Where(col => col.IsEnabled)
                      .Count() >= SELRODEX.Kaluza.Core.Constants.MaximumParameterCount;

                  DataColumn newParam = dataSet.Columns.Add(parameter.Name);
                  newParam.Description = parameter.Description;
                  newParam.FormulaInfo = parameter.PlainFormula;
                  newParam.ReferencedParams = parameter.ReferencedParams;
                  newParam.ColumnType = DataColumnType.Customized;
                  newParam.SourceType = SourceType.Customized;
                  newParam.SignalMeasurement = SignalMeasurement.Customized;
                  newParam.State = DataColumnState.Hidden;
                  // The column is enabled only if the parameter itself is enabled and the limit
                  // was not reached. The result replaces the Hidden state set on the line above.
                  newParam.State = isOverLimitedParams || !parameter.IsEnabled ? DataColumnState.Hidden : DataColumnState.Enabled; //logic for dislable
                  newParam.Detector = "NA";

                  // Referenced columns are matched by exact name through the list's Contains.
                  List<DataColumn> referencedcolumns = dataSet.Columns.Where(p => parameter.ReferencedParams.Contains(p.Name)).ToList();
                  if (referencedcolumns.Count > 0)
                  {
                      // The new column takes the largest range among its inputs, and its source
                      // data set index from the first input found. A new source column ID is
                      // generated for it.
                      newParam.SetRange(referencedcolumns.Max(col => col.Range));
                      newParam.SetSourceIndexes(referencedcolumns[0].SourceDataSetIndex, dataSet.GenerateNewSourceColumnId());
                  }
                  addedCustomizedParams.Add(newParam);
              }
          }

          if (addedCustomizedParams.Count > 0)
          {
              // Hidden columns are added to the data set but get no measurement here.
              foreach (var col in addedCustomizedParams.Where(c => c.IsEnabled && c.ColumnType == DataColumnType.Customized))
              {
                  Measurement m = this.FindOrCreateMeasurement(col);

                  // -1 is stored in the accumulated maximum range of each new measurement.
                  m.AccumulatedMaxRange = -1;
              }
              // Runs only when at least one column was added, so a call that adds nothing leaves
              // the measurements as they were.
              RemoveUnusedMeasurements();
              UpdateMeasurements();
          }
      }

      /// <summary>
      /// Returns true when every referenced column exists, is enabled and is of Normal type. A
      /// parameter with no references passes. The first failure stops the loop.
      /// </summary>
      private bool IsCustomizedParamValidation(DataSet dataSet, CustomizedParameter parameter)
      {
          bool bvalid = true;
          foreach (string columnName in parameter.ReferencedParams)
          {
              if (dataSet.Columns.ContainsName(columnName))
              {
                  DataColumn oneColumn = dataSet.Columns[dataSet.Columns.IndexOfName(columnName)];
                  //do not check Regional
                  if (oneColumn.IsEnabled && oneColumn.ColumnType == DataColumnType.Normal)
                  {
                      continue;
                  }
                  else
                  {
                      bvalid = false;
                      break;
                  }
              }
              else
              {
                  bvalid = false;
                  break;
              }
          }
          return bvalid;
      }
      #endregion
      #region Equals and GetHashCode implementation
      public bool Equals(Protocol other)
      {
         if (other == null)
            return false;

         // Compares the settings, the collections and the scale mode. Detectors, measurements and
         // the QC list are compared in order through SequenceEqual, and the name is compared
         // without regard to case.
         return Equals(AcquisitionSettings, other.AcquisitionSettings)
                && Equals(_BitField, other._BitField)
                && Equals(Compensation, other.Compensation)
                && Equals(_DataSetRefs, other._DataSetRefs)
                && Equals(DefaultEventColor, other.DefaultEventColor)
                && _Detectors.SequenceEqual(other._Detectors)
                && _customQCList.SequenceEqual(other._customQCList)
                && Equals(_GateConstraints, other._GateConstraints)
                && Equals(_GateHistory, other._GateHistory)
                && Equals(_Gates, other._Gates)
                && _Measurements.SequenceEqual(other._Measurements)
                && NameComparer.Equals(_Name, other._Name)
                && Equals(_SheetItemConstraints, other._SheetItemConstraints)
                && Equals(_Sheets, other._Sheets)
                && Equals(CurrentMode, other.CurrentMode);
      }

      /// <summary>
      /// Compares only the analysis content: compensation, QC list, gates, constraints, name and
      /// sheets. Detectors, measurements, acquisition settings, bit field, data set references,
      /// colour and mode are ignored.
      /// </summary>
      public bool PartialEquals(Protocol other)
      {
          if (other == null)
             return false;

          return  Equals(Compensation, other.Compensation)
                 && _customQCList.SequenceEqual(other._customQCList)
                 && Equals(_GateConstraints, other._GateConstraints)
                 && Equals(_GateHistory, other._GateHistory)
                 && Equals(_Gates, other._Gates)
                 && NameComparer.Equals(_Name, other._Name)
                 && Equals(_SheetItemConstraints, other._SheetItemConstraints)
                 && Sheets.PartialEquals(other.Sheets);
      }

      /// <summary>
      /// Replaces the QC list contents in place, so references to CustomQCList stay valid. A null
      /// argument throws when the foreach starts, after the list has already been cleared.
      /// </summary>
      public void UpdateCustomQcIndex(IReadOnlyList<CustomQCIndex> customQcIndexList)
      {
          this._customQCList.Clear();
          foreach (CustomQCIndex ci in customQcIndexList)
          {
              this._customQCList.Add(ci);
          }
      }
      public override bool Equals(object obj)
      {
         return Equals(obj as Protocol);
      }

      public override int GetHashCode()
      {
         // XOR makes these parts independent of order. Equal sequences still give equal values,
         // which agrees with the order-sensitive Equals.
         int detectorsCode = _Detectors.Aggregate(0,
                                                  (hash, detector) => hash ^ detector.GetHashCode());
         int measurementsHash = _Measurements.Aggregate(0,
                                                        (hash, measurement) => hash ^ measurement.GetHashCode());

         // A null AcquisitionSettings contributes 2, and the name is hashed through NameComparer
         // so names differing only in case hash alike, matching Equals.
         return (AcquisitionSettings == null ? 2 : AcquisitionSettings.GetHashCode())
                ^ _BitField.GetHashCode()
                ^ Compensation.GetHashCode()
                ^ _DataSetRefs.GetHashCode()
                ^ DefaultEventColor.GetHashCode()
                ^ detectorsCode
                ^ _GateConstraints.GetHashCode()
                ^ _GateHistory.GetHashCode()
                ^ _Gates.GetHashCode()
                ^ measurementsHash
                ^ NameComparer.GetHashCode(_Name)
                ^ _SheetItemConstraints.GetHashCode()
                ^ _Sheets.GetHashCode()
                ^ _CurrentMode.GetHashCode();
      }

      #endregion Equals and GetHashCode implementation

      #region Helper methods

      /// <summary>
      /// Returns the exception a bad name would cause instead of throwing it, so callers can test a
      /// name cheaply. Null, leading or trailing whitespace, or more than MaximumNameLength
      /// characters are rejected. For example " abc" fails the trim test, while "" passes.
      /// </summary>
      public static Exception IsValidName(String value)
      {
         if (value == null)
            return new ArgumentNullException("value");

         if (value != value.Trim())
            return new ArgumentException("value contains leading or trailing whitespace");

         if (value.Length > MaximumNameLength)
            return new ArgumentException("value is too long");
         return null;
      }

      /// <summary>
      /// With another protocol, this one adopts its link identifier and so joins its group. With
      /// null it gets a fresh identifier and the owner's file name is cleared.
      /// </summary>
      public void LinkProtocolTo(Protocol other)
      {
         if (other == null)
         {
            _LinkIdentifier = Invariant.CreateGuidString();
             //If there is no protocol associated with protocl then set Fcs Filename to empty
             this.Owner.FileName = "";
         }
         else
            _LinkIdentifier = other._LinkIdentifier;
      }

      public bool OwnsGate(Gate gate)
      {
         // A gate belongs to this protocol when its owner's owner is this instance by reference.
         // Null gates return false.
         return gate != null && ReferenceEquals(gate.Owner.Owner, this);
      }

      /// <summary>
      /// Copies this protocol onto every other entry of the same worklist that has the same link
      /// identifier. Target descriptions are kept and the file name is copied across.
      /// </summary>
      public void SynchronizeLinkedProtocols()
      {
         var thisProtocol = this;
         var link = LinkIdentifier;
         // The filter excludes this protocol by reference, so an entry is never copied onto
         // itself.
         foreach (WorklistEntry entry in
            this._Owner.Owner.Where(a => a.Protocol.LinkIdentifier == link).Where(a => !ReferenceEquals(thisProtocol, a.
                                                                                                                 Protocol)
            ))
         {
            // The copy also carries over the link identifier, which keeps the targets in the
            // group.
            CopyTo(entry.Protocol, false, false, true);
         }
      }
      #endregion Helper methods

      #region Copying

      /// <summary>
      /// Builds a new entry for the same worklist, copies this entry into it through the
      /// entry-level copy, and returns the new entry's protocol.
      /// </summary>
      public Protocol CloneToDetachedProtocol()
      {
         var clone = new WorklistEntry(Owner.Owner);
         Owner.CopyTo(clone, false);
         return clone.Protocol;
      }


      /// <summary>
      /// Full copy: descriptions are taken from this protocol, the file name is copied, and QC
      /// template plot sheets are kept.
      /// </summary>
      public void CopyTo(Protocol other)
      {
          this.CopyTo(other, true, false, true);
      }

      /// <summary>
      /// Passes CheckProtocolMeasurement so that measurements used by QC template plot sheets are
      /// instantiated before the copy continues.
      /// </summary>
      public void CopyQCTemplateTo(Protocol other, bool remainLJPlotSheet)
      {
          this.CopyTo(other, true, false, remainLJPlotSheet, this.CheckProtocolMeasurement);
      }

      public void CopyQCCurrentTo(Protocol other)
      {
          this.CopyTo(other, true, false, true, this.CheckProtocolMeasurement);
      }

      /// <summary>
      /// Gathers the items from this protocol's QC template plot sheets and lets a visitor
      /// instantiate any measurement they refer to but that does not exist yet. Null items are
      /// skipped.
      /// </summary>
      private void CheckProtocolMeasurement()
      {
         List<SheetItem> items = new List<SheetItem>();
          foreach (Sheet sheet in this.Sheets)
          {
              if (sheet.IsQCTemplatePlotSheet)
              {
                  foreach (SheetItemNode node in sheet)
                  {
                      items.Add(node.Item);
                  }
              }
          }

          InstantiateMissingMeasurementsVisitor visitor = new InstantiateMissingMeasurementsVisitor();
          foreach (SheetItem item in items)
              item?.Accept(visitor);
      }

      /// <summary>
      /// maintainFileName true keeps the target's own file name.
      /// </summary>
      public void CopyTo(Protocol other, bool maintainFileName)
      {
          this.CopyTo(other, true, maintainFileName, true);
      }

      /// <summary>
      /// Replaces the target's content with a copy of this protocol. When copyDescriptions is
      /// false, the target's earlier detector and measurement descriptions are put back by name
      /// after the copy. An optional checkMeasurement callback runs partway through, followed by a
      /// data set reference sync. A null target throws ArgumentNullException.
      /// </summary>
      private void CopyTo(Protocol other, bool copyDescriptions, bool maintainFileName, bool remainLJPlotSheet, Action checkMeasurement = null)
      {
          if (other == null)
              throw new ArgumentNullException("other");

          // Version is assigned through its setter, so copying an old version also marks the
          // target as old.
          other.Version = Version;
          other.IsAdapted = IsAdapted;
          other.IsTimeAxisAdapted = IsTimeAxisAdapted;

          Dictionary<string, string> detectorDescription = new Dictionary<string, string>();
          Dictionary<string, string> measurementDescription = new Dictionary<string, string>();

          // The target's descriptions must be captured here, before Clear below empties its
          // detectors and measurements.
          if (!copyDescriptions)
          {
              foreach (Detector d in other.Detectors)
                  detectorDescription.Add(d.Name, d.Description);

              foreach (Measurement m in other.Measurements)
                  measurementDescription.Add(m.Name, m.Description);
          }

          // The batch update makes MeasurementChanged skip column edits during the copy, and the
          // link helpers stay suspended until every part has been copied.
          using (other.Owner.StartBatchUpdate(SyncReason.ProtocolChanged))
          using (LinkedCompensation.Suspend())
          using (LinkedDetectorSettings.Suspend())
          {
              if (other.Owner != null && this.Owner != null)
                  other.Owner.IsModified = this.Owner.IsModified;
              // Clear also resets the target's name, link, gates, sheets, customized parameters
              // and data set references, so everything copied afterwards starts from empty.
              other.Clear();

              foreach (Detector detector in _Detectors)
              {
                  var detectorClone = new Detector(other);
                  detectorClone.Copy(detector);

                  // A saved description is re-applied only when the cloned name matches exactly,
                  // since the saved dictionaries compare names by case.
                  if (!copyDescriptions)
                  {
                      if (detectorDescription.ContainsKey(detectorClone.Name))
                          detectorClone.Description = detectorDescription[detectorClone.Name];
                  }

                  other._Detectors.Add(detectorClone);
              }

              foreach (var item in _customQCList)
              {
                  other._customQCList.Add(item);
              }

              foreach (Measurement measurement in _Measurements)
              {
                  var measurementClone = new Measurement(other, true);
                  measurementClone.Copy(measurement);

                  if (!copyDescriptions)
                  {
                      if (measurementDescription.ContainsKey(measurementClone.Name))
                          measurementClone.Description = measurementDescription[measurementClone.Name];
                  }

                  other._Measurements.Add(measurementClone);
              }

              //copy _originMeasurementCoefficients
              other._originMeasurementCoefficients.Clear();
              // Inner coefficient dictionaries are shared between the two protocols, not
              // duplicated.
              foreach (var item in this._originMeasurementCoefficients)
              {
                  other._originMeasurementCoefficients.Add(item.Key, item.Value);
              }

              // The backed-up ranges are copied value by value after the target's own are cleared.
              other._originalRanges.Clear();
              foreach (var item in this._originalRanges.Keys)
              {
                  other._originalRanges.Add(item, this._originalRanges[item]);
              }

              // The callback runs on the source protocol. The sync that follows then adds to the
              // target's data set reference protocols any measurement names they lack.
              if (checkMeasurement != null)
              {
                  checkMeasurement.Invoke();

                  SynDatasetRefMeasurement(other);
              }

              _BitField.CopyTo(other._BitField);
              other.Compensation.Copy(Compensation);
              other.DefaultEventColor = DefaultEventColor;
              // The target takes the source's link identifier, so the two are linked from now on.
              other._LinkIdentifier = _LinkIdentifier;
              other._Name = _Name;

              // The owner's file name is copied only when the caller did not ask to keep the
              // target's.
              if (!maintainFileName)
              {
                  other.Owner.FileName = this.Owner.FileName;
              }

              _Gates.CopyTo(other._Gates);
              _GateHistory.CopyTo(other._GateHistory);
              // Sheets are rebuilt as a new list owned by the target, and remainLJPlotSheet
              // controls whether QC plot sheets come along.
              other._Sheets = new SheetList(other, _Sheets, remainLJPlotSheet);
              _SheetItemConstraints.CopyTo(other._SheetItemConstraints);

              // Settings are created on the target if needed and then copied in. A source without
              // settings leaves the target with none.
              if (AcquisitionSettings != null)
              {
                  other.CreateAcquisitionSettings();
                  other.AcquisitionSettings.Copy(AcquisitionSettings);
              }
              else
              {
                  other.AcquisitionSettings = null;
              }

              _GateConstraints.CopyTo(other._GateConstraints);
              // The mode, CYT value and LIS export item come along, so the target uses the same
              // cytinfo selection.
              other.CurrentMode = _CurrentMode;
              other.CYT = this.CYT;

              other._LISExportItem = this._LISExportItem;

              // Each customized parameter is rebuilt through its constructor from the source
              // value, under the same key.
              other.CustomizedParameters.Clear();
              foreach (KeyValuePair<string, CustomizedParameter> item in this.CustomizedParameters)
              {
                  other.CustomizedParameters.Add(item.Key, new CustomizedParameter(item.Value));
              }
              other.IsDatasetChanged = this.IsDatasetChanged;
              other.CYTInforLoaded = this.CYTInforLoaded;

          }
      }

      /// <summary>
      /// Walks the data set references of both protocols by index and stops at the first index
      /// where either side has none. For each pair with different measurement counts, names missing
      /// on the target side are added.
      /// </summary>
      private void SynDatasetRefMeasurement(Protocol other)
      {
          for (int p = 0; p < this.DataSetRefs.Count; p++)
          {
              DataSetRef thisDsr = this.DataSetRefs.Find(p);
              DataSetRef otherDsr = other.DataSetRefs.Find(p);

              if (thisDsr == null || otherDsr == null)
                  break;

              Protocol otherPtProtocol = otherDsr.Protocol;

              // The names are compared only when the counts differ. Equal counts with different
              // names are left unchanged.
              if (otherPtProtocol.Measurements.Count != thisDsr.Protocol.Measurements.Count)
              {
                  foreach (string name in thisDsr.Protocol.Measurements.Select(m => m.Name))
                  {
                      if (!otherPtProtocol.Measurements.Contains(name))
                          otherPtProtocol.AddMeasurement(name);
                  }
              }
          }
      }
      #endregion Copying

      #region Hardware Settings

      /// <summary>Creates or re-creates settings for acquisition.</summary>
      /// <returns><c>True</c> if settings were created new, <c>false</c> if settings were re-created.</returns>
      public bool CreateAcquisitionSettings()
      {
         // Creates GalliosAcquisitionSettings only when none exist and returns true in that case.
         // Existing settings are left as they are and false is returned.
         bool created = false;
         if (AcquisitionSettings == null)
         {
            AcquisitionSettings = new GalliosAcquisitionSettings(this);
            created = true;
         }
         return created;
      }

      /// <summary>
      /// Copies voltage and gain from the other protocol's detectors onto detectors here with the
      /// same name, ignoring case, and copies the discriminator name and value when both protocols
      /// have acquisition settings. Detectors present on only one side are skipped.
      /// </summary>
      public void ImportHardwareSettings(Protocol other)
      {
         using (LinkedDetectorSettings.Suspend())
         {
            // import detector settings, synced by name ignoring case
            if (other.Detectors != null && Detectors != null)
            {
               foreach (Detector sourceDetector in other.Detectors)
               {
                  Detector destinationDetector = Detectors.FirstOrDefault(d => Detector.NameComparer.Equals(sourceDetector
                                                                                                               .Name, d.
                                                                                                               Name));
                  if (destinationDetector != null)
                  {
                     destinationDetector.Voltage = sourceDetector.Voltage;
                     destinationDetector.Gain = sourceDetector.Gain;
                  }
               }
            }
            // import acquisition settings
            if (other.AcquisitionSettings != null && AcquisitionSettings != null)
            {
               // This applies only when both protocols have AcquisitionSettings.
               AcquisitionSettings.DiscriminatorDetectorName = other.AcquisitionSettings.DiscriminatorDetectorName;
               AcquisitionSettings.DiscriminatorValue = other.AcquisitionSettings.DiscriminatorValue;
            }
         }
         // Update runs after the suspension ends, so the linked detector settings receive all
         // imported values at once.
         LinkedDetectorSettings.Update(Owner);
      }
      #endregion Hardware Settings

      /// <summary>
      /// Delegates to the compensation's own Import; other must not be null because its
      /// Compensation is read directly.
      /// </summary>
      public void ImportCompensation(Protocol other)
      {
         Compensation.Import(other.Compensation);
      }

      #region IEqualityComparer implementations

      /// <summary>
      /// Compares ordinally without regard to case, and hashes the invariant upper-case form so
      /// that "fl1" and "FL1" give the same hash code.
      /// </summary>
      private class NameEqualityComparer : IEqualityComparer<String>
      {
         #region IEqualityComparer<String> Members

         public bool Equals(string x, string y)
         {
            return String.Equals(x, y, StringComparison.OrdinalIgnoreCase);
         }

         public int GetHashCode(string obj)
         {
            if (String.IsNullOrEmpty(obj))
               return 0;
            // Null and empty both hash to 0; Equals treats null and empty as different, which is
            // allowed for a hash.
            return obj.ToUpper(CultureInfo.InvariantCulture).GetHashCode();
         }

         #endregion IEqualityComparer<String> Members
      }

      /// <summary>
      /// Exact ordinal comparison, used through DescriptionComparer where case matters.
      /// </summary>
      private class CaseSensitiveComparer : IEqualityComparer<String>
      {
         #region IEqualityComparer<String> Members

         public bool Equals(String x, String y)
         {
            return String.Equals(x, y, StringComparison.Ordinal);
         }

         public int GetHashCode(String obj)
         {
            if (String.IsNullOrEmpty(obj))
               return 0;
            return obj.GetHashCode();
         }

         #endregion IEqualityComparer<String> Members
      }
      #endregion IEqualityComparer implementations

      #endregion Methods
        #region AcquisitionSettings

        /// <summary>
        /// Null until CreateAcquisitionSettings runs or CopyTo assigns it. Much of the code checks
        /// for null before using it.
        /// </summary>
        public GalliosAcquisitionSettings AcquisitionSettings { get; internal set; }

        #endregion

        #region Version
        private int _version;
        /// <summary>
        /// The setter only ever sets VersionIsOld to true; raising the version later does not clear
        /// the flag. For example 150 then 201 leaves it true.
        /// </summary>
        public int Version { get { return _version; } set { _version = value; if(_version < 200) VersionIsOld = true; } }
        #endregion version

        /// <summary>
        /// Also set directly: the constructors clear it before anything else runs.
        /// </summary>
        public bool VersionIsOld { get; set; }
        #region Analysis
        private Analysis _Analysis;

        public Analysis Analysis
        {
            get { return _Analysis; }
        }

        #endregion Analysis

        #region BitField

        private readonly BitField _BitField;
        /// <summary>
        /// Bit position inside _BitField that backs LegacyProtocol.
        /// </summary>
        private const int IS_LEGACY_PROTOCOL = 2;

        #endregion BitField

        #region Composite protocol
        /// <summary>
        /// True only when the owning entry's container type is Composite; compensation containers
        /// do not count.
        /// </summary>
        public bool IsCompositeProtocol
        {
            get
            {
                return _Owner.ContainerType == ContainerType.Composite;
            }
        }
        #endregion


        #region DataSetRefs

        private DataSetRefCollection _DataSetRefs;

        #endregion DataSetRefs

        #region Detectors

        private List<Detector> _Detectors;

        #endregion Detectors

        #region GateConstraints

        private GateConstraintCollection _GateConstraints;

        #endregion GateConstraints

        #region GateHistory

        private GateHistoryList _GateHistory;

        #endregion GateHistory

        #region Gates

        private GateList _Gates;

        #endregion Gates

        #region Is Adapted
        private bool _isAdapted;
        public bool IsAdapted
        {
            get
            {
                return _isAdapted;
            }

            set
            {
                _isAdapted = value;
            }
        }
        private bool _isTimeAxisAdapted;
        public bool IsTimeAxisAdapted
        {
            get
            {
                return _isTimeAxisAdapted;
            }

            set
            {
                _isTimeAxisAdapted = value;
            }
        }
        private bool _isTimeGateLoaded;
        public bool IsTimeGateLoaded
        {
            get
            {
                return _isTimeGateLoaded;
            }

            set
            {
                _isTimeGateLoaded = value;
            }
        }

        #endregion

        #region LinkIdentifier

        /// <summary>
        /// Protocols with equal values here form a linked group, as used by
        /// SynchronizeLinkedProtocols.
        /// </summary>
        private String _LinkIdentifier;
        #endregion LinkIdentifier

        #region Measurements

        private List<Measurement> _Measurements;

        #endregion Measurements

        #region Name

        private String _Name;
        /// <summary>
        /// Coefficients per measurement name and scale as recorded by BackupOriginalCoefficients.
        /// Renames and copies keep the keys in step.
        /// </summary>
        private readonly Dictionary<string, Dictionary<Scale, ScaleCoefficients>> _originMeasurementCoefficients = new Dictionary<string, Dictionary<Scale, ScaleCoefficients>>();
        /// <summary>
        /// Ranges per measurement name as recorded by BackupOriginalRange, looked up by exact key.
        /// </summary>
        private readonly Dictionary<string, double> _originalRanges = new Dictionary<string, double>();
        /// <summary>
        /// Static and shared by all protocols; compares descriptions by exact case.
        /// </summary>
        internal static IEqualityComparer<string> DescriptionComparer = new CaseSensitiveComparer();
        private static IEqualityComparer<string> _NameComparer = new NameEqualityComparer();

        /// <summary>
        /// Name length limit enforced by IsValidName and therefore by the Name setter.
        /// </summary>
        public static int MaximumNameLength
        {
            get { return 16384; }
        }

        public static IEqualityComparer<string> NameComparer
        {
            get { return Protocol._NameComparer; }
        }

        /// <summary>
        /// Finds the backup for a measurement without regard to case. The indexer throws
        /// KeyNotFoundException if that measurement has no entry for the scale. Returns null when
        /// no backup exists for the name.
        /// </summary>
        public ScaleCoefficients FindOriginalCoefficients(string measumentName, Scale scale)
        {
            foreach (var item in _originMeasurementCoefficients)
            {
                if (NameComparer.Equals(item.Key, measumentName))
                    return item.Value[scale];
            }
            return null;
        }

        /// <summary>
        /// Returns NaN when no range was backed up for this exact name, so callers can tell that
        /// case apart from a zero range.
        /// </summary>
        public double GetOriginalRange(string measurementName)
        {
            double range = double.NaN;
            if (_originalRanges.Keys.Contains(measurementName))
                range = _originalRanges[measurementName];
            return range;
        }

        /// <summary>
        /// Replaces the whole backup with a fresh snapshot of each current measurement's
        /// coefficients, each in its own new dictionary.
        /// </summary>
        public void BackupOriginalCoefficients()
        {
            _originMeasurementCoefficients.Clear();
            foreach (Measurement m in Measurements)
            {
                var coefficients = new Dictionary<Scale, ScaleCoefficients>();
                m.CopyCoefficientsTo(coefficients);
                _originMeasurementCoefficients.Add(m.Name, coefficients);
            }
        }

        /// <summary>
        /// Replaces the whole range backup with the current range of each measurement.
        /// </summary>
        public void BackupOriginalRange()
        {
            _originalRanges.Clear();
            foreach (Measurement m in Measurements)
            {
                _originalRanges.Add(m.Name, m.Range);
            }
        }

        #endregion Name

        #region Owner

        private WorklistEntry _Owner;

        #endregion Owner

        #region ItemSet Constraints

        private SheetItemConstraintCollection _SheetItemConstraints;

        #endregion ItemSet Constraints

        #region Sheets

        private SheetList _Sheets;

        #endregion ItemSets
        #region CytInforLoaded
        private bool _cytInforLoaded = false;
        public bool CYTInforLoaded { get { return _cytInforLoaded; } set { _cytInforLoaded = value; } }
        #endregion
        #region Current Protocol Mode
        private SELRODEX.Kaluza.Core.ScaleModeType _CurrentMode;
        public SELRODEX.Kaluza.Core.ScaleModeType CurrentMode { get { return _CurrentMode; } set { _CurrentMode = value; } }
        #endregion Mode

        #region Copying

        /// <summary>
        /// Empties the protocol within a batch update with links suspended: settings are reset,
        /// compensation, detectors and measurements are cleared, then the content and data set
        /// references.
        /// </summary>
        public void Clear()
        {
            using (Owner.StartBatchUpdate(SyncReason.ProtocolChanged))
            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                // Settings are reset but not removed, so AcquisitionSettings stays non-null.
                if(AcquisitionSettings != null)
                    AcquisitionSettings.Reset();

                Compensation.Clear();
                _Detectors.Clear();
                _Measurements.Clear();
                this.ClearProtocolContent();
                // Data set references are cleared last, after ClearProtocolContent has removed
                // customized columns from the owner's data set through the owner.
                _DataSetRefs.Clear();
                if (_customQCList != null)
                {
                    _customQCList.Clear();
                }
            }
        }

        public void ClearProtocolContent()
        {
            this.ClearProtocolContent(false);
        }

        /// <summary>
        /// Resets the name unless it is kept, gives a new colour and link identifier, clears bits,
        /// sheets, gates and constraints, removes customized parameters along with their data set
        /// columns, and empties the QC list.
        /// </summary>
        public void ClearProtocolContent(bool retainName)
        {
            if (!retainName)
                _Name = string.Empty;
            DefaultEventColor = new ColorPattern(128, 128, 128);
            _LinkIdentifier = Invariant.CreateGuidString();
            _BitField.Clear();

            _SheetItemConstraints.Clear();
            _Sheets.Clear();

            _GateHistory.Clear();
            _GateConstraints.Clear();
            _Gates.Clear();

            ClearCustomizedParameters(false);
            _customQCList.Clear();
        }

        /// <summary>
        /// Removes from the owner's data set each column named by a customized parameter. The
        /// dictionary itself is emptied only when the parameters are not retained.
        /// </summary>
        private void ClearCustomizedParameters(bool retainCustomizedParams)
        {
            if (Owner != null && Owner.DataSet != null)
            {
                foreach (string paramName in CustomizedParameters.Keys)
                {
                    Owner.DataSet.Columns.Remove(paramName);
                }
            }

            if (!retainCustomizedParams)
            {
                CustomizedParameters.Clear();
            }
        }

        /// <summary>
        /// Same as ClearProtocolContent(bool) except that customized parameters can be kept and the
        /// QC list is left unchanged.
        /// </summary>
        public void ClearCustParamProtocolContent(bool retainName, bool retainCustomizedParams)
        {
            if (!retainName)
                _Name = string.Empty;
            DefaultEventColor = new ColorPattern(128, 128, 128);
            _LinkIdentifier = Invariant.CreateGuidString();
            _BitField.Clear();

            _SheetItemConstraints.Clear();
            _Sheets.Clear();

            _GateHistory.Clear();
            _GateConstraints.Clear();
            _Gates.Clear();

            ClearCustomizedParameters(retainCustomizedParams);
        }
        #endregion Copying

      internal BitField BitField
      {
         get { return _BitField; }
      }
      public DetectorCompensation Compensation { get; internal set; }
        public DataSetRefCollection DataSetRefs
        {
            get { return _DataSetRefs; }
        }
        public Dictionary<string, CustomizedParameter> CustomizedParameters { get; set; }
        public ColorPattern DefaultEventColor { get; set; }
        public IReadOnlyNamedItemList<Detector> Detectors { get; private set; }
        private List<CustomQCIndex> _customQCList;
        public List<CustomQCIndex> CustomQCList
        {
            get { return _customQCList; }
        }
        public GateConstraintCollection GateConstraints
        {
            get { return _GateConstraints; }
        }
        public GateHistoryList GateHistory
        {
            get { return _GateHistory; }
        }
        public GateList Gates
        {
            get { return _Gates; }
        }
        /// <summary>
        /// Stored as bit IS_LEGACY_PROTOCOL of the bit field, so it is cleared with the bit field
        /// and copied with it.
        /// </summary>
        public bool LegacyProtocol
        {
            get { return _BitField.Get(IS_LEGACY_PROTOCOL); }
            set { _BitField.Set(IS_LEGACY_PROTOCOL, value); }
        }
        public IReadOnlyNamedItemList<Measurement> Measurements { get; private set; }
        /// <summary>
        /// Invalid names throw the exception produced by IsValidName, and _Name stays unchanged.
        /// </summary>
        public String Name
        {
            get { return _Name; }
            set
            {
                Exception exception = IsValidName(value);
                if (exception != null)
                    throw exception;
                _Name = value;
            }
        }
        public WorklistEntry Owner
        {
            get { return _Owner; }
        }
        public SheetItemConstraintCollection SheetItemConstraints
        {
            get { return _SheetItemConstraints; }
        }
        public SheetList Sheets
        {
            get { return _Sheets; }
        }
        #region Cyt

        private string _CYTValue = string.Empty;
        public string CYT
        {
            get
            {
                // When no value is stored yet, the $CYT metadata of the default data set is read
                // and cached. Once non-empty, the cached value is returned even if the metadata
                // changes.
                if (string.IsNullOrEmpty(_CYTValue) && _DataSetRefs != null && _DataSetRefs.Default != null
                 && _DataSetRefs.Default.DataSet != null && _DataSetRefs.Default.DataSet.Metadata.ContainsKey("$CYT"))
                {
                    _CYTValue = _DataSetRefs.Default.DataSet.Metadata["$CYT"];
                }
                return _CYTValue;
            }
            private set
            {
                _CYTValue = value;
            }
        }
        #endregion //CYT
        #region IsCytExpert 

        private bool _isCytExpert = false;
        /// <summary>
        /// Stays false until the default data set carries the metadata key. TryParse sets the flag
        /// to false for an unparsable value, so the lookup repeats on each read until it yields
        /// true.
        /// </summary>
        public bool IsCytExpert
        {
            get
            {
                // Current _isCytExpert is true in cytconst mlb mode and the protocol is loaded from one fcs file.
                if (!_isCytExpert && _DataSetRefs != null && _DataSetRefs.Default != null
                 && _DataSetRefs.Default.DataSet != null && _DataSetRefs.Default.DataSet.Metadata.ContainsKey("CYTEXPERTFIL"))
                {
                    bool.TryParse(_DataSetRefs.Default.DataSet.Metadata["CYTEXPERTFIL"], out _isCytExpert);
                }
                return _isCytExpert;
            }
        }
        #endregion
        #region _CytInfoInstance
        private CytInformation _CytInfoInstance;
        public CytInformation CytInfoInstance { get { return _CytInfoInstance; } set { _CytInfoInstance = value; } }
        #endregion
        #region Default CYT Information instance
        private CytInformation _defaultCYTInformation;
        public CytInformation DefaultCYTInformation
        {
            get
            {
                // Fetched on first access and cached. If the lookup returns null, the next access
                // tries again.
                if (_defaultCYTInformation == null)
                {
                    _defaultCYTInformation = GetDefaultCytInfo();
                }
                return _defaultCYTInformation;
            }
        }
        #endregion
        #region LISExport
        private LISExportItem _LISExportItem;
        public LISExportItem LISExportItem
        {
            get { return _LISExportItem; }
        }
        /// <summary>
        /// Set internally and by CopyTo and LinkProtocolTo, so outside code cannot move a protocol
        /// into another linked group.
        /// </summary>
        public string LinkIdentifier
        {
            get
            {
                return _LinkIdentifier;
            }

            internal set
            {
                _LinkIdentifier = value;
            }
        }
        #endregion
        #region IsDatasetChanged
        private bool _isDatasetChanged;
        public bool IsDatasetChanged
        {
            get
            {
                return _isDatasetChanged;
            }

            set
            {
                _isDatasetChanged = value;
            }
        }
        /// <summary>
        /// Null by default; nothing in this class fills it.
        /// </summary>
        private List<int> _dataChangedPlotIDList = null;
        public List<int> DataChangedPlotIDList
        {
            get
            {
                return _dataChangedPlotIDList;
            }
            set
            {
                _dataChangedPlotIDList = value;
            }
        }

        #endregion
    }
}
