/*
 * Shows and edits the position of one or more selected quadrant gates through an X box and a Y
 * box. Update fills the boxes from the selection's constraints, and GateBoxValueChanged sends the
 * user's edits back to the host model as a ModifyRectangularGateAction. The two methods share
 * _CurrentState. The _Updating flag stops the boxes' change events from echoing Update's own
 * writes back as edits.
 */
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using Kaluza.UI.Common.Controls;
    using Kaluza.UI.Sheet;
    using Kaluza.UI.Sheet.Actions;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for QuadrantDataPage.xaml
    /// </summary>
    public partial class QuadrantDataPage : BaseDataRadialPage
    {
        /// <summary>
        /// Last selection given to Update; while it is null, box edits are ignored.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// True only while Update is writing the boxes.
        /// </summary>
        private bool _Updating;

        #region Public Methods

        public QuadrantDataPage()
        {
            this.InitializeComponent();
            this.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(this.ButtonClicked)); // handle buttons
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;       // stop button clicks propagating up the visual tree.
        }

        //------------------------------------------------------------------------------

        public override void Update(SelectionState state)
        {
            this._CurrentState = state;
            this._LinkedGatesComponent.Update(state);
            if (state == null) { return; }

            // The cast assumes every constraint is a QuadrantGateConstraint. The first one seeds x
            // and y, and the loop, which visits it again, folds each constraint's X and Y into the
            // running values with MergeValues.
            QuadrantGateConstraint constraint = (QuadrantGateConstraint)this._CurrentState.GateConstraints[0];
            double? x = constraint.X, y = constraint.Y;

            foreach (QuadrantGateConstraint shift in this._CurrentState.GateConstraints)
            {
                x = RadialMenuUtilities.MergeValues(x, shift.X);
                y = RadialMenuUtilities.MergeValues(y, shift.Y);
            }

            // The finally block resets the flag even if setting a box throws; otherwise every
            // later user edit would be ignored.
            try
            {
                this._Updating = true;
                this._XPositionBox.Value = x;
                this._YPositionBox.Value = y;
            }
            finally
            {
                this._Updating = false;
            }
        }

        private void GateBoxValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Skips changes caused by Update itself and changes made when there is no selection.
            if (this._Updating || this._CurrentState == null) { return; }

            // The action targets the LowerLeft gate of each quadrant and sends the current values
            // of both boxes, not just the one that changed.
            this._CurrentState.Host.Model.Execute(
                new ModifyRectangularGateAction(
                    this._CurrentState.GetQuadSelection(a => ((QuadrantGateConstraint)a).LowerLeft), null, null, this._XPositionBox.Value, this._YPositionBox.Value, RadialMenuUtilities.IsNewInteraction()
                    ));
        }

        #endregion
    }
}
