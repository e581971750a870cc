/*
 * Links the selected gates' multi-gate constraints (quadrant, hinged, vertical or staggered) with
 * a chosen constraint into one LinkMultiQuadrantGatesConstraint, as an undoable action. The
 * constructor records only the name and data set index of the chosen constraint's first gate.
 * Execute finds that gate again in the model and takes its first constraint that is not a link. It
 * then widens the selection through shared constraints, replaces existing multi-quadrant links,
 * and builds the new link from the distinct constraints found. Mixed constraint types go through
 * LinkVerticalAndStaggeredGatesConstraint.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class LinkMultiQuadrantGatesAction : BaseAction
    {
        private System.String _Description;
        /// <summary>
        /// Together with _DataSetIndex, this lets Execute find the chosen constraint again in the
        /// model by gate name and data set.
        /// </summary>
        private String _GateNameOfConstraint;
        private int _DataSetIndex;
        public new GateSelection Selection { get { return (GateSelection)base.Selection; } }

        public LinkMultiQuadrantGatesAction(GateSelection selection, SELRODEX.Kaluza.Model.GateConstraint constraint) : base(selection)
        {
            // Only these four constraint kinds set the description and the lookup fields.
            if (constraint is QuadrantGateConstraint || constraint is HingedGateConstraint
            || constraint is VerticalGateConstraint || constraint is StaggeredGateConstraint)
            {
                _Description = string.Format(CultureInfo.CurrentCulture,
                                             Resources.Sheet_LinkGateActionDescription,
                                             constraint.DisplayName);
                _GateNameOfConstraint = constraint.Gates.ToArray()[0].Name;
                _DataSetIndex = constraint.Gates.ToArray()[0].DataSetRef.Index;
            }
        }

        public override string Description { get { return _Description; } }

        #region Undo-Redo
        protected override void Execute(IModel model)
        {
            Protocol Protocol = this.Selection.GetProtocol(model);
            GateConstraint constraint = null;
            DataSetRef dataSetRef = Protocol.DataSetRefs.Find(_DataSetIndex);
            var gate = Protocol.Gates.Find(dataSetRef, _GateNameOfConstraint);
            // The first constraint on the gate that is neither kind of link is taken as the chosen
            // constraint.
            foreach (GateConstraint gtConstraint in gate.Constraints)
            {
                if (!(gtConstraint is LinkedGateConstraint) && !(gtConstraint is LinkMultiQuadrantGatesConstraint))
                {
                    constraint = gtConstraint;
                    break;
                }
            }
            var gatesToLinked = constraint.Gates;
            // gateConstraints holds one non-link constraint per originally selected gate. It is
            // built before gatesToLink grows below, so it covers only the selection.
            IList<Gate> gatesToLink = this.Selection.GetGates(model);
            List<GateConstraint> gateConstraints = new List<GateConstraint>();
            GateConstraint gateConstraint;
            foreach (Gate gtToLink in gatesToLink)
            {
                gateConstraint = gtToLink.FindNonLinkGateConstraint();
                gateConstraints.Add(gateConstraint);
            }

            LinkMultiQuadrantGatesConstraint existingConstraint = null;
            GateConstraint findedConstraint;
            // The loop bound is reread on every pass, so added gates are scanned too. Every gate
            // sharing any non-multi-quadrant constraint with a selected gate joins the set.
            for (int j = 0; j < gatesToLink.Count; j++)
            {
                Gate gtToLink = gatesToLink[j];
                foreach (GateConstraint gtToLinkConstraint in gtToLink.Constraints)
                {
                    findedConstraint = gtToLinkConstraint as LinkMultiQuadrantGatesConstraint;
                    if (findedConstraint == null)
                    {
                        foreach (Gate g in gtToLinkConstraint.Gates)
                        {
                            if (!gatesToLink.Contains(g))
                            {
                                gatesToLink.Add(g);
                            }
                        }
                    }
                }
            }
            // The chosen constraint's gates are added so that its whole group takes part in the
            // link.
            foreach (Gate g in gatesToLinked)
            {
                if (!gatesToLink.Contains(g))
                {
                    gatesToLink.Add(g);
                }
            }
            List<LinkMultiQuadrantGatesConstraint> forRemovalLinkedConstraints = new List<LinkMultiQuadrantGatesConstraint>();
            // Existing multi-quadrant links on any gate in the set are marked for removal. Their
            // gates also join the set, and they are scanned in turn because the list keeps
            // growing.
            for (int i = 0; i < gatesToLink.Count; i++)
            {
                foreach (var existingGC in gatesToLink[i].Constraints)
                {
                    existingConstraint = existingGC as LinkMultiQuadrantGatesConstraint;
                    if (existingConstraint != null)
                    {
                        if (!forRemovalLinkedConstraints.Contains(existingConstraint))
                        {
                            forRemovalLinkedConstraints.Add(existingConstraint);
                        }
                        foreach (var linkedGate in existingConstraint.Gates)
                        {
                            if (!gatesToLink.Contains(linkedGate))
                            {
                                gatesToLink.Add(linkedGate);
                            }
                        }
                    }
                }
            }
            // The old links leave the protocol here. In the mixed-type branch they are still
            // merged into the new link afterwards.
            foreach (var linkedConstraint in forRemovalLinkedConstraints)
            {
                Protocol.GateConstraints.Remove(linkedConstraint);
            }
            // The chosen constraint is placed first so that it becomes the first argument of the
            // new link. The list then collects each distinct non-multi-quadrant constraint of
            // every gate once.
            List<GateConstraint> gateConstraintsNoDoubleLink = new List<GateConstraint>();
            gateConstraintsNoDoubleLink.Add(constraint);
            foreach (Gate gate1 in gatesToLink)
            {
                foreach (GateConstraint gtConstraint in gate1.Constraints)
                {
                    if (!(gtConstraint is LinkMultiQuadrantGatesConstraint))
                    {
                        if (!gateConstraintsNoDoubleLink.Contains(gtConstraint))
                        {
                            gateConstraintsNoDoubleLink.Add(gtConstraint);
                        }
                    }
                }
            }

            // When the chosen constraint is a staggered one that is not a standard quadrant,
            // vertical constraints are removed from the candidates. Iterating backwards keeps the
            // remaining indices valid while removing.
            if (constraint is StaggeredGateConstraint)
            {
                StaggeredGateConstraint staggeredGateConstraint = constraint as StaggeredGateConstraint;
                if (!staggeredGateConstraint.IsStandardQuadrant)
                {
                    for (int i = gateConstraintsNoDoubleLink.Count - 1; i >= 0; i--)
                    {
                        VerticalGateConstraint v = gateConstraintsNoDoubleLink[i] as VerticalGateConstraint;
                        if (v != null)
                        {
                            gateConstraintsNoDoubleLink.Remove(v);
                        }
                    }
                }
            }

            // Compares each candidate's runtime type with the first. A single mismatch, such as a
            // quadrant next to a hinged constraint, sends the link down the mixed-type path.
            bool differentConstraint = false;
            Type typeFirst = gateConstraintsNoDoubleLink[0].GetType();
            for (int i = 1; i < gateConstraintsNoDoubleLink.Count; i++)
            {
                var type = gateConstraintsNoDoubleLink[i].GetType();
                if (!type.Equals(typeFirst))
                {
                    differentConstraint = true;
                    break;
                }
            }

            if (!differentConstraint)
            {
                // With one type, the first two constraints start the link and each further one is
                // added with Link. At least two candidates are needed here.
                existingConstraint = Protocol.GateConstraints.AddLinkedGateQuadrantConstraint(gateConstraintsNoDoubleLink[0], gateConstraintsNoDoubleLink[1], differentConstraint);
                for (int i = 2; i < gateConstraintsNoDoubleLink.Count; i++)
                {
                    existingConstraint.Link(gateConstraintsNoDoubleLink[i]);
                }                
            }
            else
            {
                existingConstraint = Protocol.GateConstraints.AddLinkedGateQuadrantConstraint(gateConstraintsNoDoubleLink[0], gateConstraintsNoDoubleLink[1], differentConstraint);
                LinkVerticalAndStaggeredGatesConstraint nonPriorityConstraint = existingConstraint as LinkVerticalAndStaggeredGatesConstraint;
                // Only constraints of the original selection, other than the two the link was
                // created with, are linked to the first candidate, and with the extra flag set to
                // true.
                for (int i = 0; i < gateConstraints.Count; i++)
                {
                    if (gateConstraints[i] != gateConstraintsNoDoubleLink[0] && gateConstraints[i] != gateConstraintsNoDoubleLink[1])
                    {
                        nonPriorityConstraint.Link(gateConstraintsNoDoubleLink[0], gateConstraints[i], true);
                    }
                }
                // The removed multi-quadrant links are merged into the new link, so their contents
                // carry over into it.
                foreach (var existingLinkMultiQuadrantGatesConstraint in forRemovalLinkedConstraints)
                {
                    nonPriorityConstraint.Merge(existingLinkMultiQuadrantGatesConstraint);
                }
            }
        }
        #endregion
    }
}
