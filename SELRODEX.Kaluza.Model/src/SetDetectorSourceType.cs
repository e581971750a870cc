using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the detector source type.
  /// </summary>
  [Serializable]
  public class SetDetectorSourceType : Core.BaseAction
  {
    /// <summary>
    /// The source type is stored as given. Execute adjusts the measurement types to match it.
    /// </summary>
    Core.SourceType DesiredSourceType;

    /// <summary>
    /// Creates a new action for changing the detector source type.
    /// </summary>
    /// <param name="selection">
    /// Selection set for this action must be a DetectorSelection.
    /// </param>
    /// <param name="newSourceType">The new source type to set.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    public SetDetectorSourceType(DetectorSelection selection, Core.SourceType newSourceType)
      : base(selection)
    {
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      DesiredSourceType = newSourceType;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return Properties.Resources.SetDetectorSourceTypeActionDescription; }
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
      // Make sure we cleanup the old source type if necessary.
      foreach (Detector detector in Selection.Detectors)
      {
        // Leaving Scatter first turns any FSCHeight measurement into SSCHeight, before the new
        // type is applied.
        if (detector.SourceType == Core.SourceType.Scatter)
        {
          foreach (Measurement measurement in detector.Measurements)
          {
            if (measurement.MeasurementType == Core.SignalMeasurement.Height)
            {
              measurement.MeasurementType = Core.SignalMeasurement.Area;
            }
          }
        }

        // The type is set after the old Scatter cleanup and before the new Scatter setup. Going
        // from Scatter to Scatter therefore ends with every measurement as FSCHeight.
        detector.SourceType = DesiredSourceType;
        if (DesiredSourceType == Core.SourceType.Scatter)
        {
          // Every measurement on a Scatter detector becomes FSCHeight, overwriting whatever type
          // each one had before.
          foreach (Measurement measurement in detector.Measurements)
          {
            measurement.MeasurementType =  Core.SignalMeasurement.Height;
          }
        }
      }
    }
  } // SetDetectorSourceType class
} // namespace
