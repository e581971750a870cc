/*
 * Sets the display toggles of a plot sheet. Each Update recomputes the buttons' checked states and
 * visibility from the selection's host and ApplicationState.CurrentState.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for PlotSheetDisplayPage.xaml
    /// </summary>
    public partial class PlotSheetDisplayPage
    {
        public PlotSheetDisplayPage()
        {
            InitializeComponent();
        }

        public override void Update(SelectionState state)
        {
            // A null state leaves auto-compensation unchecked.
            _CompensationSlidersButton.IsChecked = state != null &&
                state.Host.Model.Analysis.CompensationMode == CompensationMode.AutoCompensate;
            // The voltage button follows the application state rather than the selection, and it
            // is shown only during acquisition.
            _VoltageSlidersButton.IsChecked = ApplicationState.CurrentState.ShowVoltageSliders;
            _VoltageSlidersButton.Visibility = ApplicationState.CurrentState.IsAcquisition ? 
                Visibility.Visible : Visibility.Collapsed;
            // sheet is null when there is no state, the worklist entry has no children, or the
            // host sheet is not a PlotSheet. In that case the grouping buttons and the separator
            // are hidden.
            PlotSheet sheet = state == null || state.Host.WorklistEntry.Children.Count == 0
                                  ? null
                                  : state.Host.Sheet as PlotSheet;

            if (sheet == null)
            {
                _FreeformButton.Visibility = Visibility.Collapsed;
                _GroupByButton.Visibility = Visibility.Collapsed;
                _Separator.Visibility = Visibility.Collapsed;
            }
            else
            {
                _Separator.Visibility = Visibility.Visible;
                _FreeformButton.Visibility = Visibility.Visible;
                _GroupByButton.Visibility = Visibility.Visible;
                // Each button is checked only for its own mode, so any other grouping mode leaves
                // both unchecked.
                _FreeformButton.IsChecked = sheet.GroupingMode == GroupingMode.Freeform;
                _GroupByButton.IsChecked = sheet.GroupingMode == GroupingMode.GroupBy;
            }
        }
    }
}
