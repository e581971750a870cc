using System;
using System.Collections.Generic;
using System.Linq;
using Core = SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;
using System.Diagnostics.CodeAnalysis;
using SELRODEX.Kaluza.Entities;
using System.Globalization;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Represents a user action to remove the linked protocol for each worklist entry.
  /// </summary>
  [Serializable]
  public class UnlinkProtocolsAction : Core.BaseAction
  {
    #region Fields

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
      Justification = "Will be looked at in the future.")]
    private string UnlinkedLocations;
      // ; used to display descriptions of what the action did

    #endregion Fields

    /// <summary>
    /// Constructor of the action.
    /// </summary>
    /// <param name="selection">The selection containing the worklist entries with links that are to be removed.</param>
    /// <exception cref="System.ArgumentException">Thrown if the supplied selection is null.</exception>
    public UnlinkProtocolsAction(WorklistModelSelection selection)
      : base(selection)
    {
      // A null selection throws ArgumentException here, not ArgumentNullException.
      if (selection == null)
      {
        throw new ArgumentException("Selection may not be null", "selection");
      }

      UnlinkedLocations = "";
      // The list is copied so that its count stays fixed while the separators are placed.
      List<WorklistEntry> entriesToUnlink = selection.Entries.ToList();

      for (int i = 0; i < entriesToUnlink.Count; i++)
      {
        UnlinkedLocations += entriesToUnlink[i].Location;
        // A separator goes between items only. For example, locations A1 and B2 give "A1, B2", and
        // an empty selection leaves the text empty.
        if (i < entriesToUnlink.Count - 1)
        {
          UnlinkedLocations += ", ";
        }
      }
    }

    #region Accessors

    /// <summary>
    /// Gets a value indicating whether the action can be undone.
    /// </summary>
    public override bool CanUndo
    {
      get { return true; }
    } // CanUndo

    /// <summary>
    /// Gets the simple english description of the action.
    /// </summary>
    public override String Description
    {
      // The locations are inserted into the resource text using the current culture.
      get { return string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnlinkProtocolsActionDescription, UnlinkedLocations); }
    }

    /// <summary>
    /// Will always return false, as this action does not modify the workpad.
    /// </summary>
    public override bool ModifiesWorklistEntry
    {
      get { return false; }
    } // ModifiesWorklistEntry

    /// <summary>
    /// Returns the (strongly typecast), specialized selection object for this action.
    /// </summary>
    public WorklistModelSelection Selection
    {
      get { return (WorklistModelSelection)base.Selection; }
    } // Selection

    #endregion Accessors

    #region Core logic

    /// <summary>
    /// Executes the action on the model.
    /// </summary>
    /// <param name="model">The model in which to perform the action.</param>
    protected override void Execute(Core.IModel model)
    {
      List<WorklistEntry> entries = Selection.Entries.ToList();

      // The loop runs backwards over a copied list of the selected entries.
      for (int i = entries.Count - 1; i >= 0; i--)
      {
        if (Selection.Analysis.Worklist.Any(we => we != entries[i] && String.Equals(we.Protocol.LinkIdentifier, we.Protocol.LinkIdentifier)))
        {
          // Passing null to LinkProtocolTo removes the protocol's link.
          entries[i].Protocol.LinkProtocolTo(null);
        }
      }
    } // Execute
    #endregion Core logic
  } // class UnlinkProtocolsAction
} // namespace
