/*
 * Records an edit to a Boolean gate's logic expression: the constructor trims the text, and
 * Execute resolves the selection to a single gate and assigns the stored text to its
 * ExpressionText.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Globalization;


namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetBooleanGateLogicAction : BaseAction
    {
        public new UI.Common.Actions.GateSelection Selection
        {
            get { return (UI.Common.Actions.GateSelection)base.Selection; }
        }


        String Logic;
        public SetBooleanGateLogicAction(UI.Common.Actions.GateSelection selection,
                                         String logic)
            : base(selection)
        {
            // Whitespace is removed once here, so " A and B " is stored and applied as "A and B"
            // on every execution.
            Logic = logic.Trim();
        }
        public override string Description
        {
            get
            {
                return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_SetBooleanGateLogicActionDescription, Selection.FirstName);
            }
        }
        protected override void Execute(IModel model)
        {

            BooleanGate gate = Selection.GetSingleGate(model) as BooleanGate;
            gate.ExpressionText = Logic;
        }
    }
}
