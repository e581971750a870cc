/*
 * Radial-menu page that shows and edits the X position of the vertical gates in the current
 * selection. Update stores the selection state, merges the X of every vertical constraint through
 * RadialMenuUtilities.MergeValues, remembers the first constraint's Y, then sets the box range and
 * value while _updating is true. Because of that flag, GateBoxValueChanged ignores those
 * programmatic writes and reacts only to user edits. A user edit is converted from display to
 * world to logical coordinates and executed on the model as a ModifyLinearGateAction.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for VerticalGateDataPage.xaml
    /// </summary>
    public partial class VerticalGateDataPage : BaseGateDataRadialPage
    {
        /// <summary>
        /// True only while Update writes the box, so those writes are not turned into model
        /// actions.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Y of the first constraint, captured in Update and passed unchanged with every X edit.
        /// </summary>
        private double? _yPos;

        protected override Gate RepresentativeGate
        {
            get
            {
                VerticalGateConstraint constraint = this.currentState.GateConstraints[0] as VerticalGateConstraint;

                return constraint.Left;
            }
        }

        public VerticalGateDataPage()
            : base()
        {
            this.InitializeComponent();
            // Registered on the page, so clicks bubbling up from child buttons reach
            // ButtonClicked, which marks them handled and stops them at this page.
            this.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            // Stored before the null check, so a null state also clears currentState, and
            // GateBoxValueChanged then returns early.
            this.currentState = state;

            this._LinkedGatesComponent.Update(state);

            if (state == null)
            {
                return;
            }

            this._LinkedGatesComponent.Update(state);
            VerticalGateConstraint first = ((VerticalGateConstraint)this.currentState.GateConstraints[0]);
            // Merging starts from the first constraint's X, and the loop below merges that first
            // constraint again together with the rest.
            double? curX = first.X;
            this._yPos = first.Y;
            foreach (GateConstraint gateConstraint in this.currentState.GateConstraints)
            {
                VerticalGateConstraint vertical = ((VerticalGateConstraint)gateConstraint);
                curX = RadialMenuUtilities.MergeValues(curX, vertical.X);
            }

            // finally always clears _updating, even if a limit or value update throws; otherwise
            // later user edits would be ignored.
            try
            {
                this._updating = true;
                this.UpdateBoxLimit(first);
                this.UpdateBoxValue(curX);
            }
            finally
            {
                this._updating = false;
            }
        }

        private void UpdateBoxValue(double? xPos)
        {
            // A null position is passed to the box unconverted.
            if (xPos.HasValue)
            {
                xPos = WorldToDisplay(xPos.Value, this.AxisX);
            }

            this._XPositionBox.Value = xPos;
        }

        private void GateBoxValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this._updating || this.currentState == null)
            {
                return;
            }

            double? xPos = this._XPositionBox.Value;

            if (this.currentState.GateConstraints[0] is VerticalGateConstraint)
            {
                if (xPos.HasValue)
                {
                    // User input is in display units: it is converted to world units and then to a
                    // logical axis value before building the action.
                    xPos = DisplayToWorld(xPos.Value, this.AxisX);
                }

                if (xPos.HasValue)
                {
                    xPos = this.AxisX.WorldToLogical(xPos.Value);
                }
            }

            ((BaseModel)this.currentState.Host.Model).Execute(new ModifyLinearGateAction(this.currentState.GetVerticalSelection((a) => ((VerticalGateConstraint)a).Left), null, xPos, this._yPos, RadialMenuUtilities.IsNewInteraction()));
        }

        private void UpdateBoxLimit(GateConstraint obj)
        {
            // Default range, which is replaced by the X axis coefficient range, in display units,
            // whenever the constraint is vertical.
            double min = Constants.MinimumLogicalValue;
            double max = Constants.MaximumLogicalValue;

            if (obj is VerticalGateConstraint)
            {
                min = this.AxisX.CoefficientMin;
                max = this.AxisX.CoefficientMax;
                min = WorldToDisplay(min, this.AxisX);
                max = WorldToDisplay(max, this.AxisX);
            }

            this._XPositionBox.Minimum = min;
            this._XPositionBox.Maximum = max;
            // Legacy scale mode, read from the first sheet item's protocol, shows four decimal
            // places; every other mode shows two.
            if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
            {
                this._XPositionBox.DecimalPlaces = 4;
            }
            else
            {
                this._XPositionBox.DecimalPlaces = 2;
            }
        }
    }
}
