/*
 * Shows and edits the start, end and height of the selected linear gates or overlay markers on a
 * radial menu page. Update merges the values of every selected item into three number boxes,
 * converting positions to display units only for gates, and raises _updating so the box change
 * handler stays quiet. When the user edits a box, GateBoxValueChanged converts the values back,
 * picks a selection and executes a ModifyLinearGateAction on the host model.
 */
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.Core;
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for LinearGateDataPage.xaml
    /// </summary>
    public partial class LinearGateDataPage : BaseGateDataRadialPage
    {
        /// <summary>
        /// True only while Update writes limits and values into the boxes, so GateBoxValueChanged
        /// ignores those programmatic changes instead of executing an action.
        /// </summary>
        private bool _updating;

        public LinearGateDataPage()
        {
            InitializeComponent();

            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Marks every button click raised inside the page as handled, so it stops bubbling to
            // the page's parents.
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            SelectionState = state;

            // Runs before the null check, so the linked gates component also receives a null
            // state.
            _LinkedGatesComponent.Update(SelectionState);

            if (SelectionState == null)
            {
                return;
            }

            // Markers come first, then gates; First below needs at least one of either.
            var selectedItems = SelectionState.Markers.Cast<ILinearCoordinates>().Concat(SelectionState.Gates.Cast<ILinearCoordinates>());

            var firstObject = selectedItems.First();

            double? minPosition = firstObject.X0;
            double? maxPosition = firstObject.X1;
            double? height = firstObject.Y;

            // The first item is folded in again with itself, then each other item is merged into
            // the running values through MergeValues.
            foreach (var obj in selectedItems)
            {
                minPosition = RadialMenuUtilities.MergeValues(minPosition, obj.X0);
                maxPosition = RadialMenuUtilities.MergeValues(maxPosition, obj.X1);
                height = RadialMenuUtilities.MergeValues(height, obj.Y);
            }

            try
            {
                _updating = true;

                UpdateBoxLimit(firstObject);
                UpdateBoxValue(minPosition, maxPosition, height);
            }
            finally
            {
                _updating = false;
            }
        }

        #region Display conversion

        /// <summary>
        /// Marker mode applies whenever any marker is selected, even if gates are selected too.
        /// </summary>
        private bool IsOverlayMarker => SelectionState.Markers.Count > 0;

        private void UpdateBoxValue(double? x0, double? x1, double? y)
        {
            // Marker positions are shown as stored; gate positions are converted through AxisX,
            // and height is never converted.
            if (!IsOverlayMarker)
            {
                if (x0 != null)
                {
                    x0 = WorldToDisplay(x0.Value, AxisX);
                }

                if (x1 != null)
                {
                    x1 = WorldToDisplay(x1.Value, AxisX);
                }
            }

            _MinPositionBox.Value = x0;
            _MaxPositionBox.Value = x1;
            _HeightBox.Value = y;
        }

        private void UpdateBoxLimit(ILinearCoordinates obj)
        {
            // Defaults to the logical range; a linear gate narrows it to its first axis's
            // coefficient bounds, read from the first selected item only.
            double minLimit = Kaluza.Core.Constants.MinimumLogicalValue, maxLimit = Kaluza.Core.Constants.MaximumLogicalValue;
            if (obj is LinearGate linearGate)
            {
                var updatedObject = linearGate.Axes[0];
                minLimit = updatedObject.CoefficientMin;
                maxLimit = updatedObject.CoefficientMax;
            }

            if (!IsOverlayMarker)
            {
                minLimit = WorldToDisplay(minLimit, AxisX);
                maxLimit = WorldToDisplay(maxLimit, AxisX);
            }

            _MinPositionBox.Minimum = minLimit;
            _MinPositionBox.Maximum = maxLimit;

            _MaxPositionBox.Minimum = minLimit;
            _MaxPositionBox.Maximum = maxLimit;
            // Precision follows the first sheet item's protocol: 4 decimal places in Legacy mode,
            // 2 otherwise.
            if (SelectionState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
            {
                _MinPositionBox.DecimalPlaces = 4;
                _MaxPositionBox.DecimalPlaces = 4;
            }
            else
            {
                _MinPositionBox.DecimalPlaces = 2;
                _MaxPositionBox.DecimalPlaces = 2;
            }
        }
        #endregion

        private void GateBoxValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Skips changes made by Update and changes arriving with no selection.
            if (_updating || SelectionState == null)
            {
                return;
            }

            var minValue = _MinPositionBox.Value;
            var maxValue = _MaxPositionBox.Value;

            if (!IsOverlayMarker)
            {
                if (minValue != null)
                {
                    minValue = DisplayToWorld(minValue.Value, AxisX);
                }

                if (maxValue != null)
                {
                    maxValue = DisplayToWorld(maxValue.Value, AxisX);
                }

                // Gate values go display to world to logical; a null box stays null for the
                // action.
                minValue = minValue == null ? (double?)null : AxisX.WorldToLogical(minValue.Value);
                maxValue = maxValue == null ? (double?)null : AxisX.WorldToLogical(maxValue.Value);
            }

            ILinearCoordinatesSelection selection;
            if (IsOverlayMarker)
            {
                // Markers are wrapped in a new overlay marker selection, while gates use the
                // existing gate selection.
                var result = OverlayMarkerSelection.CreateOverlayMarkerSelection((IPresenter)SelectionState.Host, SelectionState.Markers);
                selection = result;
            }
            else
            {
                selection = SelectionState.GateSelection;
            }
            // Perform the data change
            SelectionState.Host.Model.Execute(new ModifyLinearGateAction(selection,
                minValue,
                maxValue,
                _HeightBox.Value,
                RadialMenuUtilities.IsNewInteraction()));
        }
    }
}
