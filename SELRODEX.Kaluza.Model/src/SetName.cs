using System;
using SELRODEX.Kaluza.Model.Properties;
using Core = SELRODEX.Kaluza.Core;


namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Action representing changing the name of a <see cref="Detector"/> or a <see cref="Measurement"/>.
  /// </summary>
  [Serializable]
  public class SetName : Core.BaseAction
  {
    /// <summary>
    /// Holds the description chosen by whichever constructor ran, so a detector rename and a
    /// measurement rename read differently.
    /// </summary>
    private String _Description;
    private String DesiredName;

    // Public constructor.
    /// <summary>
    /// Creates a new action for setting the detector name.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="newName">The new name for the detector.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    /// <exception cref="System.ArgumentException">
    /// Thrown if the selection is a multiple selection.
    /// </exception>
    public SetName(DetectorSelection selection, String newName)
      : base(selection)
    {
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }
      // A single name given to several detectors would produce duplicates, so only a single
      // selection is accepted.
      if (selection.IsMultipleSelection)
      {
        throw new ArgumentException("Multiple detectors cannot be configured with the same name.");
      }

      _Description = Properties.Resources.SetDetectorNameActionDescription;
      // The name is not checked for null, emptiness or clashes with other names.
      DesiredName = newName;
    } // SetName constructor

    /// <summary>
    /// Creates a new action for setting the measurement name.
    /// </summary>
    /// <param name="selection">Selection set for this action.</param>
    /// <param name="newName">The new name for the measurement.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    /// <exception cref="System.ArgumentException">
    /// Thrown if the selection is a multiple selection.
    /// </exception>
    public SetName(MeasurementSelection selection, String newName)
      : base(selection)
    {
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }
      // The same single-selection rule applies to measurements.
      if (selection.IsMultipleSelection)
      {
        throw new ArgumentException("Multiple measurements cannot be configured with the same name.");
      }

      _Description = Properties.Resources.SetNameActionDescription;
      DesiredName = newName;
    } // SetName constructor

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      get { return _Description; }
    }

    /// <summary>
    /// Gets the selection for this action.
    /// </summary>
    public MeasurementSelection MeasurementSelection
    {
      // This is null when the action was built with a detector selection.
      get { return Selection as MeasurementSelection;}
    } // MeasurementSelection

    /// <summary>
    /// Gets the selection for this action.
    /// </summary>
    public DetectorSelection DetectorSelection
    {
      // This is null when the action was built with a measurement selection.
      get { return Selection as DetectorSelection; }
    } // DetectorSelection

    /// <summary>
    /// Executes the action on the model.
    /// </summary>
    /// <param name="model">The model in which to perform the action.</param>
    protected override void Execute(Core.IModel model)
    {
      // Detector selection is checked first and returns early. A selection of neither type leaves
      // Execute with nothing to do.
      if (DetectorSelection != null)
      {
        DetectorSelection.Detector.Name = DesiredName;
        return;
      }

      if (MeasurementSelection != null)
      {
        MeasurementSelection.Measurement.Name = DesiredName;
      }
    }
  } // SetName class
} // namespace
