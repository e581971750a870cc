using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Sets the color of the selected gates.
    /// </summary>
    [Serializable]
    public class SetGateColorAction : BaseAction
    {
        private ColorPattern _NewColor;

        /// <summary>
        /// Constructor for a SetGateColorAction
        /// </summary>
        /// <param name="selection">The selection that identified what this action will change. (A gate selection)</param>
        /// <param name="newColor">The requested gate color, typically derived from the ColorPallette selector.</param>
        public SetGateColorAction(GateSelection selection, ColorPattern newColor)
            : base(selection)
        {
            _NewColor = newColor;
        }

        /// <summary>
        /// Gets the description of this action
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.Common_SetGateColorAction_Description; }
        }

        /// <summary>
        /// Instructs the action to perform as it was intended to.
        /// </summary>
        /// <param name="model">The model the action is to perform upon.</param>
        protected override void Execute(IModel model)        
        {
            // All gates in the selection get the same pattern. The cast requires the selection to
            // be a GateSelection.
            IList<Gate> gatelist = ((GateSelection)Selection).GetGates(model);

            for (int i = 0; i < gatelist.Count; i++)
            {
                // This changes only the color value; whether coloring is shown is controlled
                // separately by IsColorEnabled.
                gatelist[i].Color = _NewColor;
            }

        }
    }
}
