/*
 * Links the selected gates and one target gate under a single LinkedGateConstraint as an undoable
 * action. Execute widens the set to every gate already linked to any of them and removes those
 * older link constraints. It then builds one new constraint anchored on the target. The target and
 * the selection are kept as GateSelection objects and resolved against the model given to Execute.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System.Collections.Generic;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [System.Serializable]
    public class LinkGatesAction : BaseAction
    {
        private System.String _Description;
        /// <summary>
        /// Held as a selection rather than a Gate so that Execute can resolve it against whichever
        /// model it runs on.
        /// </summary>
        private GateSelection TargetGate;
        public new GateSelection Selection { get { return (GateSelection)base.Selection; } }

        public LinkGatesAction(GateSelection selection, SELRODEX.Kaluza.Model.Gate gateToLinkTo) : base(selection)
        {  
            _Description = string.Format(CultureInfo.CurrentCulture,
                                         Resources.Sheet_LinkGateActionDescription,
                                         gateToLinkTo.Name);
            TargetGate = new GateSelection(gateToLinkTo);
        }

        public override string Description { get { return _Description; } }            

        #region Undo-Redo
        protected override void Execute(IModel model)
        {
            Protocol Protocol = this.Selection.GetProtocol(model);
            Gate targetGate = TargetGate.GetSingleGate(model);
            IList<Gate> gatesToLink = this.Selection.GetGates(model);
            // The target is added so that gates already linked to it are gathered as well.
            gatesToLink.Add(targetGate);            
            LinkedGateConstraint existingConstraint = null;
            List<LinkedGateConstraint> forRemovalLinkedConstraints = new List<LinkedGateConstraint>();
            // The loop bound is read on every pass, so gates added inside the loop are scanned
            // too. This gathers every gate reachable through linked constraints, not only direct
            // neighbours.
            for (int i = 0; i < gatesToLink.Count; i++)
            {
                foreach (var existingGC in gatesToLink[i].Constraints)
                {
                    existingConstraint = existingGC as LinkedGateConstraint;
                    if (existingConstraint != null)
                    {
                        if (!forRemovalLinkedConstraints.Contains(existingConstraint))
                        {
                            forRemovalLinkedConstraints.Add(existingConstraint);
                        }
                        foreach (var gate in existingConstraint.Gates)
                        {
                            if (!gatesToLink.Contains(gate))
                            {
                                gatesToLink.Add(gate);
                            }
                        }
                    }
                }
            }
            // The old links are removed from the protocol before the merged one is created.
            foreach (var linkedConstraint in forRemovalLinkedConstraints)
            {
                Protocol.GateConstraints.Remove(linkedConstraint);
            }
            // The target is taken out of the list because it becomes the first argument of the new
            // constraint. At least one other gate must remain for gatesToLink[0].
            gatesToLink.Remove(targetGate);

            existingConstraint = Protocol.GateConstraints.AddLinkedGateConstraint(targetGate, gatesToLink[0]);
            for (int i = 1; i < gatesToLink.Count; i++)
            {
                existingConstraint.Link(gatesToLink[i]);                
            }
        }
        #endregion
    }
}
