/*
 * Shows and edits the overlay markers in the current selection. Update copies the name of a single
 * selected marker into an editable field and merges the show-name flags of all markers into a
 * three-state checkbox. The two handlers turn user edits back into model actions. _Updating is
 * true while Update writes to the controls, so the handlers skip the change events those writes
 * raise and execute no action.
 */
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for OverlayMarkerDisplayPage.xaml
    /// </summary>
    public partial class OverlayMarkerDisplayPage
    {
        public OverlayMarkerDisplayPage()
        {
            InitializeComponent();
        }

        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            try
            {
                _Updating = true;

                // A name can be edited only when exactly one marker is selected.
                if (_CurrentState != null && _CurrentState.Markers.Count == 1)
                {
                    _MarkerName.IsEnabled = true;
                    _MarkerName.Value = _CurrentState.Markers[0].Name;
                    // The lambda reads _CurrentState when it runs, so it always checks against the
                    // marker of the latest Update.
                    _MarkerName.Validator = name => { return SetOverlayMarkerNameAction.CanExecute(_CurrentState.Markers[0], name); };
                }
                else
                {
                    // With zero or several markers, the field is cleared and disabled.
                    _MarkerName.Validator = null;
                    _MarkerName.Value = null;
                    _MarkerName.IsEnabled = false;
                }

                if ( _CurrentState != null && _CurrentState.Markers.Count >=1 )
                {
                    // Merging starts from the first marker, using RadialMenuUtilities.MergeValues.
                    // A null result leaves the checkbox indeterminate. With no markers, the
                    // checkbox is not touched.
                    bool? showNameResult = _CurrentState.Markers[0].ShowName;
                    foreach (var marker in _CurrentState.Markers)
                    {
                        showNameResult = RadialMenuUtilities.MergeValues(showNameResult, marker.ShowName);
                    }
                    _ShowMarkerName.IsChecked = showNameResult;
                }
            }
            finally
            {
                _Updating = false;
            }
        }

        private void MarkerNameTextCommitted(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Acts only when the field is enabled and one marker is selected, the same condition
            // that Update used to enable it.
            if (_CurrentState == null || _Updating || !_MarkerName.IsEnabled || _CurrentState.Markers.Count != 1)
                return;
            
            _CurrentState.Host.Model.Execute(
                new SetOverlayMarkerNameAction(
                    OverlayMarkerSelection.CreateOverlayMarkerSelection(
                        (IPresenter)_CurrentState.Host, _CurrentState.Markers[0])
                        , _MarkerName.Value));
        }

        private void ShowMarkerNameChanged(object sender, RoutedEventArgs e)
        {
            // The indeterminate state executes no action. A checked or unchecked value is applied
            // to every selected marker.
            if (_Updating || _CurrentState == null || !_ShowMarkerName.IsChecked.HasValue)
                return;
            _CurrentState.Host.Model.Execute(
                new SetOverlayMarkerNameVisibleAction(
                    OverlayMarkerSelection.CreateOverlayMarkerSelection(
                        (IPresenter)_CurrentState.Host, _CurrentState.Markers),
                    _ShowMarkerName.IsChecked));
        }

        private SelectionState _CurrentState;
        private bool _Updating;
    }
}
