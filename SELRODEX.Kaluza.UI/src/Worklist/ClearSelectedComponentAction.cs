/*
 * Worklist action that clears either the protocol or the data set of every selected worklist
 * entry. The static Execute checks the model and that something is selected, then hands a new
 * action to the model, which calls the protected Execute. The entries are read from the worklist
 * selection at that moment, not stored in the action. Whether the action counts as modifying a
 * worklist entry depends on the batch flag given at construction.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class ClearSelectedComponentAction : BaseAction
    {
        #region Fields

        private readonly WorklistUnit ClearOperation;
        private readonly bool _ModifiesWorklistEntry;

        #endregion Fields

        #region Interface
        #region Public

        public static void Execute(AnalysisModel model, WorklistUnit clearOperation, bool isBatchActivity)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (model.Worklist.SelectedEntryCount == 0)
            {
                throw new InvalidOperationException();  // Command should have been disabled if no selection.
            }

            model.Execute(new ClearSelectedComponentAction(clearOperation, isBatchActivity));
        }

        public ClearSelectedComponentAction(WorklistUnit clearOperation, bool isBatchActivity)
        {
            // Only Protocol and DataSet are accepted, so Description and Execute each have to
            // handle just those two values.
            if (clearOperation != WorklistUnit.Protocol && clearOperation != WorklistUnit.DataSet)
            {
                throw new InvalidOperationException();  // Command should have been disabled if no valid selection.
            }

            ClearOperation = clearOperation;
            // A batch activity is reported as not modifying a worklist entry, and any other use is
            // reported as modifying one.
            _ModifiesWorklistEntry = !isBatchActivity; 
        }

        #endregion Public
        #endregion Interface

        #region Implementation
        #region Construction
        public override string Description
        {
            get 
            { 
                if (ClearOperation == WorklistUnit.DataSet)
                {
                    return Resources.Worklist_ActionDescription_ClearSelectedDataSet;
                }
                else if (ClearOperation == WorklistUnit.Protocol)
                {
                    return Resources.Worklist_ActionDescription_ClearSelectedProtocol;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The Clear Protocol &amp; Clear Data Set operations ignore the selection status of the WorklistEntry in the batch
        /// in favor of clearing the operation on whatever is selected in the Worklist GUI.
        /// </summary>
        public override bool ModifyWorklistEntryIgnoresActionSelection
        {
            get { return true; }
        }

        public override bool ModifiesWorklistEntry
        {
            get
            {
                return _ModifiesWorklistEntry;
            }
        }

        #endregion Construction

        #region Methods
        #region Protected
        protected override void Execute(IModel model)
        {
            AnalysisModel amModel = WorklistUtilities.GetAnalysisModel(model);

            // SelectedEntries is read when Execute runs, so the entries cleared are those selected
            // in the worklist at that time.
            foreach (WorklistEntry we in amModel.Worklist.SelectedEntries)
            {
                if (ClearOperation == WorklistUnit.Protocol)
                {
                    WorklistUtilities.ApplyEmptyProtocolSettings(amModel, we); 
                }
                else if (ClearOperation == WorklistUnit.DataSet)
                {
                    // Data set clearing depends on the entry kind. A protocol entry clears its own
                    // data set, a composite clears its own data set and then each child, and a
                    // compensation entry clears only its children. An entry of any other kind is
                    // left unchanged.
                    if (we.IsProtocol())
                    {
                        we.DataSet.Clear();
                    }
                    else if (we.IsComposite())
                    {
                        we.DataSet.Clear();
                        // Children are cleared by index: for a composite with 3 children,
                        // ClearContainerChild is called with 0, 1 and 2. The count is read again
                        // on every pass.
                        for (int i = 0; i < we.Children.Count; ++i)
                        {
                            WorklistUtilities.ClearContainerChild(amModel, we, i);
                        }
                    }
                    else if (we.IsCompensation())
                    {
                        for (int i = 0; i < we.Children.Count; ++i)
                        {
                            WorklistUtilities.ClearContainerChild(amModel, we, i);
                        }
                    }
                }
            }
        }
        #endregion Protected
        #endregion Methods

        #endregion Implementation

    }
}
