/*
 * Radial-menu page that shows the four flex positions of the selected staggered gates in numeric
 * boxes and turns edits back into gate modifications. Update reads the positions from every
 * StaggeredGateConstraint in the selection, converts them to display units, and fills the boxes
 * and their limits while _updating is set. ValueChanged ignores those programmatic changes,
 * converts the edited box back from display to world to logical units, and executes a
 * ModifyStaggeredGateAction. Top and bottom positions use AxisX, and left and right use AxisY, in
 * both directions.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Controls;
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	public partial class StaggeredDataPage : BaseGateDataRadialPage
	{
		/// <summary>
		/// True while Update writes to the boxes, so the resulting ValueChanged events are not sent
		/// back to the model as edits.
		/// </summary>
		private bool _updating;

		public StaggeredDataPage()
		{
			this.InitializeComponent();
			this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
		}

		protected override Model.Gate RepresentativeGate
		{
			get
			{
				// The first constraint's LowerLeft gate stands for the whole selection.
				var constraint = SelectionState.GateConstraints[0] as StaggeredGateConstraint;
				return constraint.LowerLeft;
			}
		}

		private void ButtonClicked(object sender, RoutedEventArgs e)
		{
			// Marks every button click inside the page as handled so it does not bubble further
			// up.
			e.Handled = true;
		}

		public override void Update(SelectionState state)
		{
			this.currentState = state;
			this._LinkedGatesComponent.Update(state);

			// The linked-gates component is updated even for a null state, while the boxes are
			// left unchanged.
			if (state == null)
				return;

            var Cons = (StaggeredGateConstraint)SelectionState.GateConstraints[0];

            double? LPosition = Cons.LeftFlexPosition;
            double? RPosition = Cons.RightFlexPosition;
            double? TPosition = Cons.UpperFlexPosition;
            double? BPosition = Cons.LowerFlexPosition;
            // The loop includes the first constraint again, so a single selected gate is merged
            // with itself; with several, each position is folded through MergeValues.
            foreach (GateConstraint Con in SelectionState.GateConstraints)
            {
                var SCons = (StaggeredGateConstraint)Con;
                LPosition = LPosition.MergeValues(SCons.LeftFlexPosition);
                RPosition = RPosition.MergeValues(SCons.RightFlexPosition);
                TPosition = TPosition.MergeValues(SCons.UpperFlexPosition);
                BPosition = BPosition.MergeValues(SCons.LowerFlexPosition);
            }

		    try {
				this._updating = true;
                this.UpdateBoxLimit(Cons);
                // A null position reaches its box as null; only present values are converted to
                // display units.
                if (TPosition != null)
                {
	                TPosition = this.WorldToDisplay(TPosition.Value, this.AxisX);
                }
                if (BPosition != null)
                {
	                BPosition = this.WorldToDisplay(BPosition.Value, this.AxisX);
                }
                if (LPosition != null)
                {
	                LPosition = this.WorldToDisplay(LPosition.Value, this.AxisY);
                }
                if (RPosition != null)
                {
	                RPosition = this.WorldToDisplay(RPosition.Value, this.AxisY);
                }
                this._TopPositionBox.Value = TPosition;
                this._BottomPositionBox.Value = BPosition;
                this._LeftPositionBox.Value = LPosition;
                this._RightPositionBox.Value = RPosition;
			}
			finally {
				// Reset in finally so an exception cannot leave the page ignoring user edits.
				this._updating = false;
			}
		}

		private void ValueChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<double>> e)
		{

			if (this._updating || this.currentState == null)
				return;
            double? LeftX = null;
            double? RightX = null;
            double? TopY = null;
            double? BottomY = null;

            // Only the box that raised the event contributes a value, and the other three are
            // passed to the action as null; a cleared box also gives null.
            if (ReferenceEquals(sender, _LeftPositionBox))
            {
                if (_LeftPositionBox.Value != null)
                {
                    LeftX = _LeftPositionBox.Value;
                    if (LeftX!=null)
                    {
                        LeftX=DisplayToWorld(LeftX.Value,this.AxisY);
                    }
                    // Converts in two steps: DisplayToWorld first, then the axis's WorldToLogical,
                    // giving the value in logical units.
                    LeftX = AxisY.WorldToLogical(LeftX.Value);
                }
            }

            if (ReferenceEquals(sender, _RightPositionBox))
            {
                if (_RightPositionBox.Value != null)
                {
                    RightX = _RightPositionBox.Value;
                    if (RightX != null)
                    {
                        RightX = DisplayToWorld(RightX.Value, this.AxisY);
                    }
                    RightX = AxisY.WorldToLogical(RightX.Value);
                }
            }

            if (ReferenceEquals(sender, _BottomPositionBox))
            {
                if (_BottomPositionBox.Value != null)
                {
                    BottomY = _BottomPositionBox.Value;
                    if (BottomY != null)
                    {
                        BottomY = DisplayToWorld(BottomY.Value, this.AxisX);
                    }
                    BottomY = AxisX.WorldToLogical(BottomY.Value);
                }
            }

            if (ReferenceEquals(sender, _TopPositionBox))
            {
                if (_TopPositionBox.Value != null)
                {
                    TopY = _TopPositionBox.Value;
                    if (TopY != null)
                    {
                        TopY = DisplayToWorld(TopY.Value, this.AxisX);
                    }
                    TopY = AxisX.WorldToLogical(TopY.Value);
                }
            }

			// The action targets the UpperLeft gate of each selected constraint, and
			// IsNewInteraction is passed through as is.
			SelectionState.Host.Model.Execute(new ModifyStaggeredGateAction(SelectionState.GetQuadSelection(a => (a as StaggeredGateConstraint).UpperLeft), RadialMenuUtilities.IsNewInteraction(), LeftX, RightX,BottomY, TopY));
		}
        private void UpdateBoxLimit(GateConstraint obj)
        {

            // These constant logical limits are used only when obj is not a
            // StaggeredGateConstraint, and they are not converted to display units.
            double Min = Constants.MinimumLogicalValue;
            double Max = Constants.MaximumLogicalValue;
            double MinY = Constants.MinimumLogicalValue;
            double MaxY = Constants.MaximumLogicalValue;


            var point = obj as StaggeredGateConstraint;
            if (point != null)
                {
                    Min = AxisX.CoefficientMin;
                    Max = AxisX.CoefficientMax;
                    MinY = AxisY.CoefficientMin;
                    MaxY = AxisY.CoefficientMax;
                    Min = WorldToDisplay(Min, this.AxisX);
                    Max = WorldToDisplay(Max, this.AxisX);
                    MinY = WorldToDisplay(MinY, this.AxisY);
                    MaxY = WorldToDisplay(MaxY, this.AxisY);
                }
            // The top and bottom boxes take the AxisX range and the left and right boxes the AxisY
            // range, matching the axes Update uses for them.
            _TopPositionBox.Minimum = Min;
            _TopPositionBox.Maximum = Max;
            _BottomPositionBox.Minimum = Min;
            _BottomPositionBox.Maximum = Max;
            _LeftPositionBox.Minimum = MinY;
            _LeftPositionBox.Maximum = MaxY;
            _RightPositionBox.Minimum = MinY;
            _RightPositionBox.Maximum = MaxY;
            // The precision comes from the first selected sheet item's protocol: 4 decimal places
            // in Legacy scale mode, 2 otherwise.
            if (SelectionState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
            {
                _LeftPositionBox.DecimalPlaces = 4;
                _RightPositionBox.DecimalPlaces = 4;
                _TopPositionBox.DecimalPlaces = 4;
                _BottomPositionBox.DecimalPlaces = 4;
            }
            else
            {
                _LeftPositionBox.DecimalPlaces = 2;
                _RightPositionBox.DecimalPlaces = 2;
                _TopPositionBox.DecimalPlaces = 2;
                _BottomPositionBox.DecimalPlaces = 2;
            }

        }
	}
}
