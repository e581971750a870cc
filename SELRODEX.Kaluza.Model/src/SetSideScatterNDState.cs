using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;
using CytoDriver = SELRODEX.Kaluza.CytometerDriver;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the side scatter ND filter state of a protocol (or multiple protocols).
  /// </summary>
  [Serializable]
  public class SetSideScatterNDState : Core.BaseAction
  {
    /// <summary>
    /// true means the neutral density filter is on and false means it is off.
    /// </summary>
    private Boolean DesiredNDFilterState;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting the ND Filter state for a given protocol.
    /// </summary>
    /// <param name="selection">The selection set for the protocol.</param>
    /// <param name="desiredState">The desired ND Filter State in the form of (On = true, Off = false)</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    public SetSideScatterNDState(ProtocolSelection selection, Boolean desiredState)
      : base(selection)
    {
      // Null is rejected here, after the base constructor has already received the selection.
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      DesiredNDFilterState = desiredState;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetSideScatterNDStateActionDescription; }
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
      // Every protocol in the selection receives the same filter state. An empty selection changes
      // nothing.
      foreach (Protocol protocol in Selection.Protocols)
      {
        protocol.AcquisitionSettings.IsSideScatterNeutralDensityEnabled = DesiredNDFilterState;
      }
    } // Execute
  } // class SetSideScatterNDState
} // namespace
