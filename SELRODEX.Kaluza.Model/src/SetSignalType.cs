using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the measurement signal type of a set of <see cref="Measurement"/>.
  /// </summary>
  [Serializable]
  public class SetSignalType : Core.BaseAction
  {
    /// <summary>
    /// The signal type is stored as given, without regard to each measurement's detector source
    /// type.
    /// </summary>
    Core.SignalMeasurement DesiredMeasurementType;

    /// <summary>
    /// Creates a new action for changing the measurement signal type.
    /// </summary>
    /// <param name="selection">
    /// Selection set for this action must be a MeasurementSelection.
    /// </param>
    /// <param name="desiredSignal">The desired measurement.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    public SetSignalType(MeasurementSelection selection, 
      Core.SignalMeasurement desiredSignal)
      : base(selection)
    {
      // Null is rejected here, after the base constructor has already received the selection.
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      DesiredMeasurementType = desiredSignal;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetSignalTypeActionDescription; }
    }

    /// <summary>
    /// Gets the selection for this action.
    /// </summary>
    public MeasurementSelection Selection
    {
      get { return (MeasurementSelection)base.Selection; }
    } // Selection

    /// <summary>
    /// Executes the action on the model.
    /// </summary>
    /// <param name="model">The model in which to perform the action.</param>
    protected override void Execute(Core.IModel model)
    {
      // Every measurement in the selection receives the same signal type.
      foreach (Measurement measurement in Selection.Measurements)
      {
        measurement.MeasurementType = DesiredMeasurementType;
      }
    }
  } // SetSignalType class
} // namespace
