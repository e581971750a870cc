namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    using System.Windows;
    using System.Windows.Controls;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.UI.Sheet.Actions;
    using SELRODEX.Kaluza.Model;

    /// <summary>
    /// Represents the histogram scale page of the radial menu.
    /// </summary>
    public partial class OverlayBinScalePageComponent : BaseDataRadialPage
    {
        /// <summary>
        /// The current state.
        /// </summary>
        private SelectionState _CurrentState;

        /// <summary>
        /// A flag indicating whether the radio button are being updated.
        /// </summary>
        private bool _Updating;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlayBinScalePageComponent"/> class.
        /// </summary>
        public OverlayBinScalePageComponent()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Updates the radial menu using the specified state.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void Update(SelectionState state)
        {
            // The Y-axis block is updated even with a null state so it can clear itself.
            this._CurrentState = state;
            this._YAxisMaximumBlock.Update(this._CurrentState);

            if (this._CurrentState == null)
            {
                return;
            }

            // Starting from the first item and merging every item, including the first again,
            // gives one common scale; a mixed result leaves no button checked.
            BinScale? binScale = RadialMenuUtilities.GetBinScale(this._CurrentState.SheetItems[0].Item);

            foreach (SheetItemNode node in this._CurrentState.SheetItems)
            {
                binScale = RadialMenuUtilities.MergeValues(binScale, RadialMenuUtilities.GetBinScale(node.Item));
            }

            try
            {
                // The flag stops the Checked handlers raised by these assignments from running the
                // scale action again.
                this._Updating = true;
                this._PercentRadioButton.IsChecked = binScale == BinScale.Percent;
                this._CountRadioButton.IsChecked = binScale == BinScale.Count;
                this._PercentMaxRadioButton.IsChecked = binScale == BinScale.PercentMax;
            }
            finally
            {
                this._Updating = false;
            }
        }

        /// <summary>
        /// Handles the Checked event of the ScaleRadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void ScaleRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Ignore events raised during Update or before any selection exists.
            if (this._CurrentState == null || this._Updating)
            {
                return;
            }

            BinScale? binScale = null;
            if (this._CountRadioButton.IsChecked != null && (bool)this._CountRadioButton.IsChecked)
            {
                binScale = BinScale.Count;
            }
            else if (this._PercentRadioButton.IsChecked != null && (bool)this._PercentRadioButton.IsChecked)
            {
                binScale = BinScale.Percent;
            }
            else if (this._PercentMaxRadioButton.IsChecked != null && this._PercentMaxRadioButton.IsChecked == true)
            {
                binScale = BinScale.PercentMax;
            }

            // Execute an action that sets the histogram scale.
            if (binScale.HasValue)
            {
                // The chosen scale is applied to the whole selection through one model action.
                this._CurrentState.Host.Model.Execute(new SetHistogramScaleAction(this._CurrentState.SheetItemSelection, (BinScale)binScale));
            }
        }
    }
}
