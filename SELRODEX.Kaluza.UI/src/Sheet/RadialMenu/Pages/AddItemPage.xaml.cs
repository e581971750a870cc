/*
 * Drives the radial menu's add-item page. At construction it ties the add buttons' command
 * parameters to one shared mouse-position object. Each Update moves that object to the current
 * screen point and hides items depending on whether the application is in acquisition mode.
 */
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class AddItemPage : UserControl, IRadialPage
    {
        /// <summary>
        /// Shared by reference with every add button's parameter, so updating ScreenPoint changes
        /// where all of them add items.
        /// </summary>
        private MousePosition _MousePosition = MousePosition.GetMousePosition();

        public AddItemPage()
        {
            InitializeComponent();

            foreach (Button button in _Row2.Children.OfType<Button>().Concat(_Row1.Children.OfType<Button>()))
            {
                // The cast requires the XAML to set a SheetItemType parameter, which is then
                // replaced by a pair of that type and the shared position.
                if (button.Command == SheetCommands.AddSheetItemCommand)
                {
                    button.CommandParameter = new Pair<SheetItemType, MousePosition>((SheetItemType)button.CommandParameter, _MousePosition);
                }
                else if (button.Command == SheetCommands.AddMergedFileTimeHistogramCommand)
                {
                    button.CommandParameter = _MousePosition;
                }
            }
        }

        #region ISelectionChangedListener Members

        public void Update(SelectionState state)
        {
            if (state != null)
            {
                // A null state keeps the last position but still applies the visibility rules.
                _MousePosition.ScreenPoint = state.MousePosition.ScreenPoint;
            }

            // Acquisition mode hides the listed items and all of row 2; otherwise only the
            // add-all-plots button is hidden. Nothing here sets an item back to visible.
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                _AddTree.Visibility = System.Windows.Visibility.Collapsed;
                _AddRadar.Visibility = System.Windows.Visibility.Collapsed;
                _AddContour.Visibility = System.Windows.Visibility.Collapsed;
                _AddOverlay.Visibility = System.Windows.Visibility.Collapsed;
                _Add2DOverlay.Visibility = System.Windows.Visibility.Collapsed;
                _AddComparison.Visibility = System.Windows.Visibility.Collapsed;
                _AddOverlayDensity.Visibility = System.Windows.Visibility.Collapsed;
                _AddCellCycle.Visibility = System.Windows.Visibility.Collapsed;
                _Line.Visibility = System.Windows.Visibility.Collapsed;
                _Row2.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                _AddAllPlots.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        #endregion

        #region IRadialPage Members

        public string Header
        {
            get { return SELRODEX.Kaluza.UI.Properties.Resources.Sheet_RadialAddItemPage; }
        }

        public string IconPath
        {
            get { return @"pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/add2.png"; }
        }

        #endregion
    }
}
