/*
 * Adjusts the positives-only calculation by subtracting autofluorescence, scaled by the display
 * range, from every gate mean. Spilled means that drop below double.Epsilon are then treated as
 * zero.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Pane
{
  internal class PositivesOnlyWithAutofluorescenceCalculation : PositivesOnlyCalculation
  {
    #region Object Construction

    public PositivesOnlyWithAutofluorescenceCalculation(CompensationPresenter presenter)
      : base(presenter)
    {
    }

    #endregion

    #region Virtual Methods

    protected override double GetArithmeticMean(CompensationCalculation.CompensationStatistics compensationStatistics)
    {
      double mean = base.GetArithmeticMean(compensationStatistics);
      if (double.IsNaN(mean)) return mean;

      // The default value is used unless the parent has a compensation control child, in which
      // case the protocol's per-detector value applies.
      double fai = Constants.DefaultAutofluorescenceValue;
      if (ParentEntry.Children.FirstOrDefault(w => w.ComponentType == ComponentType.CompensationControl) != null)
      {
        string detector = Detectors[compensationStatistics.DetectorIndex];
        fai = ParentEntry.Protocol.Compensation.Autofluorescence[detector];
      }
      // For example, a mean of 500 with a value of 0.01 and a display range of 1000 becomes 500 -
      // 10 = 490. This applies to positive and spilled means alike.
      fai *= compensationStatistics.DisplayRange;
      mean -= fai;

      return mean;
    }

    protected override double ComputeRatio(double numerator, double denominator)
    {
      // A spilled mean pushed below double.Epsilon, including negative values, yields a spillover
      // of 0.
      if (numerator < double.Epsilon) numerator = 0;
      return base.ComputeRatio(numerator, denominator);
    }

    #endregion
  }
}
