using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;
using System.Linq;
using CytoDriver = SELRODEX.Kaluza.CytometerDriver;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the StopCount of a protocol (or multiple protocols).
  /// </summary>
  [Serializable]
  public class SetStopCount : Core.BaseAction
  {
    /// <summary>
    /// Holds only the gate's name, which stays null when there is no stop gate. Execute resolves
    /// the name to a gate in each protocol.
    /// </summary>
    private String DesiredStopCountPopulation;
    private Int32 DesiredStopCount;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting StopCount.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="stopGate">Stop condition gate reference, or null if no gate.</param>
    /// <param name="stopCount">Desired number of events to be collected.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    /// <exception cref="System.ArgumentException">
    /// Thrown if stopGate reference is not related to the protocol.
    /// </exception>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// Thrown if stopCount is not a valid count.
    /// </exception>
    public SetStopCount(ProtocolSelection selection, Gate stopGate, Int32 stopCount)
      : base(selection)
    {
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      // The gate is validated only against the selection's single Protocol, not against every
      // protocol in the selection.
      if (stopGate != null)
      {
        if (!selection.Protocol.OwnsGate(stopGate))
        {
          throw new ArgumentException("Invalid gate reference. Stop gate must be defined in the acquisition protocol.",
                                      "stopGate");
        }

        DesiredStopCountPopulation = stopGate.Name;
      }

      // The count must be at least 1. Zero and negative counts throw, and the check runs after the
      // gate is validated.
      if (stopCount < 1)
      {
        throw new ArgumentOutOfRangeException("stopCount", "stop count must be greater than zero.");
      }

      DesiredStopCount = stopCount;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetStopCountActionDescription; }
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
      foreach (Protocol protocol in Selection.Protocols)
      {
        // The gate is looked up by name in each protocol's default data set, so protocols are
        // matched by name rather than by reference.
        Gate stopGateRef = LocateGate(protocol);

        // The stop gate and the count are always written together. When no gate name is stored,
        // the gate is cleared to null.
        protocol.AcquisitionSettings.StopGate = stopGateRef;
        protocol.AcquisitionSettings.StopCount = DesiredStopCount;
      }
    } // Execute

    /// <summary>
    /// Loads the gate by name from the given protocol.
    /// </summary>
    /// <param name="protocol">The protocol to load the gate from.</param>
    /// <returns>The loaded gate; or null if no gate.</returns>
    private Gate LocateGate(Protocol protocol)
    {
      // Both null and empty names mean "no gate".
      if (String.IsNullOrEmpty(DesiredStopCountPopulation))
      {
        return null;
      }

      return protocol.Gates.Find(protocol.DataSetRefs.Default, DesiredStopCountPopulation);
    } // LocateGate
  } // class SetStopCount
} // namespace
