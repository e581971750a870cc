/*
 * Worklist action that deletes the entries held in a model selection. It looks up their positions
 * in the worklist when it executes.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class DeleteAction : BaseAction
    {
        #region Construction

        public DeleteAction(WorklistModelSelection selection)
            : base(selection)
        {
            // This null check runs after the base constructor has already received the selection.
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }
        }
        #endregion Construction
        #region Properties

        public override string Description
        {
            get { return Resources.Worklist_ActionDescription_Delete; }
        }

        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// We do not expect a Controller to listen to un-exec/re-exec of this Action, so do not provide any kind of Selection type.
        /// </summary>
        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        #endregion Properties

        #region Methods

        protected override void Execute(IModel model)
        {
            AnalysisModel am = WorklistUtilities.GetAnalysisModel(model);

            // Each selected entry is mapped to its index with IndexOf at execute time, so the
            // positions match the worklist as it is then. The resulting list is passed to
            // DoDelete.
            WorklistUtilities.DoDelete(am, Selection.Entries.Select(e => am.Worklist.IndexOf(e)).ToList());
        }

        #endregion Methods
    }
    
}
