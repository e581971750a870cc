/*
 * Wraps another action so that an axis pan is recorded as a single action. Execute forwards to the
 * wrapped action. Coalesce accepts later pan actions until one is flagged as the start of a new
 * interaction.
 */
using System;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class DoAxisPanAction : BaseAction
    {
        private bool NewInteraction { get; set; }
        private IAction ExecuteAction { get; set; }

        public DoAxisPanAction(SheetItemSelection selection, IAction action, bool newInteraction)
            : base(selection)
        {
            NewInteraction = newInteraction;
            ExecuteAction = action;
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.DoAxisPanActionDescription;
            }
        }

        public SheetSelection Selection
        {
            get { return (SheetSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            // This class makes no changes itself. All effects come from the wrapped action, run
            // against the same model.
            ExecuteAction.Perform(model);
        }

        public override bool Coalesce(IAction action)
        {
            DoAxisPanAction cpAction = action as DoAxisPanAction;

            if (cpAction == null)
            {
                return false;
            }

            // A pan that starts a new interaction is kept separate. Any other DoAxisPanAction
            // returns true and is coalesced into this one, so the steps of one pan gesture
            // combine.
            if (cpAction.NewInteraction)
            {
                return false;
            }

            return true;
        }
    }
}
