using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// An undoable action that takes a gate out of the link it shares with the selected gates; the
    /// selected gates stay linked to each other.
    /// </summary>
    [System.Serializable]
    public class UnlinkGatesAction : BaseAction
    {
        private GateSelection TargetGate;
        public new GateSelection Selection { get { return (GateSelection)base.Selection; } }

        /// <summary>
        /// The gate is held as a selection, so it can be resolved again against whichever model
        /// Execute is given.
        /// </summary>
        public UnlinkGatesAction(GateSelection selection, SELRODEX.Kaluza.Model.Gate gateToUnlink) : base(selection)
        {
            TargetGate = new GateSelection(gateToUnlink);
        }

        public override string Description { get { return Resources.Sheet_UnlinkGateActionDescription; } }

        #region Undo-Redo
        protected override void Execute(IModel model)
        {
            Gate targetGate = TargetGate.GetSingleGate(model);
            // A gate belongs to one link at most; a link left with fewer than two gates removes
            // itself.
            foreach (var link in targetGate.Constraints.OfType<LinkedGateConstraint>().ToList())
            {
                link.Unlink(targetGate);
            }
        }
        #endregion
    }
}
