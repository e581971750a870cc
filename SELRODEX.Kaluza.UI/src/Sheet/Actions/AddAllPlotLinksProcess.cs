/*
 * Links vertical gate constraints to matching staggered (quadrant) gate constraints, all inside
 * one compound action. Execute passes the two constructor lists to
 * AddLinkBetweenVerticalAndQuadrant, which queues one nested AddAllNewPlotLinkAction for each
 * vertical constraint that has matches and then performs them together. The nested actions share
 * the link constraint through CreateLink on this process object: whichever runs first creates it
 * through the protocol, and every later one adds its links to that same constraint.
 */
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    public class AddAllPlotLinksProcess
    {
        private List<StaggeredGateConstraint> QuadrantGateConstraint { get; set; }
        private List<VerticalGateConstraint> VerticalGateConstraint { get; set; }
        /// <summary>
        /// Stays null until a nested action creates the link constraint, and is then shared by
        /// every nested action of this process.
        /// </summary>
        private LinkVerticalAndStaggeredGatesConstraint _createLink;
        public LinkVerticalAndStaggeredGatesConstraint CreateLink
        {
            get { return _createLink; }
            set { _createLink = value; }
        }
        public AddAllPlotLinksProcess(List<StaggeredGateConstraint> quadrantGateConstraint, List<VerticalGateConstraint> verticalGateConstraint)
        {
            QuadrantGateConstraint = quadrantGateConstraint;
            VerticalGateConstraint = verticalGateConstraint;
        }

        public void Execute(IModel model)
        {
            AddLinkBetweenVerticalAndQuadrant(QuadrantGateConstraint, VerticalGateConstraint, model);
        }

        /// <summary>
        /// The compound action is titled with the Sheet_LinkMultipleGates resource and is performed
        /// only after every vertical constraint has been examined.
        /// </summary>
        private void AddLinkBetweenVerticalAndQuadrant(List<StaggeredGateConstraint> quadrantGateConstraintList, List<VerticalGateConstraint> verticalGateConstraintList, IModel model)
        {
            var compoundAction = new CompoundAction(UI.Properties.Resources.Sheet_LinkMultipleGates);
            foreach (var verticalGateConstraint in verticalGateConstraintList)
            {
                // An empty staggered list or a null vertical entry returns at once, so nothing is
                // performed, not even actions already queued for earlier vertical constraints.
                if (quadrantGateConstraintList.Count <= 0 || verticalGateConstraint == null)
                    return;
                var staggerdConstratints = new List<StaggeredGateConstraint>();
                var vGateConstraint = verticalGateConstraint;
                foreach (var staggeredGateConstraint in quadrantGateConstraintList)
                {
                    // Each staggered constraint is kept at most once; nulls, duplicates and those
                    // whose gate axis scale and measurement type differ from the vertical
                    // constraint are skipped.
                    if (staggeredGateConstraint != null && !staggerdConstratints.Contains(staggeredGateConstraint) && GateConstraint.IsGateAxisScaleAndMeasurementTypeEqual(staggeredGateConstraint, vGateConstraint))
                        staggerdConstratints.Add(staggeredGateConstraint);
                }
                // The selection holds only the first gate of the vertical constraint, and the
                // nested action uses it to find the protocol.
                var vertGates = new GateSelection(new List<Gate> { verticalGateConstraint.Gates.ToArray()[0] });
                // One action is added when any constraint matches, and it links the whole
                // matching list.
                if (staggerdConstratints.Count > 0)
                {
                    compoundAction.Add(new AddAllNewPlotLinkAction(vertGates, staggerdConstratints, vGateConstraint, this));
                }
            }
            compoundAction.Perform(model);
        }
        /// <summary>
        /// Links one vertical constraint to its list of matching staggered constraints, using the
        /// link constraint stored on the process object.
        /// </summary>
        private class AddAllNewPlotLinkAction : BaseAction
        {
            public GateSelection Selection
            {
                get
                {
                    return (GateSelection)base.Selection;
                }
            }
            private List<StaggeredGateConstraint> QuadrantGateConstraintList { get; set; }
            private AddAllPlotLinksProcess AddAllPlotLinkProcessObject { get; set; }
            private VerticalGateConstraint LinkVerticalGateConstraint { get; set; }
            public AddAllNewPlotLinkAction(GateSelection selection, List<StaggeredGateConstraint> quadrantGateConstraintList, VerticalGateConstraint verticalGateConstraint, AddAllPlotLinksProcess addAllAllPlotLink)
                : base(selection)
            {
                QuadrantGateConstraintList = quadrantGateConstraintList;
                AddAllPlotLinkProcessObject = addAllAllPlotLink;
                LinkVerticalGateConstraint = verticalGateConstraint;
            }
            protected override void Execute(IModel model)
            {
                var protocol = Selection.GetProtocol(model);
                // When no link constraint exists yet, the first staggered entry creates it with
                // true and the rest are linked with false. Because the result is cast with as, any
                // other result type leaves CreateLink null.
                if (AddAllPlotLinkProcessObject.CreateLink == null)
                {
                    AddAllPlotLinkProcessObject.CreateLink = protocol.GateConstraints.AddLinkedGateQuadrantConstraint(QuadrantGateConstraintList[0], LinkVerticalGateConstraint, true) as LinkVerticalAndStaggeredGatesConstraint;
                    for (var i = 1; i < QuadrantGateConstraintList.Count; i++)
                    {
                        AddAllPlotLinkProcessObject.CreateLink.Link(QuadrantGateConstraintList[i], LinkVerticalGateConstraint, false);
                    }
                }
                else
                {
                    // When a link constraint already exists, every entry is linked to it, and only
                    // index 0 passes true, as on the creation path.
                    for (var i = 0; i < QuadrantGateConstraintList.Count; i++)
                    {
                        AddAllPlotLinkProcessObject.CreateLink.Link(QuadrantGateConstraintList[i], LinkVerticalGateConstraint, i == 0);
                    }
                }
            }
            public override string Description
            {
                get
                {
                    // The enclosing compound action supplies the user-visible title.
                    return string.Empty;
                }
            }
        }
    }
}
