/*
 * Builds the spillover matrix from single-stained positive controls only. For each control, a gate
 * named for the detector's own pair gives the positive mean, and a gate per other detector gives
 * the mean that spilled into it. Each spillover value is that spilled mean over the positive mean.
 * SetupSpillover first resizes the statistics lists to the detector count and then runs the base
 * setup, which feeds the column and cell setup methods. Statistics results arrive later through
 * SaveCompensationStatisticsValues, matched by Id. CalculateSpilloverColumn then fills only the
 * matrix cells that are still NaN.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Pane
{
  // ReSharper disable once ClassTooBig
  internal class PositivesOnlyCalculation : PositiveCompensationCalculation
  {
    #region Fields

    /// <summary>
    /// This is a "parallel" list to the detectors.
    /// </summary>
    private readonly List<CompensationStatistics> PositiveSpilloverStatistics;

    /// <summary>
    /// This is a 2D matrix, "parallel" to the detectors.
    /// </summary>
    private readonly List<List<CompensationStatistics>> NegativeSpilloverStatistics;

    private static readonly string SpilloverGateNameFormat = Resources.Autocompensation_GateNameFormat;

    #endregion

    #region Object Construction

    public PositivesOnlyCalculation(CompensationPresenter presenter)
      : base(presenter)
    {
      PositiveSpilloverStatistics = new List<CompensationStatistics>();
      NegativeSpilloverStatistics = new List<List<CompensationStatistics>>();
    }

    #endregion

    #region Virtual Methods

    protected override double[,] SetupSpillover(Dictionary<int, EntryToAnalysisPair> controls)
    {
      bool isDirty = false;
      int detectorCount = Detectors.Count;
      // Grows both lists to the detector count. Each new entry is created with the detector index
      // it covers, so later lookups by index line up.
      for (int i = PositiveSpilloverStatistics.Count; i < detectorCount; i++)
      {
        PositiveSpilloverStatistics.Add(new CompensationStatistics(i));
        NegativeSpilloverStatistics.Add(new List<CompensationStatistics>());
        isDirty = true;
      }
      // Shrinks from the end, disposing a row's engine statistics before removing it so no
      // engine-side statistics are left behind.
      while (PositiveSpilloverStatistics.Count > detectorCount)
      {
        int lastIndex = PositiveSpilloverStatistics.Count - 1;
        DisposeSpilloverStatistics(lastIndex);
        PositiveSpilloverStatistics.RemoveAt(lastIndex);
        NegativeSpilloverStatistics.RemoveAt(lastIndex);
        isDirty = true;
      }

      // Inner rows are only resized when the outer size changed. New rows start empty, so they are
      // filled here to the full detector count.
      if (isDirty)
      {
        for (int i = 0; i < NegativeSpilloverStatistics.Count; i++)
        {
          for (int j = NegativeSpilloverStatistics[i].Count; j < detectorCount; j++)
          {
            NegativeSpilloverStatistics[i].Add(new CompensationStatistics(j));
          }
          while (NegativeSpilloverStatistics[i].Count > detectorCount)
          {
            int lastIndex = NegativeSpilloverStatistics[i].Count - 1;
            DisposeSpilloverStatistics(i, lastIndex);
            NegativeSpilloverStatistics[i].RemoveAt(lastIndex);
          }
        }
      }

      // Resizing happens before the base call, so per-column overrides that index these lists by
      // detector see lists matching Detectors.Count.
      return base.SetupSpillover(controls);
    }

    protected override void SetupSpilloverColumnInner(int positiveIndex, Measurement positiveMeasurement, double[,] newSpillover, Dictionary<int, EntryToAnalysisPair> controls)
    {
      base.SetupSpilloverColumnInner(positiveIndex, positiveMeasurement, newSpillover, controls);

      // The positive gate is the pair gate whose two detectors are the same, for example the gate
      // named from "FL1" and "FL1".
      string positiveGateName = GetSpilloverGateName(positiveIndex);
      // The data set is located by the position of the control's entry among the parent's
      // children, and the gate is searched within that data set.
      var positiveDataSetRef = ParentEntry.Protocol.DataSetRefs.Find(ParentEntry.Children.IndexOf(controls[positiveIndex].First));
      Gate positiveGate = ParentEntry.Protocol.Gates.Find(positiveDataSetRef, positiveGateName);

      // A missing gate and an invalid gate are both treated as errors. On error the column falls
      // back to its default and its statistics are released.
      KaluzaMessage notification = positiveGate == null ? PaneMessages.GateNotFoundMessage(positiveGateName) : positiveGate.IsValid;
      if (notification != null)
      {
        Presenter.AddErrorMessage(notification, -1);
        DisposeSpilloverStatistics(positiveIndex);
        CompensationCalculation.SetupSpilloverColumnDefault(positiveIndex, newSpillover);
      }
      else
      {
        Debug.Assert(positiveGate.EngineID != null, "positiveGate.EngineID != null");
        IComputeEngineStatistics positiveStatistics = SetupCompensationStatistics(PositiveSpilloverStatistics[positiveIndex], controls[positiveIndex].Second, positiveGate.EngineID.Value, positiveMeasurement);
        // Only the arithmetic mean is requested; CalculateSpilloverColumn later reads it through
        // GetArithmeticMean.
        positiveStatistics.ComputeArithmeticMean = true;

        for (int detectorIndex = 0; detectorIndex < Detectors.Count; detectorIndex++)
        {
          SetupSpilloverCell(positiveIndex, detectorIndex, newSpillover, controls[positiveIndex]);
        }
      }
    }

    private void SetupSpilloverCell(int positiveIndex, int detectorIndex, double[,] newSpillover, EntryToAnalysisPair control)
    {
      // The diagonal is fixed at 1.0 and needs no gate. Because it is not NaN,
      // CalculateSpilloverCell skips it.
      if (detectorIndex == positiveIndex)
      {
        newSpillover[positiveIndex, detectorIndex] = 1.0;
      }
      else
      {
        string spilloverGateName = GetSpilloverGateName(positiveIndex, detectorIndex);
        var dataSetRef = ParentEntry.Protocol.DataSetRefs.Find(ParentEntry.Children.IndexOf(control.First));
        Gate spilloverGate = ParentEntry.Protocol.Gates.Find(dataSetRef, spilloverGateName);

        string detector = Detectors[detectorIndex];
        Measurement negativeMeasurement = CompensationCalculation.GetCorrespondingMeasurement(detector, control.First.Protocol);

        // Errors are checked in order: missing gate, then a detector with no measurement in the
        // control's protocol, then an invalid gate. Any of them sets the cell to 0.0.
        KaluzaMessage notification = spilloverGate == null ? PaneMessages.GateNotFoundMessage(spilloverGateName) : negativeMeasurement == null ? PaneMessages.InvalidParameterMessage(detector, Detectors[positiveIndex]) : spilloverGate.IsValid;
        if (notification != null)
        {
          Presenter.AddErrorMessage(notification, -1);
          DisposeSpilloverStatistics(positiveIndex, detectorIndex);
          newSpillover[positiveIndex, detectorIndex] = 0.0;
        }
        else
        {
          // On success the cell is left unchanged here. Its value is computed later, when the
          // negative statistics have returned.
          Debug.Assert(spilloverGate.EngineID != null, "spilloverGate.EngineID != null");
          IComputeEngineStatistics negativeStatistics = SetupCompensationStatistics(NegativeSpilloverStatistics[positiveIndex][detectorIndex], control.Second, spilloverGate.EngineID.Value, negativeMeasurement);
          negativeStatistics.ComputeArithmeticMean = true;
        }
      }
    }

    private string GetSpilloverGateName(int positiveIndex)
    {
      return GetSpilloverGateName(positiveIndex, positiveIndex);
    }

    private string GetSpilloverGateName(int positiveIndex, int detectorIndex)
    {
      // The format takes the positive detector as argument 0 and the spilled-into detector as
      // argument 1.
      return string.Format(CultureInfo.CurrentCulture, SpilloverGateNameFormat, Detectors[positiveIndex], Detectors[detectorIndex]);
    }

    protected override void CalculateSpilloverColumn(int positiveIndex, double[,] newSpillover)
    {
      // A column with no NaN cell is already settled, for example by an earlier error or by
      // default setup, so it is not recomputed.
      if (!ShouldCalculateColumn(positiveIndex, newSpillover)) return;
      // Null Values means no result has been stored for the positive gate, either because it was
      // never set up or because it has not returned yet.
      if (PositiveSpilloverStatistics[positiveIndex].Values == null)
      {
        CompensationCalculation.SetupSpilloverColumnDefault(positiveIndex, newSpillover);
        return;
      }

      double positiveMean = GetArithmeticMean(PositiveSpilloverStatistics[positiveIndex]);
      if (double.IsNaN(positiveMean))
      {
        Presenter.AddErrorMessage(PaneMessages.NoEventsInGateMessage(GetSpilloverGateName(positiveIndex)), -2);
        CompensationCalculation.SetupSpilloverColumnDefault(positiveIndex, newSpillover);
        return;
      }
      
      // A zero positive mean would make every ratio in the column divide by zero, so the column
      // falls back to its default instead.
      if (DoubleUtilities.IsZero(positiveMean))
      {
        Presenter.AddErrorMessage(PaneMessages.MeanZeroMessage(GetSpilloverGateName(positiveIndex)), -2);
        CompensationCalculation.SetupSpilloverColumnDefault(positiveIndex, newSpillover);
        return;
      }

      for (int detectorIndex = 0; detectorIndex < Detectors.Count; detectorIndex++)
      {
        CalculateSpilloverCell(positiveIndex, detectorIndex, newSpillover, positiveMean);
      }
    }

    /// <summary>
    /// Returns true as soon as any cell in the row for this positive index is still NaN.
    /// </summary>
    private bool ShouldCalculateColumn(int positiveIndex, double[,] newSpillover)
    {
      for (int detectorIndex = 0; detectorIndex < Detectors.Count; detectorIndex++)
      {
        if (double.IsNaN(newSpillover[positiveIndex, detectorIndex])) return true;
      }
      return false;
    }

    private void CalculateSpilloverCell(int positiveIndex, int detectorIndex, double[,] newSpillover, double positiveMean)
    {
      // Only NaN cells are filled. Cells already set to 1.0 or 0.0 during setup keep their value.
      if (!double.IsNaN(newSpillover[positiveIndex, detectorIndex])) return;
      if (NegativeSpilloverStatistics[positiveIndex][detectorIndex].Values == null)
      {
        newSpillover[positiveIndex, detectorIndex] = 0.0;
        return;
      }

      string spilloverGateName = GetSpilloverGateName(positiveIndex, detectorIndex);
      KaluzaMessage problem = PaneMessages.NoEventsInGateMessage(spilloverGateName);
      double negativeMean = GetArithmeticMean(NegativeSpilloverStatistics[positiveIndex][detectorIndex]);
      if (double.IsNaN(negativeMean))
      {
        Presenter.AddErrorMessage(problem, -2);
        newSpillover[positiveIndex, detectorIndex] = 0.0;
        return;
      }
      
      problem = PaneMessages.OutOfRangeMessage(spilloverGateName);
      // For example, a spilled mean of 30 over a positive mean of 600 gives a spillover of 0.05. A
      // value that CheckSpilloverValid rejects is reported and stored as 0.0.
      double spillover = ComputeRatio(negativeMean, positiveMean);
      if (CompensationPresenter.CheckSpilloverValid(spillover) == InputState.Error)
      {
        Presenter.AddErrorMessage(problem, -2);
        newSpillover[positiveIndex, detectorIndex] = 0.0;
        return;
      }

      newSpillover[positiveIndex, detectorIndex] = spillover;
    }

    protected override void RefreshSpilloverData(int positiveIndex)
    {
      // Requests fresh values for the positive statistics and every negative statistics of one
      // control. A null statistics result is skipped.
      IComputeEngineAnalysis compensator = GetDetectorAnalysis(positiveIndex);
      IComputeEngineStatistics statistics = GetCompensationStatistics(compensator, PositiveSpilloverStatistics[positiveIndex]);
      if (statistics != null)
      {
        statistics.GetDataAsync();
      }
      foreach (CompensationStatistics ns in NegativeSpilloverStatistics[positiveIndex])
      {
        statistics = GetCompensationStatistics(compensator, ns);
        if (statistics != null)
        {
          statistics.GetDataAsync();
        }
      }
    }

    protected override bool SaveCompensationStatisticsValues(IComputeEngineStatistics statistics, IComputeEngineStatisticsValues values)
    {
      // Matches by Id, checking the positive list first and then each negative row. True means the
      // values were stored here, and anything unmatched goes to the base class.
      int idx = PositiveSpilloverStatistics.FindIndex(s => s.Id == statistics.Id);
      if (idx >= 0)
      {
        PositiveSpilloverStatistics[idx].Values = values;
        return true;
      }

      foreach (var list in NegativeSpilloverStatistics)
      {
        idx = list.FindIndex(s => s.Id == statistics.Id);
        if (idx >= 0)
        {
          list[idx].Values = values;
          return true;
        }
      }

      return base.SaveCompensationStatisticsValues(statistics, values);
    }

    protected override bool IsCompensationStatistics(IComputeEngineStatistics statistics)
    {
      if (PositiveSpilloverStatistics.FindIndex(s => s.Id == statistics.Id) >= 0) return true;
      if (NegativeSpilloverStatistics.Any(list => list.FindIndex(s => s.Id == statistics.Id) >= 0)) return true;
      return base.IsCompensationStatistics(statistics);
    }

    /// <summary>
    /// Releases the positive statistics and the whole negative row for one control through that
    /// control's detector analysis.
    /// </summary>
    protected override void DisposeSpilloverStatistics(int positiveIndex)
    {
      IComputeEngineAnalysis compensator = GetDetectorAnalysis(positiveIndex);
      DisposeCompensationStatistics(compensator, PositiveSpilloverStatistics[positiveIndex]);
      foreach (CompensationStatistics negativeStatistics in NegativeSpilloverStatistics[positiveIndex])
      {
        DisposeCompensationStatistics(compensator, negativeStatistics);
      }
    }

    /// <summary>
    /// Releases only a single cell's statistics, used when one spillover gate fails while the rest
    /// of the column stays valid.
    /// </summary>
    private void DisposeSpilloverStatistics(int positiveIndex, int detectorIndex)
    {
      IComputeEngineAnalysis compensator = GetDetectorAnalysis(positiveIndex);
      DisposeCompensationStatistics(compensator, NegativeSpilloverStatistics[positiveIndex][detectorIndex]);
    }

    // ReSharper disable once VirtualMemberNeverOverridden.Global
    protected virtual double GetArithmeticMean(CompensationStatistics compensationStatistics)
    {
      // Callers check that Values is not null before calling. This is an overridable hook for
      // adjusting the mean.
      return compensationStatistics.Values.ArithmeticMean;
    }

    // ReSharper disable once VirtualMemberNeverOverridden.Global
    protected virtual double ComputeRatio(double numerator, double denominator)
    {
      // Overridable hook; a zero denominator is excluded by CalculateSpilloverColumn before any
      // call.
      return numerator / denominator;
    }
    #endregion
  }
}
