/*
 * Display page for vertical gates. Update splits each vertical constraint into its Left and Right
 * gate, then gives each side its own child control through a new SelectionState. That state reuses
 * the host, sheet items and affected data sets, but holds only that side's gates.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for VerticalGateDisplayPage.xaml
    /// </summary>
    public partial class VerticalGateDisplayPage : BaseDisplayRadialPage
    {
        public VerticalGateDisplayPage()
            : base()
        {
            this.InitializeComponent();
        }

        public override void Update(SelectionState state)
        {
            if (state == null)
            {
                // A null state clears both child controls.
                this._Left.Update(null);
                this._Right.Update(null);
                return;
            }

            List<Gate> left = new List<Gate>();
            List<Gate> right = new List<Gate>();

            SelectionType type = SelectionType.None;
            foreach (GateConstraint constraint in state.GateConstraints)
            {
                // Constraints that are not vertical are skipped, so if none are vertical the type
                // stays None and both gate lists are empty.
                VerticalGateConstraint vertical = constraint as VerticalGateConstraint;

                if (vertical != null)
                {
                    // Sets the Vertical flag with |= and leaves any other bits of the type
                    // unchanged.
                    type |= SelectionType.Vertical;

                    left.Add(vertical.Left);
                    right.Add(vertical.Right);
                }
            }

            this._Left.Update(new SelectionState(state.Host, type, state.SheetItems, left, state.AffectedDataSets));
            this._Right.Update(new SelectionState(state.Host, type, state.SheetItems, right, state.AffectedDataSets));
        }
    }
}
