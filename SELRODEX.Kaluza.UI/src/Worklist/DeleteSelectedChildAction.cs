using System;
using System.Collections.Generic;
using System.Globalization;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Undoable action that removes one row from the single selected composite or compensation
    /// entry, or the whole entry when that row is its last.
    /// </summary>
    [Serializable]
    public class DeleteSelectedChildAction : BaseAction
    {
        ContainerType ContainerType;
        int ChildIndex;

        /// <summary>
        /// Set only while the action executes, so it does not survive serialization and reads false
        /// until then.
        /// </summary>
        [NonSerialized]
        bool _ModifiesWorklistEntry;

        public static void Execute(AnalysisModel model, int childIndex)
        {
            #region Validate Args
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            // their must be a single selection
            if (!model.AreSelectionAndChildIndexValid(childIndex))
            {
                throw new InvalidOperationException();
            }
            #endregion

            // the single selected entry
            WorklistEntry selectedEntry = model.Worklist[model.Worklist.SelectedEntryIndex];

            // build the action and pass to the framework to execute
            model.Execute(new DeleteSelectedChildAction(new WorklistModelSelection(selectedEntry), childIndex));
        }

        private DeleteSelectedChildAction(WorklistModelSelection selection, int childIndex)
            : base(selection)
        {
            // The container type is copied at build time so the description stays right even after
            // the entry is deleted.
            ContainerType = selection.Entry.ContainerType;
            ChildIndex = childIndex;
        }

        #region BaseAction
        public override string Description
        {
            // consistent with the acq software, we'll at least specify if we're deleting a row from a composite or compensation
            get { return string.Format(CultureInfo.CurrentCulture, Resources.Worklist_ActionDescription_DeleteSelectedChild, ContainerType.Description()); }
        }

        public override bool ModifiesWorklistEntry
        {
            get { return _ModifiesWorklistEntry; }
        }
        #endregion BaseAction

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)(base.Selection); }
        }

        protected override void Execute(IModel model)
        {
            AnalysisModel am = model.GetAnalysisModel();
            WorklistEntry entry = Selection.Entry;

            // save off the worklist index of the entry we're modifying
            int entryIndex = am.Worklist.IndexOf(entry);

            // A container may not be left with no rows, so removing its only row deletes the whole
            // entry.
            if (entry.Children.Count == 1)
            {
                // the value of _ModifiesWorklistEntry is set before the selection is cleared
                _ModifiesWorklistEntry = false;
                am.ClearWorklistSelection();
                am.DoDelete(new List<int> { entryIndex });
            }
            else
            {
                _ModifiesWorklistEntry = true;

                // keep the current IsSelected state
                bool wasSelected = entry.Children[ChildIndex].IsSelected;
                // If the removed row was selected, selection moves to the row before it, or to the
                // row after it when the first row is removed. This needs at least two rows, which
                // the else branch guarantees.
                if (wasSelected)
                {
                    if (ChildIndex - 1 >= 0)
                    {
                        entry.Children[ChildIndex - 1].IsSelected = wasSelected;
                    }
                    else
                    {
                        entry.Children[ChildIndex + 1].IsSelected = wasSelected;
                    }

                }
                entry.Children.RemoveAt(ChildIndex);
                // Keeps the container selected so the remaining rows stay visible after the
                // removal.
                entry.IsSelected = true;
            }
        }
    }
}
