using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// An undoable action that takes a gate group, such as a quadrant, hinged, vertical or
    /// staggered group, out of the link it shares with the selected groups.
    /// </summary>
    [Serializable]
    public class UnlinkMultiQuadrantGatesAction : BaseAction
    {
        private String _GateNameOfConstraint;
        private int _DataSetIndex;
        public new GateSelection Selection { get { return (GateSelection)base.Selection; } }

        /// <summary>
        /// Only the name and data set index of the group's first gate are stored, so the group can
        /// be found again in any model.
        /// </summary>
        public UnlinkMultiQuadrantGatesAction(GateSelection selection, SELRODEX.Kaluza.Model.GateConstraint constraint) : base(selection)
        {
            _GateNameOfConstraint = constraint.Gates.ToArray()[0].Name;
            _DataSetIndex = constraint.Gates.ToArray()[0].DataSetRef.Index;
        }

        public override string Description { get { return Resources.Sheet_UnlinkGateActionDescription; } }

        #region Undo-Redo
        protected override void Execute(IModel model)
        {
            Protocol Protocol = this.Selection.GetProtocol(model);
            DataSetRef dataSetRef = Protocol.DataSetRefs.Find(_DataSetIndex);
            var gate = Protocol.Gates.Find(dataSetRef, _GateNameOfConstraint);
            GateConstraint constraint = gate.FindNonLinkGateConstraint();
            var link = gate.Constraints.OfType<LinkMultiQuadrantGatesConstraint>().FirstOrDefault();
            if (constraint == null || link == null)
                return;

            var verticalAndStaggeredLink = link as LinkVerticalAndStaggeredGatesConstraint;
            if (verticalAndStaggeredLink == null)
            {
                link.Unlink(constraint);
                return;
            }

            // This link holds pairs: only the pairs of the group with each selected group go, as
            // linking made one pair for each of them.
            foreach (Gate selectedGate in this.Selection.GetGates(model))
            {
                GateConstraint selectedConstraint = selectedGate.FindNonLinkGateConstraint();
                if (selectedConstraint != null)
                {
                    verticalAndStaggeredLink.Unlink(selectedConstraint, constraint);
                }
            }
        }
        #endregion
    }
}
