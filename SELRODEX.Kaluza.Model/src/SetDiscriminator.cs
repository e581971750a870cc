using System;
using System.Linq;
using SELRODEX.Kaluza.Model.Properties;

using Core = SELRODEX.Kaluza.Core;
using CytoDriver = SELRODEX.Kaluza.CytometerDriver;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Change the Threshold (Discriminator) detector/value on a given set of AcquisitionProtocols.
  /// </summary>
  [Serializable]
  public class SetDiscriminator : Core.BaseAction
  {
    private int DiscriminatorDetectorID;
    private int DiscriminatorValue;
    private Boolean NewInteraction;
    // Public constructor.
    /// <summary>
    /// Change the settings for Discriminator on a given protocol
    /// </summary>
    /// <param name="selection">Selection set for the action</param>
    /// <param name="detectorId">The detector ID to use as a discriminator. (-1 if disabled)</param>
    /// <param name="discriminatorValue">Discriminator value (threshold).</param>
    /// <param name="newInteraction">Used for coalescing purposes, should a given action continue
    /// or command a new interaction.</param>
    /// <exception cref="System.ArgumentNullException">
    /// Thrown if the selection parameter is null.
    /// </exception>
    /// <exception cref="System.ArgumentException">
    /// Thrown if the detectorId parameter does not finds a corresponding detector in the Model.
    /// </exception>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// Thrown if the discriminatorValue is out of range.
    /// </exception>
    public SetDiscriminator(ProtocolSelection selection, int detectorId, int discriminatorValue, Boolean newInteraction)
      : base(selection)
    {
      // The base constructor has already run with this selection, so the null check rejects it
      // only after the base call.
      if (selection == null)
      {
        throw new ArgumentNullException("selection");
      }

      // Get the detector info. Check its min max.
      var detectorInfo = HardwareConfiguration.Current.Detectors.SingleOrDefault(d => d.ID == detectorId);

      if (detectorInfo == null)
      {
        throw new ArgumentException("detectorId does not match any available discriminators.", "detectorId");
      }

      // The level must lie within the detector's inclusive range. For example, with limits 0 to
      // 1000, both 0 and 1000 pass and 1001 throws.
      if (discriminatorValue < detectorInfo.MinimumDiscriminatorLevel)
      {
        throw new ArgumentOutOfRangeException("discriminatorValue", "discriminator value below minimum value.");
      }

      if (discriminatorValue > detectorInfo.MaximumDiscriminatorLevel)
      {
        throw new ArgumentOutOfRangeException("discriminatorValue", "discriminator value exceeds maximum value.");
      }

      // Only the ID is kept. Execute looks up the name again from the current hardware
      // configuration each time it runs.
      DiscriminatorDetectorID = detectorId;

      DiscriminatorValue  = discriminatorValue;
      NewInteraction      = newInteraction;
    }

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override string Description
    {
      get { return Properties.Resources.SetDiscriminatorActionDescription; }
    }

    /// <summary>
    /// Gets the selection for this action.
    /// </summary>
    public ProtocolSelection Selection
    {
      get { return (ProtocolSelection) base.Selection; }
    } // Selection

    /// <summary>
    /// Executes the action on the model.
    /// </summary>
    /// <param name="model">The model in which to perform the action.</param>
    protected override void Execute(Core.IModel model)
    {
      foreach (Protocol protocol in Selection.Protocols)
      {
        var acqSettings = protocol.AcquisitionSettings;
        // Single throws unless exactly one detector still has the stored ID. The stored ID becomes
        // the detector name that the acquisition settings hold.
        acqSettings.DiscriminatorDetectorName = HardwareConfiguration.Current.Detectors.Where(d => d.ID == DiscriminatorDetectorID).Select(d => d.Name).Single();
        protocol.AcquisitionSettings.DiscriminatorValue      = DiscriminatorValue;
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
      // Another SetDiscriminator merges into this one only if it does not start a new interaction
      // and covers an equal selection. Any other action type never merges.
      SetDiscriminator discAction = action as SetDiscriminator;
      return (discAction != null) && !discAction.NewInteraction && Selection.Equals(discAction.Selection);
    } // Coalesce
  } // class SetDiscriminator
} // namespace
