using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the particle size of the cytometer.
  /// </summary>
  [Serializable]
  public class SetParticleSize : Core.BaseAction
  {
    /// <summary>
    /// The particle size is stored as given. Unlike gain or voltage, it is not checked against the
    /// detector limits.
    /// </summary>
    private ParticleSize DesiredParticleSize;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting particle size.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="desiredParticleSize">Desired particle size for the selection.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    public SetParticleSize(ProtocolSelection selection, ParticleSize desiredParticleSize)
      : base(selection)
    {
      // Null is rejected here, after the base constructor has already received the selection.
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      DesiredParticleSize = desiredParticleSize;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetParticleSizeActionDescription; }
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
      // Every protocol in the selection receives the same particle size. An empty selection
      // changes nothing.
      foreach (Protocol protocol in Selection.Protocols)
      {
        protocol.AcquisitionSettings.ParticleSize = DesiredParticleSize;
      }
    } // Execute
  } // class SetParticleSize
} // namespace
