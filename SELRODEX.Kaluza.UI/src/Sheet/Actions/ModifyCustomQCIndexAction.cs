using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// This action updates the custom QC indexes of the worklist's protocol.
    /// </summary>    
    [Serializable]
    public class ModifyCustomQCIndexAction : BaseAction
    {
        /// <summary>
        /// Not serialized, so after deserialization this list is null and Execute passes null to
        /// UpdateCustomQcIndex.
        /// </summary>
        [NonSerialized]
        private IReadOnlyList<CustomQCIndex> _customQcIndexList;

        /// <summary>
        /// The caller supplies the description, so one action type can appear under different undo
        /// labels.
        /// </summary>
        private string _ActionDescription;
        /// <summary>
        /// Constructor for ModifyCustomQCIndex.
        /// </summary>
        /// <param name="selection">worklist selection.</param>
        /// <param name="columnsDefinition">columnsDefinition.</param>
        /// <param name="actionDescription">actionDecription.</param>
        public ModifyCustomQCIndexAction(SheetItemSelection selection, IReadOnlyList<CustomQCIndex> columnsDefinition, String actionDescription)
            : base(selection)
        {
            this._customQcIndexList = columnsDefinition;
            this._ActionDescription = actionDescription;
        }

        #region IAction Members
        /// <summary>
        /// Action Description
        /// </summary>
        public override string Description
        {
            get
            {
                return _ActionDescription;
            }
        }

        /// <summary>
        /// Child Selection
        /// </summary>
        public new SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        /// <summary>
        /// Executes ModifyCustomQCIndex action.
        /// </summary>
        /// <param name="model">Analysis model</param>

        protected override void Execute(IModel model)
        {
            var anaModel = (AnalysisModel)model;

            // With an empty worklist there is no protocol to update, so the action does nothing.
            if (anaModel.Worklist.Count == 0)
            {
                return;
            }

            // Only the protocol of the first worklist entry is updated, whatever the selection
            // holds.
            Protocol protocol = anaModel.Worklist[0].Protocol;
            protocol.UpdateCustomQcIndex(_customQcIndexList);
        }
        #endregion        
    }
}
