/*
 * Radial-menu display page that shows and sets the fit style of the selected image sheet items
 * with two radio buttons. Update merges the items' fit styles into the radios, and FitStyleChanged
 * sends the chosen style back as a SetFitStyleAction; the _Updating flag stops the first from
 * triggering the second.
 */
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class ImageDisplayPage : BaseDisplayRadialPage
    {
        public ImageDisplayPage()
        {
            InitializeComponent();
        }

        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            // The max/min block receives the state, including null, before the early return.
            _MaxMinBlock.Update(state);
            if (_CurrentState == null)
            {
                return;
            }

            // Every item is cast to ImageSheetItem; the first item's style seeds the merge, and
            // when the merged result has no value neither radio is checked.
            FitStyle? fit = ((ImageSheetItem)_CurrentState.SheetItems[0].Item).FitStyle;
            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                ImageSheetItem image = (ImageSheetItem)node.Item;
                fit = RadialMenuUtilities.MergeValues(fit, image.FitStyle);
            }

            try
            {
                _Updating = true;
                _FitRadio.IsChecked = (fit.HasValue && fit.Value == FitStyle.Fit);
                _MaintainRadio.IsChecked = (fit.HasValue && fit.Value == FitStyle.Maintain);
            }
            finally
            {
                _Updating = false;
            }
        }

        private void FitStyleChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null) { return; }
            FitStyle? fit = null;
            if (_FitRadio.IsChecked == true) { fit = FitStyle.Fit; }
            else if (_MaintainRadio.IsChecked == true) { fit = FitStyle.Maintain; }

            // With neither radio checked no action is executed.
            if (!fit.HasValue) { return; }
            _CurrentState.Host.Model.Execute(new SetFitStyleAction(_CurrentState.SheetItemSelection, fit.Value));
        }

        private SelectionState _CurrentState;

        private bool _Updating;
    }
}
