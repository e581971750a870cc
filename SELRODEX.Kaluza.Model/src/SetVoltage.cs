using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the voltage of a detector (or multiple detectors).
  /// </summary>
  [Serializable]
  public class SetVoltage : Core.BaseAction
  {
    private Int32 DesiredVoltage;
    private Boolean NewInteraction;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting voltage.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="voltage">Desired voltage for the selection.</param>
    /// <param name="newInteraction">Used for optimization, signals a new interaction.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// Thrown if the voltage is outside the supported range of a selected detector.
    /// </exception>
    public SetVoltage(DetectorSelection selection, Int32 voltage, Boolean newInteraction)
      : base(selection)
    {
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      // The voltage must lie within every selected detector's range. One detector out of range
      // rejects the whole action before anything is stored.
      foreach (Detector detector in selection.Detectors)
      {
        // Detectors are matched to the hardware entries by name. Single throws if no entry, or
        // more than one entry, matches.
        CytometerDriver.DetectorInformation detInfo =
          HardwareConfiguration.Current.Detectors.Single(config =>
            Detector.NameComparer.Equals(config.Name, detector.Name));
        // Both limits are inclusive. For example, with limits 0 to 1000, a voltage of 1000 passes
        // and 1001 throws.
        if (voltage < detInfo.MinimumVoltage || voltage > detInfo.MaximumVoltage)
        {
          throw new ArgumentOutOfRangeException("voltage", Core.Invariant.Format("Voltage is outside supported range of detector {0}.", detector.Name));
        }
      }
      DesiredVoltage = voltage;
      NewInteraction = newInteraction;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetVoltageActionDescription; }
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
      // Every selected detector receives the same voltage.
      foreach (Detector detector in Selection.Detectors)
      {
        detector.Voltage = DesiredVoltage;
      }
    } // Execute

    /// <summary>
    /// Used to determine if multiple grouped commands should be an action or continue
    /// the current interaction.
    /// </summary>
    /// <param name="action">The action to consider for coalescing.</param>
    /// <returns>true if the given item is coalesced; false otherwise.</returns>
    public override Boolean Coalesce(Core.IAction action)
    {
      // Another SetVoltage merges into this one only if it continues the current interaction and
      // covers an equal selection.
      SetVoltage voltageAction = action as SetVoltage;
      return (voltageAction != null) && !voltageAction.NewInteraction && Selection.Equals(voltageAction.Selection);
    } // Coalesce
  } // class SetVoltage
} // namespace
