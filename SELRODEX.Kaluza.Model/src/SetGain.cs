using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the gain of a detector (or multiple detectors).
  /// </summary>
  [Serializable]
  public class SetGain : Core.BaseAction
  {
    private decimal DesiredGain;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting gain.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="gain">Desired gain for the selection.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    /// <exception cref="System.ArgumentException">
    /// Thrown if the gain is not supported by a selected detector.
    /// </exception>
    public SetGain(DetectorSelection selection, decimal gain)
      : base(selection)
    {
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      // The gain must be supported by every selected detector. One unsupported detector rejects
      // the whole action before anything is stored.
      foreach (Detector detector in selection.Detectors)
      {
        // Detectors are matched to the hardware entries by name, using the detector's own name
        // comparer. Single throws if no entry, or more than one entry, matches.
        CytometerDriver.DetectorInformation detInfo =
          HardwareConfiguration.Current.Detectors.Single(info =>
            Detector.NameComparer.Equals(info.Name, detector.Name));
        // Gains come from a discrete supported list, so values inside a range can still fail.
        // Decimal equality ignores trailing zeros, so 2.0 matches 2.
        if (!detInfo.SupportedGains.Contains(gain))
        {
          throw new ArgumentException(Core.Invariant.Format("Gain of {0} is not supported by detector {1}.", gain, detector.Name), "gain");
        }
      }
      DesiredGain = gain;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetGainActionDescription; }
    }

    /// <summary>
    /// Gets the selection for this action.
    /// </summary>
    public DetectorSelection Selection
    {
      get { return (DetectorSelection)base.Selection; }
    } // Selection

    /// <summary>
    /// Executes the action on the model.
    /// </summary>
    /// <param name="model">The model in which to perform the action.</param>
    protected override void Execute(Core.IModel model)
    {
      // Every selected detector receives the same gain.
      foreach (Detector detector in Selection.Detectors)
      {
        detector.Gain = DesiredGain;
      }
    } // Execute
  } // class SetGain
} // namespace
