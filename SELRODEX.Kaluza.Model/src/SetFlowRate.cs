using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the flow rate of the cytometer.
  /// </summary>
  [Serializable]
  public class SetFlowRate : Core.BaseAction
  {
    /// <summary>
    /// The flow rate is stored as given, with no range check against the hardware.
    /// </summary>
    private FlowRate DesiredFlowRate;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting flow rate.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="desiredRate">Desired flow rate for the selection.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    public SetFlowRate(ProtocolSelection selection, FlowRate desiredRate)
      : base(selection)
    {
      // Null is rejected here, after the base constructor has already received the selection.
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      DesiredFlowRate = desiredRate;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return(Properties.Resources.SetFlowRateActionDescription); }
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
      // Every protocol in the selection receives the same flow rate. An empty selection changes
      // nothing.
      foreach (Protocol protocol in Selection.Protocols)
      {
        protocol.AcquisitionSettings.FlowRate = DesiredFlowRate;
      }
    } // Execute
  } // class SetFlowRate
} // namespace
