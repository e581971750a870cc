using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for BinScalePageComponent.xaml
    /// </summary>
    public partial class BinScalePageComponent : BaseDataRadialPage
    {
        SelectionState _CurrentState;
        /// <summary>
        /// Flag to prevent circular update loop; set if the page is in update
        /// phase.
        /// </summary>
        bool _Updating;

        /// <summary>
        /// Constructor
        /// </summary>
        public BinScalePageComponent()
        {
            InitializeComponent();
        }
    
        /// <summary>
        /// Updates the bin and y axis max  for plots
        /// </summary>
        /// <param name="state"></param>
        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            _YAxisMaximumBlock.Update(_CurrentState);
            // Deal with this gracefully ...
            if (_CurrentState == null)
                return;

            // get bin scale and set up radio buttons
            // this is a collapse - should all be the same value
            BinScale? scale = RadialMenuUtilities.GetBinScale(_CurrentState.SheetItems[0].Item);
            // Starts from the first item and merges again over the whole list, so the first item
            // is counted twice. That does not change the result, because identical values still
            // merge to the same value.
            foreach (SheetItemNode item in _CurrentState.SheetItems)
            {
                scale = RadialMenuUtilities.MergeValues<BinScale>(scale, RadialMenuUtilities.GetBinScale(item.Item));
            }
            try
            {
                _Updating = true;
                // Mixed scales merge to null, and then neither button is checked.
                _PercentRadioButton.IsChecked = (scale.GetValueOrDefault() == BinScale.Percent) && scale.HasValue;
                _CountRadioButton.IsChecked = (scale.GetValueOrDefault() == BinScale.Count) && scale.HasValue; ;
            }
            finally
            {
                _Updating = false;
            }
        }
        /// <summary>
        /// Sets the histogram scale of the selected plots from the checked radio button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScaleRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Only Checked is handled, which fires once for the newly chosen button, so unchecking
            // its partner sends nothing.
            if (_CurrentState == null || _Updating)
                return;

            // The logic is counter intuitive because the sender is the object
            // whose state has just been changed. So if we get a "checked"
            // event we should set the scale to what the sender represents.

            BinScale? scale = null;
            if (_CountRadioButton.IsChecked.HasValue && _CountRadioButton.IsChecked.Value)
            {
                scale = BinScale.Count;
            }
            else if (_PercentRadioButton.IsChecked.HasValue)
            {
                if (_PercentRadioButton.IsChecked.Value)
                    scale = BinScale.Percent;
            }
            // When neither button is checked no action is executed and the plots keep their
            // current scale.
            if (scale.HasValue)
                _CurrentState.Host.Model.Execute(
                    new SetHistogramScaleAction(_CurrentState.SheetItemSelection,
                        scale.Value));
        }

    }
}
