using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Renames the selected gate.
    /// </summary>
    [Serializable]
    public class SetGateNameAction : BaseAction
    {
        /// <summary>
        /// Determines whether a gate's name can be changed to newName.
        /// </summary>
        /// <param name="model">Analysis Model</param>
        /// <param name="selection">Selection</param>
        /// <param name="newName">New name</param>
        /// <returns>true if changeable, false otherwise</returns>
        public static bool CanExecute(AnalysisModel model, GateSelection selection, string newName)
        {
            int worklistEntryIndex = selection.WorklistIndex;
            string oldName = selection.FirstName;

            // The name is trimmed here and in the constructor, so validation and renaming see the
            // same text.
            newName = newName.Trim();

            // IsValidName returns non-null when the name is rejected.
            if(Gate.IsValidName(newName) != null)
            { //Name is not a valid gate name.
                return false;
            }

            Protocol protocol = model.Worklist[worklistEntryIndex].Protocol;

            DataSetRef dataSetRef = protocol.DataSetRefs.Find(selection.DataSetIndex);

            foreach(Gate gate in model.Worklist[worklistEntryIndex].Protocol.Gates.GetGatesIn(dataSetRef))
            {
                // A clash is checked with Gate.NameComparer and only within the selection's data
                // set. Keeping the gate's own name is allowed.
                if(Gate.NameComparer.Equals(gate.Name, newName) && gate.Name != oldName)
                { //Found a gate with the same name that's not the current gate.
                    return false;
                }
            }

            return true;
        }
        #region fields
        int WorklistEntryIndex;
        string OldName;
        string NewName;
        #endregion fields

        #region constructors
        /// <summary>
        /// Constructor for a SetGateNameAction
        /// </summary>
        /// <param name="selection">The selection that identified what this action will change. (A gate selection)</param>
        /// <param name="newName">The new name to set</param>
        public SetGateNameAction(GateSelection selection, string newName)
            : base(selection)
        {
            // Stash away the ID of the object before it enters undo land
            this.WorklistEntryIndex = selection.WorklistIndex;
            this.OldName = selection.FirstName;
            // The old name is captured at construction and used as the lookup key when Execute
            // runs.
            this.NewName = newName.Trim();
        }
        #endregion constructors

        #region properties
        /// <summary>
        /// Gets the description of this action
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.Common_SetGateNameAction_Description; }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Instructs the action to perform as it was intended to.
        /// </summary>
        /// <param name="model">the model the action is to perform upon.</param>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;

            if (analysisModel == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            GateSelection gateSelection = Selection as GateSelection;
            DataSetRef dsRef = gateSelection.GetProtocol(analysisModel).DataSetRefs.Find(gateSelection.DataSetIndex);

            // Rename looks the gate up by its old name within the data set found from the
            // selection.
            analysisModel.Worklist[WorklistEntryIndex].Protocol.Gates.Rename(dsRef, this.OldName, this.NewName);

        }
        #endregion methods
    }
}
