/*
 * Worklist action that removes every entry from the worklist. The static Execute checks the model
 * and skips the action entirely when the worklist is already empty.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class ClearWorklistAction : BaseAction
    {
        #region Interface
        #region Public

        public static void Execute(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            // An empty worklist is not an error here; the call returns without creating or
            // executing an action.
            if (model.Worklist.Count == 0)
            {
                return;
            }

            model.Execute(new ClearWorklistAction());
        }

        #endregion Public 

        #endregion Interface

        #region Implementation
        #region Construction

        public ClearWorklistAction()
        {
        }

        public override string Description
        {
            get
            {
                // The description text follows the application type. Any type other than Analysis
                // or Acquisition makes reading the description throw.
                switch (AnalysisModel.ApplicationType)
                {
                    case ApplicationType.Analysis:
                        return Resources.Worklist_ActionDescription_ClearWorklist;
                    case ApplicationType.Acquisition:
                        return Resources.Worklist_ClearAcquisitionWorklistActionDescription;
                    default:
                        throw new InvalidOperationException();
                }
                
            }
        }
        #endregion Construction

        #region Methods 
        #region Protected

        protected override void Execute(IModel model)
        {
            AnalysisModel amModel = WorklistUtilities.GetAnalysisModel(model);

            // Clear acts on the whole worklist, whether or not entries are selected.
            amModel.Worklist.Clear();
        }
        #endregion Protected
        #endregion Methods

        #endregion Implementation
    }
}
