/*
 * Supplies the analysis application's rules for measurements, worklist limits and sheet limits. A
 * measurement is checked by looking up its name among the enabled data set columns of the worklist
 * entry that owns its protocol. When an entry's data set, protocol or worklist position changes,
 * the protocol's measurements are rebuilt from the enabled columns. Scale coefficients of used
 * measurements are carried over, compensation is invalidated and gate ranges are refreshed, with
 * the time channel deciding whether time gates are reset. ProtocolChanged and WorklistEntryChanged
 * suspend linked compensation while they update, and check and update the link only after the
 * suspension ends.
 */
namespace SELRODEX.Kaluza.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using SELRODEX.Kaluza.Core;
  using SELRODEX.Kaluza.Model.Properties;

  internal class AnalysisStrategy : IApplicationStrategy
  {
    /// <summary>
    /// Read from application settings once, when the type is first used, so later changes to the
    /// setting are not seen.
    /// </summary>
    private static readonly int _maximumSheetCount = Settings.Default.MaximumSheetsPerAnalysisProtocol;

    public int GetMeasurementSourceIndex(Measurement measurement)
    {
      DataColumn column = ColumnForMeasurement(measurement);

      if (column == null)
      {
        // With no enabled column of that name, int.MaxValue is returned, which is larger than any
        // real source column index.
        return int.MaxValue;
      }

      return column.SourceColumnIndex;
    }

    public bool MeasurementIsAvailable(Measurement measurement)
    {
      return this.MeasurementIsValid(measurement);
    }

    public bool MeasurementIsUsed(Measurement measurement)
    {
      DataColumnList columns = measurement.Protocol.Owner.DataSet.Columns;
      // The name must match an enabled column. Otherwise the measurement counts as used only if
      // the visitor finds it referenced by name in the protocol.
      int columnIndex = columns.IndexOfName(measurement.Name);

      if (columnIndex > -1 && columns[columnIndex].IsEnabled)
      {
        return true;
      }

      UsedMeasurementVisitor visitor = new UsedMeasurementVisitor(measurement.Protocol);
      return visitor.MeasurementIsUsed(measurement.Name);
    }

    public bool MeasurementIsUsedInPlot(Measurement measurement)
    {
      // Unlike MeasurementIsUsed, the data set columns are not consulted here; only references in
      // the protocol count.
      UsedMeasurementVisitor visitor = new UsedMeasurementVisitor(measurement.Protocol);
      return visitor.MeasurementIsUsed(measurement.Name);
    }

    public bool MeasurementIsValid(Measurement measurement)
    {
      DataColumnList columns = measurement.Protocol.Owner.DataSet.Columns;
      int columnIndex = columns.IndexOfName(measurement.Name);
      return (columnIndex > -1) && columns[columnIndex].IsEnabled;
    }

    public void MeasurementRenamed(Measurement source, string originalName)
    {
      // SingleOrDefault throws if two enabled columns match the old name under the measurement
      // name comparer. With no match, nothing is renamed.
      DataColumn destination = source.Protocol.Owner.DataSet.Columns.Where(c => c.IsEnabled && Measurement.NameComparer.Equals(originalName, c.Name)).SingleOrDefault();

      if (destination != null)
      {
        destination.Name = source.Name;
      }
    }

    public void DataSetChanged(WorklistEntry entry)
    {
      Dictionary<string, Dictionary<Scale, ScaleCoefficients>> coefficients = new Dictionary<string, Dictionary<Scale, ScaleCoefficients>>();
      bool haveTimeChannel = false;

      foreach (DataColumn column in entry.DataSet.Columns.Where(c => c.IsEnabled))
      {
        Measurement measurement = entry.Protocol.FindOrCreateMeasurement(column);

        // If the original measurement had a different range then will need to update any plots that use it.
        if (measurement.IsValid && measurement.IsUsed && (measurement.Range <= column.Range))
        {
          // Coefficients are saved only for valid, used measurements whose old range is no larger
          // than the new column range. Dictionary.Add throws if two enabled columns map to the
          // same measurement name.
          var scaleCoefficients = new Dictionary<Scale, ScaleCoefficients>();
          measurement.CopyCoefficientsTo(scaleCoefficients);
          coefficients.Add(measurement.Name, scaleCoefficients);
        }

        measurement.Update(column);

        // A time column counts only if its maximum value is positive. A time column with a maximum
        // of zero leads to SetGateRange(entry, false), so time-only gates are not reset.
        if (column.SourceType == SourceType.Time && column.MaximumValue > 0)
        {
          // Select a gate should be updated.
          haveTimeChannel = true;
        }
      }

      entry.Protocol.RemoveUnusedMeasurements();
      entry.Protocol.UpdateMeasurements();
      // The saved coefficients are applied only after unused measurements are removed and the rest
      // are updated, so they land on the final set of measurements.
      entry.Protocol.UpdateMeasurementCoeffs(coefficients);
      entry.Protocol.Compensation.Invalidate();
      SetGateRange(entry, haveTimeChannel);
      LinkedCompensation.CheckLink(entry);
    }
    
    private static void SetGateRange(WorklistEntry entry, bool needUpdateTimeRange = true)
    {
      // Not time-only gates
      if ((entry.Protocol.Version < 200 && entry.Protocol.IsAdapted && entry.Protocol.IsTimeAxisAdapted) || entry.Protocol.Version >= 200)
      {
        // Get all transformation plot sheet items from all the sheets in the currently active protocol for the current entry.
        foreach (SheetItem item in entry.Protocol.Sheets.AllNodes.Select(a => a.Item))
        {
          TransformationPlotSheetItem tItem = item as TransformationPlotSheetItem;

          if (tItem != null)
          {
            // Update Time-Only gates
            if (needUpdateTimeRange)
            {
              SetTimeGateVisitor visitor = new SetTimeGateVisitor(tItem);
              tItem.VisibleGates.VisitAll(visitor);
            }

            // The range visitor runs for every transformation plot, while the time-gate visitor
            // runs only when a time channel exists. The range visitor receives the negated flag in
            // its constructor.
            SetGateRangeVisitor rVisitor = new SetGateRangeVisitor(tItem, !needUpdateTimeRange);
            rVisitor.IsTimeLoaded = needUpdateTimeRange;
            tItem.VisibleGates.VisitAll(rVisitor);
          }
        }

        entry.Protocol.IsTimeGateLoaded = needUpdateTimeRange;
      }
    }

    public void ProtocolChanged(WorklistEntry entry)
    {
      Dictionary<string, Dictionary<Scale, ScaleCoefficients>> coefficients = new Dictionary<string, Dictionary<Scale, ScaleCoefficients>>();
      bool haveTimeChannel = false;
      // NaN means no used time measurement has been seen. In that case the time measurement keeps
      // whatever values Update gave it.
      double originalTimeRange = double.NaN, originalTimeStep = double.NaN;

      // Purposefully suspend the linked compensation updates until we have completed all measurement updates.
      using (LinkedCompensation.Suspend())
      {
        foreach (DataColumn column in entry.DataSet.Columns.Where(c => c.IsEnabled))
        {
          Measurement measurement = entry.Protocol.FindOrCreateMeasurement(column);

          // If the original measurement had a different range then will need to update any plots that use it.
          if (measurement.IsValid && measurement.IsUsed)
          {
            var scaleCoefficients = new Dictionary<Scale, ScaleCoefficients>();
            measurement.CopyCoefficientsTo(scaleCoefficients);

            if (column.SourceType != SourceType.Time)
            {
              coefficients.Add(measurement.Name, scaleCoefficients);
            }
            else
            {
              // Time measurements contribute no coefficients; only their original time range and
              // step are kept. For example, a used time measurement with OriginalTimeRange 1000
              // still has 1000 after Update.
              originalTimeRange = measurement.OriginalTimeRange;
              originalTimeStep = measurement.OriginalTimeStep;
            }
          }

          measurement.Update(column);

          if (column.SourceType == SourceType.Time && column.MaximumValue > 0)
          {
            // Select a gate should be updated.
            haveTimeChannel = true;
            measurement.OriginalTimeRange = double.IsNaN(originalTimeRange) ? measurement.OriginalTimeRange : originalTimeRange;
            measurement.OriginalTimeStep = double.IsNaN(originalTimeStep) ? measurement.OriginalTimeStep : originalTimeStep;
          }
        }

        // Parent references are updated only when the entry's owner has an owner of its own.
        if (entry.Owner.Owner != null)
        {
          entry.Protocol.UpdateParentReferences();
        }

        entry.Protocol.RemoveUnusedMeasurements();
        entry.Protocol.UpdateMeasurements();
        entry.Protocol.UpdateMeasurementCoeffs(coefficients);
        entry.Protocol.Compensation.Invalidate();
        SetGateRange(entry, haveTimeChannel);
      }
      
      // Runs after the suspension is disposed, so the link check sees the finished measurements
      // and compensation.
      LinkedCompensation.CheckLink(entry);
      // Restore previous linked compensation
      LinkedCompensation.Update(entry.Protocol.Compensation);
    }

    public void WorklistEntryChanged(WorklistEntry entry)
    {
      using (LinkedCompensation.Suspend())
      {
        if (entry.Owner.Owner != null)
        {
          entry.Protocol.UpdateParentReferences();
          entry.Protocol.RemoveUnusedMeasurements();
          entry.Protocol.UpdateMeasurements();
        }
        entry.Protocol.Compensation.Invalidate();
      }
      
      LinkedCompensation.CheckLink(entry);
      // Restore previous linked compensation
      LinkedCompensation.Update(entry.Protocol.Compensation);
    }

    /// <summary>
    /// The analysis application needs no work when an entry is loaded.
    /// </summary>
    public void WorklistEntryLoaded(string path, WorklistEntry entry, bool isImportOnly)
    {
    }

    public int GetMaximumWorklistCount(int level)
    {
      // Level 0 allows 400 entries and level 1 allows 32; any deeper level allows none.
      switch (level)
      {
        case 0:
          return 400;
        case 1:
          return 32;
        default:
          return 0;
      }
    }

    public int MaximumSheetCount
    {
      get
      {
        return _maximumSheetCount;
      }
    }

    private static DataColumn ColumnForMeasurement(Measurement source)
    {
      // Matching is on enabled columns only, and SingleOrDefault throws if more than one enabled
      // column has the measurement's name.
      return source.Protocol.Owner.DataSet.Columns.Where(col => col.IsEnabled && Measurement.NameComparer.Equals(col.Name, source.Name)).SingleOrDefault();
    }
  }
}
