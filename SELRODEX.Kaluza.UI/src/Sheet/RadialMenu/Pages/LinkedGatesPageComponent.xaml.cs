/*
 * Builds and runs a drop-down menu, attached to a button, that lists the gates or quadrant gate
 * constraints the current selection can be linked to, and marks the ones it is already linked
 * with. Update takes a SelectionState and decides whether the control is shown. It passes selected
 * gates to UpdateSimpleGate, and passes selected constraints to UpdateQuadrantGate when no gates
 * are selected. If the state is the same object as last time, only the check marks are refreshed
 * and the items are not rebuilt. Candidates that share a name are grouped under a
 * ClickableParentMenuItem. MenuItemClicked turns a click into link or unlink actions on the host
 * model and then, while the menu is open, calls Update again so the check marks follow the model.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using UIResources = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Component for managing gate accordion linked gates
    /// </summary>
    public partial class LinkedGatesPageComponent : UserControl
    {
        /// <summary>
        /// Last state passed to Update. It is compared by reference to choose between a rebuild and
        /// a check-mark refresh, and the click handler reads it. While it is null, clicks do
        /// nothing.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// Menu created in code and kept for the control's lifetime. Each leaf item's Tag holds the
        /// Gate or GateConstraint that a click on it links or unlinks.
        /// </summary>
        private ContextMenu _Menu;

        /// <summary>
        /// Constructor
        /// </summary>
        public LinkedGatesPageComponent()
        {
            this.InitializeComponent();

            this._Menu = new ContextMenu();
            // One handler on the menu receives the routed Click from every item, nested children
            // included. The handler then uses e.Source to tell a parent item from a leaf.
            this._Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(this.MenuItemClicked));
            // Placement settings take effect when SelectLinkedGatesClick opens the menu through
            // IsOpen. Assigning the menu as the button's ContextMenu also lets a right-click open
            // it.
            this._Menu.PlacementTarget = this._SelectLinkedGatesButton;
            this._Menu.Placement = PlacementMode.Bottom;
            this._SelectLinkedGatesButton.ContextMenu = this._Menu;
        }

        /// <summary>
        /// Updates the component
        /// </summary>
        /// <param name="state"></param>
        public void Update(SelectionState state)
        {
            // Reference comparison: the same object means the items already list this selection's
            // candidates, so the Update methods below only recompute check marks.
            var sameState = _CurrentState == state;
            _CurrentState = state;
            // A null state leaves the menu and the visibility as they were.
            if (_CurrentState == null)
                return;
 
            if ((_CurrentState.Gates.Count == 0) && (_CurrentState.GateConstraints.Count == 0))
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }
            if (_CurrentState.Gates.Count > 0)
            {
                // Only the first selected gate is tested. If it is an auto-gate, the control is
                // hidden and the menu is not touched.
                if (_CurrentState.Gates[0].IsAutoGate)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                // When both gates and constraints are selected, gates take precedence and the
                // quadrant path is not used.
                UpdateSimpleGate(sameState);
            }
            else
            {
                UpdateQuadrantGate(sameState);
            }

            // there should always be at least one gate that is not itself or an Import/Auto-Gate
            if (this._Menu.Items.Count == 0)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }
            // The control is visible only when the rebuild or refresh left at least one top-level
            // item.
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the menu for a selection of quadrant gate constraints. A rebuild adds same-type
        /// candidates first and then vertical and staggered candidates. A refresh only recomputes
        /// check marks and adjusts the vertical items.
        /// </summary>
        private void UpdateQuadrantGate(bool sameState)
        {
            // The runtime type of the first selected constraint is the only type admitted in the
            // first candidate pass.
            var gateConstraintType = _CurrentState.GateConstraints[0].GetType();
            if (!sameState)
            {
                // update all
                _Menu.Items.Clear();

                // Null unless every selected constraint's first gate shares the same
                // multi-quadrant link object.
                var link = GetCommonQuadrantLink(this._CurrentState.GateConstraints);

                List<IList<GateConstraint>> linkedList = new List<IList<GateConstraint>>();
                // For a vertical/staggered link, one list is collected per selected constraint. If
                // any selected constraint has no links, the collection is replaced by that empty list.
                if (link != null && link is LinkVerticalAndStaggeredGatesConstraint)
                {
                    LinkVerticalAndStaggeredGatesConstraint linkVerticalAndStaggeredGates = link as LinkVerticalAndStaggeredGatesConstraint;
                    foreach (GateConstraint constraint in _CurrentState.GateConstraints)
                    {
                        IList<GateConstraint> linked = linkVerticalAndStaggeredGates.GetAllLinkConstarint(constraint);
                        if (linked.Count == 0)
                        {
                            // Example: if the second of two selected constraints has no links,
                            // linkedList ends as one empty list. Count is then 1, so the
                            // single-item branch below checks nothing, and grouped children
                            // compare 0 matches with 1 and stay unchecked.
                            linkedList.Clear();
                            linkedList.Add(linked);
                            break;
                        }
                        else
                        {
                            linkedList.Add(linked);
                        }
                    }
                }

                var constraints = new List<GateConstraint>();
                // Several gates can expose the same constraint, so the Contains test stops it
                // being added twice. Selected constraints are never offered as their own link
                // targets.
                foreach (var gate in _CurrentState.Host.WorklistEntry.Protocol.Gates.AllGates)
                {
                    foreach (var constraint in gate.Constraints)
                    {
                        if (constraint.GetType().Equals(gateConstraintType) && !constraints.Contains(constraint) && !_CurrentState.GateConstraints.Contains(constraint))
                        {
                            // Candidates must also share the axis scale type of the first selected
                            // constraint.
                            if (IsGateConstraintAxisScaleTypeEqual(constraint, _CurrentState.GateConstraints[0]))
                                constraints.Add(constraint);
                        }
                    }
                }
                // Grouping is by display name. A group with more than one member becomes a submenu
                // whose children are told apart by their dataset label.
                var groupedGateConstraints = constraints.GroupBy(c => c.DisplayName, (key, constraints2) => new { Name = key, Count = constraints2.Count(), Constraints = constraints2 });

                foreach (var gateConstraint in groupedGateConstraints)
                {
                    if (gateConstraint.Count > 1)
                    {
                        var item = new Common.ClickableParentMenuItem() { Header = gateConstraint.Name, StaysOpenOnClick = true };
                        foreach (var submenuConstraint in gateConstraint.Constraints)
                        {
                            // By default an item is checked when the common link lists it. For a
                            // vertical/staggered link this is replaced by a test that every
                            // per-selection list contains it. Example: lists {A,B} and {B,C} check
                            // only B.
                            var childChecked = link != null && link.LinkGateConstraintList.Contains(submenuConstraint);
                            if (link != null && link is LinkVerticalAndStaggeredGatesConstraint)
                            {
                                childChecked = linkedList.FindAll(c => c.Contains(submenuConstraint)).Count == linkedList.Count;
                            }
                            item.Items.Add(new MenuItem() { Header = DataSetAndGateLabel(submenuConstraint, true), IsChecked = childChecked, IsCheckable = false, Tag = (submenuConstraint), StaysOpenOnClick = true });
                        }
                        this._Menu.Items.Add(item);
                    }
                    else
                    {
                        var constraintItem = gateConstraint.Constraints.Single();
                        var childChecked = link != null && link.LinkGateConstraintList.Contains(constraintItem);
                        if (link != null && link is LinkVerticalAndStaggeredGatesConstraint)
                        {
                            // With one list (one selected constraint, or the empty-list case
                            // above), plain membership decides. With several lists, every list
                            // must contain the item.
                            if (linkedList.Count != 1)
                            {
                                childChecked = linkedList.FindAll(c => c.Contains(constraintItem)).Count == linkedList.Count;
                            }
                            else
                            {
                                IList<GateConstraint> linkedConstraintList = linkedList[0];
                                childChecked = linkedConstraintList.Contains(constraintItem);
                            }

                        }
                        this._Menu.Items.Add(new MenuItem() { Header = constraintItem.DisplayName, IsChecked = childChecked, IsCheckable = false, Tag = constraintItem, StaysOpenOnClick = true });
                    }
                }

                //for compatible between vertical quadrant and staggered quadrant
                var constraintVSs = new List<GateConstraint>();
                // The first selected constraint is the reference for the second pass. That pass
                // admits both vertical and staggered constraints with the same axis scale and
                // measurement type, whichever of the two types is selected.
                GateConstraint constraintVS = this._CurrentState.GateConstraints[0];
                foreach (var gate in this._CurrentState.Host.WorklistEntry.Protocol.Gates.AllGates)
                {
                    foreach (var constraint in gate.Constraints)
                    {
                        if(constraint is VerticalGateConstraint || constraint is StaggeredGateConstraint)
                        {
                            if (!constraintVSs.Contains(constraint) && !this._CurrentState.GateConstraints.Contains(constraint) && GateConstraint.IsGateAxisScaleAndMeasurementTypeEqual(constraint, constraintVS))
                                constraintVSs.Add(constraint);
                        }
                        
                    }
                }
                IEnumerable<object> groupedGateConstraint = null;
                if (constraintVSs.Count > 0)
                {
                    if(constraintVS is VerticalGateConstraint)
                    {
                        var verticalMeasurement = constraintVS.Gates.ToArray()[0].Axes[0].Measurement;
                        // Vertical candidates are grouped by the parameter name they show for the
                        // measurement on the first axis of the reference constraint's first gate.
                        groupedGateConstraint = constraintVSs.GroupBy(c => c.GetParameterDisplayName(verticalMeasurement), (key, constraints2) => new { Name = key, Count = constraints2.Count(), Constraints = constraints2.ToList() });
                    }
                    else if(constraintVS is StaggeredGateConstraint)
                    {
                        // Staggered candidates are grouped by display name, as in the first pass.
                        groupedGateConstraint = constraintVSs.GroupBy(c => c.DisplayName, (key, constraints2) => new { Name = key, Count = constraints2.Count(), Constraints = constraints2.ToList() });
                    }
                    foreach (var groupObj in groupedGateConstraint)
                    {
                        // The groups are held as IEnumerable<object> so both GroupBy branches fit
                        // one variable. CastObj is given a template of the same anonymous shape so
                        // Name, Count and Constraints can be read back.
                        var verticalConstraint = groupObj.CastObj(new { Name = String.Empty, Count = 0, Constraints = new List<GateConstraint>() });
                        if (verticalConstraint.Count > 1)
                        {
                            var item = new Common.ClickableParentMenuItem() { Header = verticalConstraint.Name, StaysOpenOnClick = true };
                            foreach (var submenuConstraint in verticalConstraint.Constraints)
                            {
                                var childChecked = link != null && link.LinkGateConstraintList.Contains(submenuConstraint);
                                if (link != null && link is LinkVerticalAndStaggeredGatesConstraint)
                                {
                                    childChecked = linkedList.FindAll(c => c.Contains(submenuConstraint)).Count == linkedList.Count;
                                }
                                item.Items.Add(new MenuItem() { Header = DataSetAndGateLabel(submenuConstraint, true), IsChecked = childChecked, IsCheckable = false, Tag = (submenuConstraint), StaysOpenOnClick = true });
                            }
                            this._Menu.Items.Add(item);
                        }
                        else
                        {
                            var verticalConstraintItem = verticalConstraint.Constraints.Single();
                            var childChecked = link != null && link.LinkGateConstraintList.Contains(verticalConstraintItem);
                            if (link != null && link is LinkVerticalAndStaggeredGatesConstraint)
                            {
                                if (linkedList.Count != 1)
                                {
                                    childChecked = linkedList.FindAll(c => c.Contains(verticalConstraintItem)).Count == linkedList.Count;
                                }
                                else
                                {
                                    IList<GateConstraint> linkedConstraintList = linkedList[0];
                                    childChecked = linkedConstraintList.Contains(verticalConstraintItem);
                                }

                            }
                            // A single vertical candidate is shown under its group name (the
                            // parameter name) rather than its display name.
                            this._Menu.Items.Add(new MenuItem() { Header = verticalConstraint.Name, IsChecked = childChecked, IsCheckable = false, Tag = verticalConstraintItem, StaysOpenOnClick = true });
                        }
                    }
                }
            }
            else
            {
                // Refresh path: the link is recomputed because earlier clicks may have changed it.
                // Only check marks and the vertical items are updated; the other items stay.
                var link = GetCommonQuadrantLink(this._CurrentState.GateConstraints);
                foreach (MenuItem item in this._Menu.Items)
                {
                    this.UpdateCheckedState(item, link);
                }
                this.UpdateVerticalGateMenuItem(link);
            }
        }

        /// <summary>
        /// Fills the menu for a selection of whole gates. A rebuild lists every other gate in the
        /// protocol that could join a link. A refresh only recomputes check marks against the link
        /// the selection shares.
        /// </summary>
        private void UpdateSimpleGate(bool sameState)
        {
            var gType = this._CurrentState.Gates[0].GetType();
            if (!sameState)
            {
                // update all
                this._Menu.Items.Clear();

                var link = GetCommonLink(this._CurrentState.Gates);
                // A candidate must have the first selected gate's runtime type and axis scale
                // type, must not be selected itself, and may carry only LinkedGateConstraint
                // constraints. Gates with no constraints pass the last test.
                var groupedGates = this._CurrentState.Host.WorklistEntry.Protocol.Gates.AllGates
                    .Where(g => g.GetType() == gType
                                && !this._CurrentState.Gates.Contains(g)
                                && !g.IsAutoGate //dont display in Import/Auto-Gate dataset
                                && g.IsGateAxisScaleTypeEqual(this._CurrentState.Gates[0])   //have same type of axes' scale
                                && g.Constraints.All(a => a is LinkedGateConstraint))
                    .GroupBy(g => g.Name, (key, gates) => new { Name = key, Count = gates.Count(), Gates = gates });

                foreach (var gateName in groupedGates)
                {
                    if (gateName.Count > 1)
                    {
                        var item = new Common.ClickableParentMenuItem() { Header = gateName.Name, StaysOpenOnClick = true };
                        foreach (var gate in gateName.Gates)
                        {
                            // A child is checked only when the link shared by all selected gates
                            // already contains it. Gates from a mixed or unlinked selection show
                            // unchecked.
                            item.Items.Add(new MenuItem() { Header = DataSetAndGateLabel(gate), IsChecked = link != null && link.Gates.Contains(gate), IsCheckable = false, Tag = (gate), StaysOpenOnClick = true });
                        }
                        this._Menu.Items.Add(item);
                    }
                    else
                    {
                        var gate = gateName.Gates.Single();
                        this._Menu.Items.Add(new MenuItem() { Header = gate.Name, IsChecked = link != null && link.Gates.Contains(gate), IsCheckable = false, Tag = (gate), StaysOpenOnClick = true });
                    }
                }
                // Update applies the same empty-menu rule again after this returns.
                this.Visibility = (this._Menu.Items.Count == 0) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            else
            {
                // Items keep their Tag gates, so recomputing the shared link is enough to refresh
                // every check mark.
                var common = GetCommonLink(this._CurrentState.Gates);
                foreach (MenuItem item in this._Menu.Items)
                {
                    UpdateCheckedState(item, common);
                }
            }
        }

        private bool IsGateConstraintAxisScaleTypeEqual(GateConstraint constraint1, GateConstraint constraint2)
        {
            return constraint1.IsGateConstraintAxisScaleTypeEqual(constraint2);
        }

        /// <summary>
        /// Walks parent items recursively and sets check marks on leaves only. A leaf is checked
        /// when the common link's Gates contain the gate in its Tag.
        /// </summary>
        private static void UpdateCheckedState(MenuItem item, LinkedGateConstraint link)
        {
            if (item is Common.ClickableParentMenuItem)
            {
                foreach (MenuItem child in item.Items)
                {
                    UpdateCheckedState(child, link);
                }
            }
            else
            {
                item.IsChecked = link != null && link.Gates.Contains(item.Tag as Gate);
            }
        }

        //for compatible between Vertical quadrant and Staggered quadrant
        private void UpdateCheckedState(MenuItem item, LinkMultiQuadrantGatesConstraint link)
        {
            // Parent items are recursed into. Each leaf recomputes the per-selection link lists
            // used during the rebuild.
            if (item is SELRODEX.Kaluza.UI.Common.ClickableParentMenuItem)
            {

                foreach (MenuItem child in item.Items)
                {
                    UpdateCheckedState(child, link);
                }
            }
            else
            {
                var linkVerticalStaggeredLink = link as LinkVerticalAndStaggeredGatesConstraint;
                List<IList<GateConstraint>> linkedList = new List<IList<GateConstraint>>();
                if(linkVerticalStaggeredLink != null)
                {
                    foreach (GateConstraint constraint in _CurrentState.GateConstraints)
                    {
                        IList<GateConstraint> linked = linkVerticalStaggeredLink.GetAllLinkConstarint(constraint);
                        // A selected constraint without links stops the loop. The leaf then keeps
                        // the check mark set for the previous constraint, or its old one if the
                        // first constraint has none.
                        if (linked.Count == 0)
                        {
                            linkedList.Clear();
                            break;
                        }
                        else
                        {
                            linkedList.Add(linked);
                            if(linkedList.Count != 1)
                            {
                                // The check mark is reassigned after every list is added. The
                                // value left after the last iteration is the one that applies to
                                // all lists collected so far.
                                item.IsChecked = linkedList.FindAll(c => c.Contains(item.Tag as GateConstraint)).Count == linkedList.Count;
                            }
                            else
                            {
                                IList<GateConstraint> linkedConstraintList = linkedList[0];
                                item.IsChecked = linkedConstraintList.Contains(item.Tag as GateConstraint);
                            }
                        }
                    }
                }
                else
                {
                    // For other multi-quadrant links, membership in LinkGateConstraintList
                    // decides.
                    item.IsChecked = link != null && link.LinkGateConstraintList.Contains(item.Tag as GateConstraint);
                }
                
            }
        }

        /// <summary>
        /// Removal runs before addition. Vertical items are dropped when a linked staggered
        /// constraint is non-standard, and added back when a plain staggered link is all standard.
        /// </summary>
        private void UpdateVerticalGateMenuItem(LinkMultiQuadrantGatesConstraint link)
        {
            if (link == null) return;
            RemoveVerticalMenuItem(link);
            AddVerticalMenuItem(link);
        }

        private void AddVerticalMenuItem(LinkMultiQuadrantGatesConstraint link)
        {
            var linkVerticalStaggeredLink = link as LinkVerticalAndStaggeredGatesConstraint;
            //if gate is staggered
            if (linkVerticalStaggeredLink == null && link.LinkGateConstraintList[0] is StaggeredGateConstraint)
            {
                var linkedGates = link.LinkGateConstraintList;
                var isStandardCombination = true;
                foreach (var linkedGate in linkedGates)
                {
                    StaggeredGateConstraint staggeredGate = linkedGate as StaggeredGateConstraint;
                    if (!staggeredGate.IsStandardQuadrant)
                    {
                        isStandardCombination = false;
                        break;
                    }
                }
                // Vertical candidates are offered only when every linked staggered constraint is a
                // standard quadrant.
                if (isStandardCombination)
                {
                    var constraints = new List<GateConstraint>();
                    GateConstraint constraintVertical = this._CurrentState.GateConstraints[0];
                    foreach (var gate in this._CurrentState.Host.WorklistEntry.Protocol.Gates.AllGates)
                    {
                        foreach (var constraint in gate.Constraints)
                        {
                            if (constraint is VerticalGateConstraint)
                            {
                                // The same filter as the rebuild's second pass, restricted to
                                // vertical constraints and compared with the first selected
                                // constraint.
                                if (!constraints.Contains(constraint) && !this._CurrentState.GateConstraints.Contains(constraint) && GateConstraint.IsGateAxisScaleAndMeasurementTypeEqual(constraint, constraintVertical))
                                    constraints.Add(constraint);
                            }
                        }
                    }
                    IEnumerable<object> groupedGateConstraint = null;
                    if (constraints.Count > 0)
                    {
                        // Grouping by display name happens only when the reference constraint is
                        // staggered.
                        if (constraintVertical is StaggeredGateConstraint)
                        {
                            groupedGateConstraint = constraints.GroupBy(c => c.DisplayName, (key, constraints2) => new { Name = key, Count = constraints2.Count(), Constraints = constraints2.ToList() });
                        }
                        foreach (var groupObj in groupedGateConstraint)
                        {
                            var verticalConstraint = groupObj.CastObj(new { Name = String.Empty, Count = 0, Constraints = new List<GateConstraint>() });
                            if (verticalConstraint.Count > 1)
                            {
                                // An existing submenu is reused when its header matches and it
                                // already holds a vertical child. Otherwise a new submenu is
                                // created and is added to the menu below.
                                var item = this._Menu.Items.OfType<Common.ClickableParentMenuItem>().FirstOrDefault(m => verticalConstraint.Name.Equals(m.Header) && m.Items.OfType<MenuItem>().Any(c => c.Tag is VerticalGateConstraint))
                                    ?? new Common.ClickableParentMenuItem() { Header = verticalConstraint.Name, StaysOpenOnClick = true };
                                foreach (var submenuConstraint in verticalConstraint.Constraints)
                                {
                                    //vertical link exists
                                    var verticalItemExists = false;
                                    // Children are matched by their dataset-and-gate label so
                                    // repeated refreshes do not add the same vertical entry twice.
                                    foreach (var itemObj in item.Items)
                                    {
                                        var menuItem = (MenuItem)itemObj;
                                        if (menuItem.Tag is VerticalGateConstraint)
                                        {
                                            //finded vertical gated that will be added;
                                            if (menuItem.Header.Equals(DataSetAndGateLabel(submenuConstraint, true)))
                                            {
                                                verticalItemExists = true;
                                                break;
                                            }
                                        }

                                    }
                                    if (!verticalItemExists)
                                    {
                                        item.Items.Add(new MenuItem() { Header = DataSetAndGateLabel(submenuConstraint, true), IsChecked = link != null && link.LinkGateConstraintList.Contains(submenuConstraint), IsCheckable = false, Tag = (submenuConstraint), StaysOpenOnClick = true });
                                    }

                                }
                                // A reused submenu is already in the menu. Only a newly created
                                // one is appended.
                                if (!this._Menu.Items.Contains(item))
                                    this._Menu.Items.Add(item);

                            }
                            else
                            {
                                var verticalConstraintItem = verticalConstraint.Constraints.Single();
                                var verticalItemExists = false;
                                // Single vertical entries live at top level, so they are matched
                                // there by tag type and header.
                                foreach (var itemObj in this._Menu.Items)
                                {
                                    var menuItem = (MenuItem)itemObj;
                                    if (menuItem.Tag is VerticalGateConstraint)
                                    {
                                        //finded vertical gated that will be added;
                                        if (menuItem.Header.Equals(verticalConstraint.Name))
                                        {
                                            verticalItemExists = true;
                                            break;
                                        }
                                    }

                                }
                                if (!verticalItemExists)
                                {
                                    this._Menu.Items.Add(new MenuItem() { Header = verticalConstraint.Name, IsChecked = link != null && link.LinkGateConstraintList.Contains(verticalConstraintItem), IsCheckable = false, Tag = verticalConstraintItem, StaysOpenOnClick = true });
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes top-level vertical items when any staggered constraint in the link is not a
        /// standard quadrant. Entries in the link of other types are ignored.
        /// </summary>
        private void RemoveVerticalMenuItem(LinkMultiQuadrantGatesConstraint link)
        {
            //all staggered is standard, remove vertical item because it can be added in other staggered
            var linkedGates = link.LinkGateConstraintList;
            var isStandardCombination = true;
            foreach (var linkedGate in linkedGates)
            {
                if (linkedGate is StaggeredGateConstraint)
                {
                    StaggeredGateConstraint staggeredGate = linkedGate as StaggeredGateConstraint;
                    if (!staggeredGate.IsStandardQuadrant)
                    {
                        isStandardCombination = false;
                        break;
                    }
                }
            }
            if (!isStandardCombination)
            {
                // Iterates backwards so each removal does not shift items still to be visited.
                // Parent items without a vertical Tag, and their children, are left in place.
                for (int i = this._Menu.Items.Count - 1; i >= 0; i--)
                {
                    MenuItem menuItem = (MenuItem)this._Menu.Items[i];
                    if (menuItem.Tag is VerticalGateConstraint)
                    {
                        this._Menu.Items.Remove(menuItem);
                    }
                }
            }

        }
        /// <summary>
        /// Takes the first LinkedGateConstraint of the first gate and keeps it only if every gate's
        /// first linked constraint is the same object. Example: A and B both on L gives L; if B has
        /// none or another link, the result is null. The list must be non-empty.
        /// </summary>
        private static LinkedGateConstraint GetCommonLink(IList<Gate> gates)
        {
            var common = gates[0].Constraints.FirstOrDefault(b => b is LinkedGateConstraint) as LinkedGateConstraint;
            if (common != null)
            {
                foreach (var gate in gates)
                {
                    if (gate.Constraints.FirstOrDefault(b => b is LinkedGateConstraint) != common)
                    {
                        common = null;
                        break;
                    }
                }
            }
            return common;
        }
        /// <summary>
        /// Same rule as GetCommonLink, applied to the first gate of each constraint and comparing
        /// multi-quadrant links. Both the list and each constraint's gates must be non-empty.
        /// </summary>
        private static LinkMultiQuadrantGatesConstraint GetCommonQuadrantLink(IList<GateConstraint> gateConstraints)
        {
            var common = gateConstraints[0].Gates.ToArray()[0].Constraints.FirstOrDefault(b => b is LinkMultiQuadrantGatesConstraint) as LinkMultiQuadrantGatesConstraint;
            if (common != null)
            {
                foreach (var constraint in gateConstraints)
                {
                    if (constraint.Gates.ToArray()[0].Constraints.FirstOrDefault(b => b is LinkMultiQuadrantGatesConstraint) != common)
                    {
                        common = null;
                        break;
                    }
                }
            }
            return common;
        }

        private static String DataSetAndGateLabel(Gate gate)
        {
            // DataSetRef.Index is zero-based; the label shows it plus one, so the first dataset
            // appears as 1.
            return String.Format(CultureInfo.CurrentCulture, UIResources.Sheet_DataSetAndGate, gate.DataSetRef.Index + 1, gate.Name);
        }

        /// <summary>
        /// Only the constraint's first gate gives the dataset number. In multi-quadrant mode the
        /// constraint's display name replaces the gate name. A constraint without gates yields an
        /// empty string.
        /// </summary>
        private static String DataSetAndGateLabel(GateConstraint gateConstraint, Boolean isMultiQuadrant)
        {
            String dsGateLabel;
            if (!isMultiQuadrant)
            {
                dsGateLabel = gateConstraint.Gates.Select(gate => String.Format(CultureInfo.CurrentCulture, UIResources.Sheet_DataSetAndGate, gate.DataSetRef.Index + 1, gate.Name)).FirstOrDefault();
            }
            else
            {
                dsGateLabel = gateConstraint.Gates.Select(gate => String.Format(CultureInfo.CurrentCulture, UIResources.Sheet_DataSetAndGate, gate.DataSetRef.Index + 1, gateConstraint.DisplayName)).FirstOrDefault();
            }
            return dsGateLabel ?? String.Empty;
        }

        /// <summary>
        /// Turns a menu click into model actions. A parent toggles all of its children together,
        /// and a leaf toggles its own Tag. The action is chosen from the current check marks.
        /// </summary>
        private void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            if (this._CurrentState == null)
                return;

            // Parent click: if every child is checked, all of them are unlinked. Otherwise all are
            // linked, including children already linked, and the CompoundAction runs them as one
            // action.
            var item = e.Source as Common.ClickableParentMenuItem;
            if (item != null)
            {
                // update all child checked states
                CompoundAction action = null;
                if (this._CurrentState.Gates.Count > 0)
                {
                    // Whole-gate selection: the state's own gate selection is the link source.
                    var ss = this._CurrentState.GateSelection;
                    if (item.AreAllChildrenChecked)
                    {
                        action = new CompoundAction(UIResources.Sheet_UnlinkMultipleGates);
                        foreach (MenuItem child in item.Items)
                        {
                            action.Add(new Actions.UnlinkGatesAction(ss, (Gate)child.Tag));
                        }
                    }
                    else
                    {
                        action = new CompoundAction(UIResources.Sheet_LinkMultipleGates);
                        foreach (MenuItem child in item.Items)
                        {
                            action.Add(new Actions.LinkGatesAction(ss, (Gate)child.Tag));
                        }
                    }
                    this._CurrentState.Host.Model.Execute(action);
                }
                else
                {
                    //get gate object of gate constraint
                    var gates = new List<Gate>();
                    // Constraint selection: a selection is built from the first gate of each
                    // selected constraint, and each child's constraint is passed with it.
                    foreach (var constraint in _CurrentState.GateConstraints)
                    {
                        gates.Add(constraint.Gates.ToArray()[0]);
                    }
                    var ss = new Common.Actions.GateSelection(gates);

                    if (item.AreAllChildrenChecked)
                    {
                        action = new CompoundAction(UIResources.Sheet_UnlinkMultipleGates);
                        foreach (MenuItem child in item.Items)
                        {
                            //for multiple quad linking
                            var constraint = child.Tag as GateConstraint;
                            action.Add(new Actions.UnlinkMultiQuadrantGatesAction(ss, constraint));
                        }
                    }
                    else
                    {
                        action = new CompoundAction(UIResources.Sheet_LinkMultipleGates);
                        foreach (MenuItem child in item.Items)
                        {
                            //for multiple quad linking
                            var constraint = child.Tag as GateConstraint;
                            action.Add(new Actions.LinkMultiQuadrantGatesAction(ss, constraint));
                        }
                    }
                    this._CurrentState.Host.Model.Execute(action);
                }
            }
            else
            {
                // Leaf click: the check mark reflects the current link, so a checked item is
                // unlinked and an unchecked one is linked.
                var menuItem = (MenuItem)e.Source;
                //for simple gate linking
                if (this._CurrentState.Gates.Count > 0)
                {
                    IAction action;
                    var ss = this._CurrentState.GateSelection;
                    var gate = (Gate)menuItem.Tag;
                    if (menuItem.IsChecked)
                    {
                        action = new Actions.UnlinkGatesAction(ss, gate);
                    }
                    else
                    {
                        action = new Actions.LinkGatesAction(ss, gate);
                    }
                    this._CurrentState.Host.Model.Execute(action);
                }
                else
                {
                    //get gate object of gate constraint
                    var gates = new List<Gate>();
                    foreach (var constraint in _CurrentState.GateConstraints)
                    {
                        gates.Add(constraint.Gates.ToArray()[0]);
                    }
                    var ss = new Common.Actions.GateSelection(gates);
                    IAction action;
                    //for multiple quad linking
                    var gateConstraint = menuItem.Tag as GateConstraint;
                    if (menuItem.IsChecked)
                    {
                        action = new Actions.UnlinkMultiQuadrantGatesAction(ss, gateConstraint);
                    }
                    else
                    {
                        action = new Actions.LinkMultiQuadrantGatesAction(ss, gateConstraint);
                    }
                    this._CurrentState.Host.Model.Execute(action);
                }
            }

            // Items stay open on click. Because the state is the same object, Update takes the
            // refresh path and the check marks reflect the action just executed.
            if (this._Menu.IsOpen)
            {
                Update(this._CurrentState);
            }
        }

        /// <summary>
        /// Opens the menu using the placement target and mode set in the constructor.
        /// </summary>
        private void SelectLinkedGatesClick(object sender, RoutedEventArgs e)
        {
            _Menu.IsOpen = true;
        }
    }
}
