using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;
using CytoDriver = SELRODEX.Kaluza.CytometerDriver;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the StopTime of a protocol (or multiple protocols).
  /// </summary>
  [Serializable]
  public class SetStopTime : Core.BaseAction
  {
    private TimeSpan DesiredTimeLimit;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting StopTime.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="desiredTimeLimit">Desired stoptime for the acquisition.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// Thrown if stoptime is less then (1) second or greater then supported range.
    /// </exception>
    public SetStopTime(ProtocolSelection selection, TimeSpan desiredTimeLimit)
      : base(selection)
    {
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }
      
      // The time must be at least 1 second. For example, 0.5 s throws and 1 s passes.
      if(desiredTimeLimit.TotalSeconds < 1)
      {
        throw new ArgumentOutOfRangeException("desiredTimeLimit", "requested time limit is too short.");
      }
      // The upper limit comes from the current hardware configuration and is inclusive. For
      // example, a time equal to the maximum passes.
      if (desiredTimeLimit.TotalSeconds > HardwareConfiguration.Current.MaximumAcquisitionDuration.TotalSeconds)
      {
        throw new ArgumentOutOfRangeException("desiredTimeLimit", "requested time limit is too long.");
      }

      DesiredTimeLimit = desiredTimeLimit;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetStopTimeActionDescription; }
    }

    /// <summary>
    /// Gets the selection for this action.
    /// </summary>
    public ProtocolSelection Selection
    {
      get { return (ProtocolSelection)base.Selection; }
    } // Selection

    /// <summary>
    /// Executes the action on the model.
    /// </summary>
    /// <param name="model">The model in which to perform the action.</param>
    protected override void Execute(Core.IModel model)
    {
      // Every protocol in the selection receives the same stop time.
      foreach (Protocol protocol in Selection.Protocols)
      {
        protocol.AcquisitionSettings.StopTime = DesiredTimeLimit;
      }
    } // Execute
  } // class SetStopTime
} // namespace
