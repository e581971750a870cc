/*
 * Applies one show-rare-event flag to every gate that the selection yields from the model. The
 * constructor fixes the flag, and Execute walks the gates, keeping each gate's extend factor
 * consistent with it.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using Microsoft.VisualBasic.CompilerServices;

namespace SELRODEX.Kaluza.UI.Common.Actions

{
    [Serializable]
    public class SetGateShowRareEventAction : BaseAction
    {
        // Add parameter show rare event to be true/false 
        private bool _ShowRareEvent;

        public SetGateShowRareEventAction(GateSelection selection, bool? newValue) : base(selection)
        {
            // A null newValue leaves the flag false, so the action then hides rare events.
            _ShowRareEvent = false;

            if (newValue != null)
            {
                _ShowRareEvent = newValue.Value;
            }
        }

        public override string Description => Properties.Resources.Sheet_ShowRareEventActionDescription;

        public GateSelection Selection
        {
            get
            {
                return (GateSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            foreach (var Gate in Selection.GetGates(model))
            {
                // Hiding forces the factor back to X1. Showing raises only an X1 gate to X2, so a
                // gate already at another factor keeps it.
                if (_ShowRareEvent == false && Gate.RareEventInfo != ExtendFactor.X1)
                {
                    Gate.RareEventInfo = ExtendFactor.X1;
                }
                else if (_ShowRareEvent && Gate.RareEventInfo == ExtendFactor.X1)
                {
                    Gate.RareEventInfo = ExtendFactor.X2;
                }

                Gate.ShowRareEvent = _ShowRareEvent;
            }
        }
    }

}
