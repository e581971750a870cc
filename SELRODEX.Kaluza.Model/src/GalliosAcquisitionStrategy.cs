using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.CytometerDriver;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;
using SELRODEX.Kaluza.Unzip;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// The strategy object used by the WPF user interface to synchronize with a Gallios cytometer back-end.
	/// Provides additional functionality above and beyond that required by the more general IAcquisitionStrategy interface.
	/// </summary>
	internal class GalliosAcquisitionStrategy : IApplicationStrategy
	{
		/// <summary>
		/// The number of Gallios sheets a protocol is limited to.
		/// </summary>
		private static readonly int _MaximumSheetCount = Settings.Default.MaximumSheetsPerGalliosAcquisitionProtocol;

		/// <summary>
		/// Number of SignalMeasurement values, used as the stride between detectors in
		/// GenerateMeasurementID, so adding an enum value shifts every ID after detector 1.
		/// </summary>
		// Customized, which GenerateMeasurementID does not number, is not counted.
		private static readonly int MeasurementCount = Enum.GetValues(typeof(SignalMeasurement)).Length - 1;

		#region IAcquisitionStrategy Members

		/// <summary>
		/// Return the acquisition index for the channel that corresponds to the specified detector name
		/// and measurement type.
		/// </summary>
		public int GetMeasurementSourceIndex(Measurement measurement)
		{
			var detector = HardwareConfiguration.Current.Detectors.SingleOrDefault(dc => Detector.NameComparer.Equals(dc.Name, measurement.DetectorName));
			// int.MaxValue marks a measurement whose detector is not in the current hardware;
			// callers get an index that matches no real channel.
			if (detector == null)
				return int.MaxValue;
			return GenerateMeasurementID(detector.ID, measurement.MeasurementType);
		}

		//Emulate the current MeasurementID scheme
		private static int GenerateMeasurementID(int detectorID, SignalMeasurement measurementType)
		{
			// Detector IDs are taken as 1-based: detector 1 starts at 0, and with five measurement
			// types detector 3 starts at 10, so its Area is 12.
			int idoffset = (detectorID-1)*MeasurementCount;

			switch (measurementType)
			{
				case SignalMeasurement.Unknown:
					return idoffset;
				case SignalMeasurement.Width:
					return idoffset+1;
				case SignalMeasurement.Area:
					return idoffset+2;
				case SignalMeasurement.Time:
					return idoffset+3;
				case SignalMeasurement.Height:
					return idoffset+4;
				default:
					throw new NotSupportedException("unknown measurement type");
			}
		}

		/// <summary>
		/// Returns true if the strategy object determines that the <see cref="Measurement"/> is available for use
		/// on the current protocol and wellplate (at runtime).
		/// </summary>
		public bool MeasurementIsAvailable(Measurement measurement)
		{
			var detector = HardwareConfiguration.Current.Detectors.SingleOrDefault(dc => Detector.NameComparer.Equals(dc.Name, measurement.DetectorName));
			if (detector != null)
			{
				return detector.SupportedMeasurements.Any(mc => HardwareConfiguration.ToSignalMeasurement(mc.MeasurementType) == measurement.MeasurementType);
			}
			
			// Time has no detector of its own in the protocol, so it counts as available when any
			// hardware detector reports a Time measurement.
			if(measurement.MeasurementType == SignalMeasurement.Time)
			{
				 return HardwareConfiguration.Current.Detectors.Any(d => d.SupportedMeasurements.Any(m => HardwareConfiguration.ToSignalMeasurement(m.MeasurementType) == SignalMeasurement.Time));	
			}
			return false;
		}

		/// <summary>
		/// Returns true if the strategy object determines that the <see cref="Measurement"/> is essential for acquisition.
		/// Essential measurements will be assumed to be valid and be enabled by default.
		/// </summary>
		public bool MeasurementIsUsed(Measurement measurement)
		{
			// Is this a measurement we've directly enabled?
			Measurement enabled = measurement.Protocol.AcquisitionSettings.EnabledMeasurements.FirstOrDefault(a => Object.Equals(a, measurement));
			// An enabled measurement counts only if it is also valid; otherwise it falls through
			// and must be referenced by a gate or sheet.
			if (enabled != null && enabled.IsValid) return true;

			// Is this measurement used in any way? Check gates and sheets.
			UsedMeasurementVisitor visitor = new UsedMeasurementVisitor(measurement.Protocol);
			return visitor.MeasurementIsUsed(measurement.Name);
		}

		/// <summary>
		/// Returns true if the strategy object determines that the measurement is referenced anywhere in the protocol's gates, or in sheets, and
		/// is therefore in use. Measurements that are enabled yet not in use are assumed to be unnecessary.
		/// </summary>
		public bool MeasurementIsUsedInPlot(Measurement measurement)
		{
			// Is this measurement used in any way? Check gates and sheets.
			UsedMeasurementVisitor visitor = new UsedMeasurementVisitor(measurement.Protocol);
			return visitor.MeasurementIsUsed(measurement.Name);
		}

		/// <summary>
		/// Evaluate whether the <see cref="Measurement"/> is valid for acquisition.
		/// </summary>
		public bool MeasurementIsValid(Measurement measurement)
		{
			// With no acquisition settings the enabled check is skipped and only hardware
			// availability decides.
			return ((measurement.Protocol.AcquisitionSettings == null || measurement.Protocol.AcquisitionSettings.EnabledMeasurements.Contains(measurement)) &&
				measurement.IsAvailable);
		}

		/// <summary>
		/// Called when a measurement is renamed.
		/// </summary>
		public void MeasurementRenamed(Measurement source, string originalName)
		{
			//Do nothing
		}

		/// <summary>
		/// Perform adapter specific manipulation of the dataset.
		/// </summary>
		public void DataSetChanged(WorklistEntry entry)
		{
			// Do nothing.
		}

		/// <summary>
		/// This function is specifically used by WorklistProcessor to get a new Time Measurement. This is done to remove the dependency of UI and Gallios Acquisition Strategy.
		/// </summary>
		public void ProtocolChanged(WorklistEntry entry)
		{
			Protocol protocol = entry.Protocol;
			// Create acquisition settings, even if not used.
			protocol.CreateAcquisitionSettings();
			 
			// Always ensure the existence of this measurement...
			Measurement timeMeasurement = protocol.Measurements["Time"];
			if (timeMeasurement == null)
			{
				timeMeasurement = protocol.AddMeasurement("Time", SourceType.Time, "Time", SignalMeasurement.Time);
				// Takes the Time range from the first hardware detector that lists it; First
				// throws if no detector supports Time, or if there are no detectors at all.
				timeMeasurement.Range = HardwareConfiguration.Current.Detectors.SelectMany(d => d.SupportedMeasurements).Where(m => HardwareConfiguration.ToSignalMeasurement(m.MeasurementType) == SignalMeasurement.Time).First().Range;
			}
			// Scale coefficients are set up only when Time is newly enabled, so an existing Time
			// measurement keeps its scaling.
			if (!protocol.AcquisitionSettings.EnabledMeasurements.Contains(timeMeasurement))
			{
				protocol.AcquisitionSettings.AddEnabledMeasurement(timeMeasurement);
				timeMeasurement.InitScaleCoefficients(false);
			}
			// The compensation is invalidated before the link checks, because the set of enabled
			// measurements may have changed above.
			protocol.Compensation.Invalidate();
			LinkedCompensation.CheckLink(entry);
			LinkedDetectorSettings.CheckLink(entry);
		}
		/// <summary>
		/// This function is specifically used to initialize or validate the worklist entry when it 
		/// is loaded, or its protocol or dataset is modified. This is done to remove the dependency 
		/// of UI and Gallios Acquisition Strategy.
		/// </summary>
		public void WorklistEntryChanged(WorklistEntry entry)
		{
			ProtocolChanged(entry);
		}

		/// <summary>
		/// This function is explicitly called to fix various Protocol settings when a protocol is loaded from a .nx3plus or .anz file.
		/// </summary>
		public void WorklistEntryLoaded(string path, WorklistEntry entry, bool isImportOnly)
		{
			SheetList sheets = entry.Protocol.Sheets;
			if (!isImportOnly)
			{
				if (entry.Children.Any())
				{
					throw new KaluzaException(ModelMessages.NoCompositesInAcquisition(path));
				}

				// Content rules apply only to acquisition loads; an import-only load skips
				// straight to the measurement and detector restore below.
				if (sheets.OfType<ReportSheet>().Any())
				{
					throw new KaluzaException(ModelMessages.NoReportsInAcquisition(path));
				}

				// Add an empty sheet if the list is empty, otherwise throw an exception if there are too many.
				if (!sheets.Any())
				{
					// An empty protocol gets one default plot sheet, so the single-sheet check
					// below passes instead of rejecting it.
					sheets.AddNewPlotSheet(Resources.DefaultPlotSheetName);
				}
				if (sheets.Count() != 1)
				{
					throw new KaluzaException(ModelMessages.NoMultipleSheetsInAcquisition(path));
				}

				// Remove degenerate gates.
				BooleanGate[] degenerates = entry.Protocol.Gates.AllGates.OfType<BooleanGate>()
					.Where(a => (a.ExpressionText == a.Name || !a.IsUsed))
					.ToArray();
				// Boolean gates that only name themselves or are unused are dropped first, so that
				// only meaningful Boolean gates cause the load to fail.
				entry.Protocol.Gates.Remove(degenerates);
				if (entry.Protocol.Gates.AllGates.Any(a => (a is BooleanGate)))
				{
					throw new KaluzaException(ModelMessages.NoBooleanGatesInAcquisition(path));
				}
				if (entry.Protocol.Gates.AllGates.Any(a => (a is RadarEllipticalGate || a is RadarPolygonalGate || a is RadarRectangularGate)))
				{
					throw new KaluzaException(ModelMessages.NoRadarGatesInAcquisition(path));
				}

				// Remove sheet items other than "ScatterPlot" items.
				foreach (SheetItemNode node in sheets.AllNodes)
				{
					ScatterPlotSheetItem item = node.Item as ScatterPlotSheetItem;
					// A contour plot that shows gates cannot be reduced without losing those
					// gates, so it is rejected; a contour plot with no visible gates is only
					// removed.
					if (item != null && item.ShowContours && item.VisibleGates.Any())
					{
						throw new KaluzaException(ModelMessages.NoContourPlotsInAcquisition(path));
					}

					if ((item != null && item.ShowContours)
						|| node.Item is CorrelationSheetItem
						|| node.Item is DateTimeSheetItem
						|| node.Item is ImageSheetItem
						|| node.Item is InformationSheetItem
						|| node.Item is OverlaySheetItem
						|| node.Item is PageNumberSheetItem
						|| node.Item is RadarPlotSheetItem
						|| node.Item is StatisticsSheetItem
						|| node.Item is TextSheetItem
						|| node.Item is TreePlotSheetItem)
					{
						// This removes from sheets while AllNodes is being enumerated, so AllNodes
						// must return a snapshot for this loop to work.
						sheets.RemoveNode(node, false);
					}
					else
					{
						// Zero out constraints to avoid deserialization errors due to constraints not in the object graph.
						entry.Protocol.SheetItemConstraints.Clear();
						// Use default style values since we are removing the style. Do not remove the sheet item from the node.
						SheetItem.DefaultAxisFormat.CopyTo(node.Item.AxisFormat);
						// The defaults are copied into the item's existing format objects, so the
						// item keeps its own instances.
						SheetItem.DefaultTextFormat.CopyTo(node.Item.TextFormat);
						SheetItem.DefaultTitleFormat.CopyTo(node.Item.TitleFormat);
						// Clear annotations
						IDefinesAnnotations annotation = node.Item as IDefinesAnnotations;
						if (annotation != null)
						{
							annotation.Annotations.Clear();
						}
						// Clear lines
						IDefinesLines lines = node.Item as IDefinesLines;
						if (lines != null)
						{
							lines.Lines.Clear();
						}
					}
				}
			}

			// Only create Measurements if there is no Column metadata.
			if (entry.Protocol.AcquisitionSettings.EnabledMeasurements.Count() == 1 && entry.DataSet.Columns.Count > 0)
			{
				// Create standard Measurements.
				foreach (DataColumn column in entry.DataSet.Columns.Where(d => d.IsEnabled && (d.ColumnType != DataColumnType.Customized)))
				{
					// Create standard Measurements.
					Measurement m = entry.Protocol.FindOrCreateMeasurement(column);
					entry.Protocol.AcquisitionSettings.AddEnabledMeasurement(m);
				}
			}
			entry.Protocol.UpdateMeasurements();
			// Columns are cleared after UpdateMeasurements, so the measurements created from them
			// must not need the columns later.
			entry.DataSet.Columns.Clear();

			// Restore Detector properties.
			foreach (Detector protocolDetector in entry.Protocol.Detectors)
			{
				DetectorInformation detector = HardwareConfiguration.Current.Detectors.SingleOrDefault(a => Detector.NameComparer.Equals(a.Name, protocolDetector.Name));
				if (detector != null)
				{
					// Set the type since it was lost during the round trip.
					switch (detector.DetectorType)
					{
						case Kaluza.CytometerDriver.DetectorType.Fluorescence:
							protocolDetector.SourceType = SourceType.Fluorescence;
							break;
						case Kaluza.CytometerDriver.DetectorType.Scatter:
							protocolDetector.SourceType = SourceType.Scatter;
							break;
						default:
							throw new NotSupportedException("Received an invalid CytometerDriver.DetectorType; if a new type was added, revise GalliosAcquisitionStrategy.WorklistEntryLoaded");
					}

					// A zero gain is treated as unset and replaced with the hardware default, even
					// on fixed-gain detectors.
					if (protocolDetector.Gain == default(decimal))
					{
						// Always set a valid gain if the requested gain was zero, even if the detector does not support variable gain.
						protocolDetector.Gain = detector.DefaultGain;
					}

					// A zero voltage is replaced only when the detector has a positive minimum
					// voltage; for other detectors zero is left as it is.
					if (protocolDetector.Voltage == default(int) && detector.MinimumVoltage > 0)
					{
						// Explicitly set the voltage to a valid value if the requested voltage is zero. If the detector does not support variable voltage,
						// do not change the value since it won't matter.
						protocolDetector.Voltage = detector.DefaultVoltage;
					}

					// If a detector only has one measurement, which was requested to be amplitude, select the first priority measurement type instead, because
					// a detector cannot provide amplitude alone.
					if (protocolDetector.Measurements.Any() && !protocolDetector.Measurements.Skip(1).Any())
					{
						Measurement theOnlyMeasurement = protocolDetector.Measurements.Single();
						if (theOnlyMeasurement.MeasurementType == SignalMeasurement.Height)
						{
							theOnlyMeasurement.MeasurementType = Analysis.DefaultSignalPriority.First();
						}
					}

					foreach (Measurement measurement in protocolDetector.Measurements)
					{
						// SingleOrDefault throws if the hardware lists the same signal type twice
						// for a detector. Measurements the hardware lacks keep their old range and
						// name.
						MeasurementInformation making = detector.SupportedMeasurements.SingleOrDefault(a => HardwareConfiguration.ToSignalMeasurement(a.MeasurementType) == measurement.MeasurementType);
						if (making != null)
						{
							measurement.Range = making.Range;
							
							// The range is assigned before the name is normalized and the scale is
							// set up, so both use the hardware range.
							measurement.NormalizeName();

							measurement.InitScaleCoefficients(false);
						}
					}
				}
			}
			// Max sure the stop time is not beyond the maximum for this instrument. This can occur when we pass protocols between different
			// instruments, which have varying maximum acquisition means.
			if (entry.Protocol.AcquisitionSettings.StopTime > HardwareConfiguration.Current.MaximumAcquisitionDuration)
			{
				// The stop time is only lowered, never raised; protocols already within the limit
				// keep their value.
				entry.Protocol.AcquisitionSettings.StopTime = HardwareConfiguration.Current.MaximumAcquisitionDuration;
			}
		}

		public int GetMaximumWorklistCount(int level)
		{
			// Only the top level allows entries, up to 32; every nested level allows zero.
			switch(level)
			{
				case 0:
					return 32;
				default:
					return 0;
			}
		}

		/// <summary>
		/// If more Sheets are allowed, this returns greater than zero.
		/// </summary>
		/// <returns> A non-negative integer representing the number of new Sheets 
		/// the user may create, not including the first Sheet of a given protocol, which is never created.
		/// Values of less than zero represent infinity. </returns>
		public int MaximumSheetCount
		{
			get { return _MaximumSheetCount; }
		}

		#endregion
	}
}
