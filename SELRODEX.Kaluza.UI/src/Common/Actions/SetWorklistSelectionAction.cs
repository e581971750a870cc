using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System.ComponentModel;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Represents an action that changes the IsSelected property of a worklist entry.
    /// </summary>
    [Serializable]
    public class SetWorklistSelectionAction : BaseAction
    {
        /// <summary>
        /// Not serialized, so a deserialized action always has this false and never coalesces.
        /// </summary>
        [NonSerialized]
        private bool AllowCoalesce;
        /// <summary>
        /// Initializes a new instance of the SetWorklistSelectionAction class.
        /// </summary>
        /// <param name="worklist">Worklist.</param>
        /// <param name="deselectEntries">Entries to deselect.</param>
        /// <param name="selectEntries">Entries to select.</param>
        public SetWorklistSelectionAction(Model.Worklist worklist, IEnumerable<WorklistEntry> deselectEntries, IEnumerable<WorklistEntry> selectEntries, bool allowCoalesce)
        {
            if (worklist == null)
            {
                throw new ArgumentNullException("worklist");
            }

            DeselectIndexes = new List<int>();
            SelectIndexes = new List<int>();

            // Indexes rather than entry references are stored, so the action stays valid after the
            // worklist entries are replaced, as long as the order is unchanged.
            for (int index = 0; index < worklist.Count; index++)
            {
                WorklistEntry entry = worklist[index];
                // Matching is by reference, so an equal but distinct entry object is not matched.
                bool deselect = deselectEntries != null && deselectEntries.ContainsReference(entry);
                bool select = selectEntries != null && selectEntries.ContainsReference(entry);

                // An entry listed both to deselect and to select counts only as a select, so
                // passing overlapping sets never leaves it deselected.
                if (deselect && !select && entry.IsSelected)
                {
                    DeselectIndexes.Add(index);
                }

                // Entries already in the target state are skipped, which lets IsChanged report
                // false when nothing would change.
                if (select && !entry.IsSelected)
                {
                    SelectIndexes.Add(index);
                }
            }

            // Set last; only the constructor taking a worklist can enable coalescing, and the
            // index constructor leaves it false.
            AllowCoalesce = allowCoalesce;
        }

        /// <summary>
        /// Initializes a new instance of the SetWorklistSelectionAction class.
        /// </summary>
        /// <param name="deselectIndexes">Worklist indexes of entries to deselect.</param>
        /// <param name="selectIndexes">Worklist indexes of entries to select.</param>
        public SetWorklistSelectionAction(IList<int> deselectIndexes, IList<int> selectIndexes)
        {
            // Null lists become empty lists, so Execute and IsChanged never need a null check.
            DeselectIndexes = deselectIndexes == null ? new List<int>() : deselectIndexes;
            SelectIndexes = selectIndexes == null ? new List<int>() : selectIndexes;
        }

        private IList<int> DeselectIndexes { get; set; }
        private IList<int> SelectIndexes { get; set; }

        /// <summary>
        /// Gets whether the action will change the selection state of any worklist entries.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Callers can test this to avoid recording an action that changes nothing.
                return DeselectIndexes.Count > 0 || SelectIndexes.Count > 0;
            }
        }

        /// <summary>
        /// Gets a textual summary of the action.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.Common_SetWorklistSelectionAction_Description; }
        }

        public override bool CanUndo
        {
            get { return false; }
        }

        /// <summary>
        /// Take the specified action and merge with this one if possible
        /// </summary>
        /// <returns>True if the action can be merged; false otherwise.</returns>
        public override bool Coalesce(IAction action)
        {
            // Coalescing is allowed at most once, since the flag is cleared whatever the result.
            bool result = AllowCoalesce && action as SetWorklistSelectionAction != null;
            AllowCoalesce = false;
            return result;
        }

        /// <summary>
        /// returns false because worklist selection change does not change worklist entry
        /// </summary>
        public override bool ModifiesWorklistEntry
        {
            get { return false; }
        }

        /// <summary>
        /// Implementation of the Execute methods
        /// </summary>
        /// <param name="model">The model on which the action shall carry out.</param>
        protected override void Execute(IModel model)
        {
            // Execute itself has no matching end call for this long operation.
            MouseUtilities.BeginLongOperation();

            AnalysisModel analysisModel = model as AnalysisModel;

            // Deselects run before selects; this order and the constructor's filtering agree, so
            // an index in both lists ends up selected.
            foreach (int entryIndex in DeselectIndexes)
            {
                // The model is assumed to be an AnalysisModel and every stored index is assumed to
                // still be in range.
                analysisModel.Worklist[entryIndex].IsSelected = false;
            }
            foreach (int entryIndex in SelectIndexes)
            {
                analysisModel.Worklist[entryIndex].IsSelected = true;
            }
        }
    }

}
