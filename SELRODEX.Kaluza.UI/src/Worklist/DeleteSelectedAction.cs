using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Undoable action that removes every selected worklist entry; the selection is captured when
    /// the action is built, not when it runs.
    /// </summary>
    [Serializable]
    public class DeleteSelectedAction : BaseAction
    {
        public static void Execute(AnalysisModel model)
        {
            #region Validate Args
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            // expect a selection
            if (model.Worklist.SelectedEntryCount == 0)
            {
                // Deleting needs at least one selected entry, so an empty selection is treated as
                // a caller error.
                throw new InvalidOperationException();
            }
            #endregion

            // build the action and pass to the framework to execute
            model.Execute(new DeleteSelectedAction(new WorklistModelSelection(model.Worklist.SelectedEntries)));
        }

        private DeleteSelectedAction(WorklistModelSelection selection)
            : base(selection)
        {
            // note, there's no work to be done in the CTOR
        }

        #region BaseAction
        public override string Description
        {
            get { return Resources.Worklist_ActionDescription_DeleteSelected; }
        }

        public override bool ModifiesWorklistEntry
        {
            get { return false; }
        }
        #endregion BaseAction

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)(base.Selection); }
        }

        protected override void Execute(IModel model)
        {
            #region Validate Args
            AnalysisModel am = model.GetAnalysisModel();
            #endregion

            // save off the worklist indexes of the entries we're deleting
            IList<int> selectedWorklistEntryIndexes = Selection.Entries.Select(we => am.Worklist.IndexOf(we)).ToList();

            // clear the current selection
            am.ClearWorklistSelection();

            // do the work of deletion
            am.DoDelete(selectedWorklistEntryIndexes);
        }
    }
}
