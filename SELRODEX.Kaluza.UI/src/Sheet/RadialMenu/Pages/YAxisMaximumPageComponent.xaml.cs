/*
 * Shows and edits whether the y-axis maximum of the selected sheet items is set by hand, and to
 * what value. Update reads the automatic-maximum flag and the maximum from every selected item and
 * merges them. It then inverts the flag so that the check box means manual, and loads both
 * controls while the Updating flag is set. A change from either control then sends both current
 * values in one SetYAxisLimitsAction, and changes made while Update is loading are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using Common = SELRODEX.Kaluza.UI.Common.Controls;
using Actions = SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for YAxisMaximumPageComponent.xaml
    /// </summary>
    public partial class YAxisMaximumPageComponent : UserControl
    {
        private SelectionState CurrentState;
        /// <summary>
        /// True only inside Update's try block; the change handlers return early then, so loading
        /// values does not execute an action.
        /// </summary>
        private bool Updating;

        public YAxisMaximumPageComponent()
        {
            InitializeComponent();
            // Caps values typed into the value box at one billion.
            ManualValueBox.Maximum = 1e9;
        }

        /// <summary>
        /// Gets or sets whether the manual maximum's check box and value box take input; true
        /// unless the host turns them off.
        /// </summary>
        public bool ToggleableControlEnabled
        {
            get { return (bool)GetValue(ToggleableControlEnabledProperty); }
            set { SetValue(ToggleableControlEnabledProperty, value); }
        }

        public static readonly DependencyProperty ToggleableControlEnabledProperty = DependencyProperty.Register(
            "ToggleableControlEnabled", typeof(bool), typeof(YAxisMaximumPageComponent), new PropertyMetadata(true));

        public void Update(SelectionState state)
        {
            CurrentState = state;

            if (CurrentState == null)
                return;

            // Get initial state from first item
            bool? value = RadialMenuUtilities.GetComputeYAxisMaximum(CurrentState.SheetItems[0].Item);
            // The first item seeds the merge, and the loop below visits it again along with the
            // rest.
            double? number = RadialMenuUtilities.GetYAxisMaximum(CurrentState.SheetItems[0].Item);

            // Merge this with the rest
            foreach (SheetItemNode item in CurrentState.SheetItems)
            {
                value = RadialMenuUtilities.MergeValues(value, RadialMenuUtilities.GetComputeYAxisMaximum(item.Item));
                number = RadialMenuUtilities.MergeValues(number, RadialMenuUtilities.GetYAxisMaximum(item.Item));
            }

            if (value != null)
                value = !value;

            // Set Components
            try
            {
                Updating = true;

                ManualScaleCheckBox.IsChecked = value;
                // The condition holds only when value is true: a manual maximum shows the merged
                // number in an editable box, while false or null clears the box and disables it.
                ManualValueBox.Value = (value.GetValueOrDefault() && value.HasValue ? number : null);
                ManualValueBox.IsReadOnly = !(value.GetValueOrDefault() && value.HasValue);
                ManualValueBox.IsEnabled = (value.GetValueOrDefault() && value.HasValue);
            }
            finally
            {
                // Clears the flag even if setting a control throws, so later user changes are not
                // ignored.
                Updating = false;
            }
        }

        private void ManualScaleChanged(object sender, RoutedEventArgs e)
        {
            if (CurrentState == null || Updating)
                return;

            // Execute new action
            CurrentState.Host.Model.Execute(new Actions.SetYAxisLimitsAction(CurrentState.SheetItemSelection, ManualScaleCheckBox.IsChecked, ManualValueBox.Value));
        }

        private void ManualScaleValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ManualScaleChanged(sender, e);
        }
    }
}
