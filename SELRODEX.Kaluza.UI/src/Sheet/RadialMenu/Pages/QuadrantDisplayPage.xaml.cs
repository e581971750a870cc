/*
 * Splits a selection of quadrant, hinged and staggered gate constraints into four per-corner
 * selections and passes each one to its display control. Each matching constraint adds its four
 * corner gates to the matching lists. The selection type is built up as Rectangle for quadrants
 * and Polygon for hinged or staggered constraints, so a mixed selection carries both flags. Each
 * corner control gets a new SelectionState that keeps the host, sheet items and affected data sets
 * but holds only that corner's gates.
 */
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    using SELRODEX.Kaluza.Model;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for QuadrantDisplayPage.xaml
    /// </summary>
    public partial class QuadrantDisplayPage : BaseDisplayRadialPage
    {
        #region Public Methods

        public QuadrantDisplayPage()
        {
            this.InitializeComponent();
        }

        public override void Update(SelectionState state)
        {
            // A null selection clears all four corner controls.
            if (state == null)
            {
                this._LowerLeft.Update(null);
                this._UpperLeft.Update(null);
                this._UpperRight.Update(null);
                this._LowerRight.Update(null);
                return;
            }

            List<Gate> lowerLefts = new List<Gate>(), lowerRights = new List<Gate>(), upperLefts = new List<Gate>(), upperRights = new List<Gate>();
            // Starts as None; if no constraint matches any of the three types, it stays None and
            // all four lists stay empty.
            SelectionType st = SelectionType.None;
            foreach (GateConstraint gateConstraint in state.GateConstraints)
            {
                // Each of the three as-casts is tested on its own; a constraint that matches none
                // of them adds nothing.
                QuadrantGateConstraint quadrant = gateConstraint as QuadrantGateConstraint;
                if (quadrant != null)
                {
                    // Example: one quadrant and one hinged constraint give Rectangle | Polygon,
                    // and each corner list holds two gates in constraint order.
                    st |= SelectionType.Rectangle;
                    lowerLefts.Add(quadrant.LowerLeft);
                    lowerRights.Add(quadrant.LowerRight);
                    upperLefts.Add(quadrant.UpperLeft);
                    upperRights.Add(quadrant.UpperRight);
                }

                HingedGateConstraint hinged = gateConstraint as HingedGateConstraint;
                if (hinged != null)
                {
                    st |= SelectionType.Polygon;
                    lowerLefts.Add(hinged.LowerLeft);
                    lowerRights.Add(hinged.LowerRight);
                    upperLefts.Add(hinged.UpperLeft);
                    upperRights.Add(hinged.UpperRight);
                }

                StaggeredGateConstraint staggered = gateConstraint as StaggeredGateConstraint;
                if (staggered != null)
                {
                    st |= SelectionType.Polygon;
                    lowerLefts.Add(staggered.LowerLeft);
                    lowerRights.Add(staggered.LowerRight);
                    upperLefts.Add(staggered.UpperLeft);
                    upperRights.Add(staggered.UpperRight);
                }
            }

            // All four corners share the same selection type, taken from the whole selection
            // rather than from each corner.
            this._LowerLeft.Update(new SelectionState(state.Host, st, state.SheetItems, lowerLefts, state.AffectedDataSets));
            this._UpperLeft.Update(new SelectionState(state.Host, st, state.SheetItems, upperLefts, state.AffectedDataSets));
            this._UpperRight.Update(new SelectionState(state.Host, st, state.SheetItems, upperRights, state.AffectedDataSets));
            this._LowerRight.Update(new SelectionState(state.Host, st, state.SheetItems, lowerRights, state.AffectedDataSets));
        }

        #endregion
    }
}
