/*
 * Shows checkboxes that choose which cytometer setting details the selected sheet item displays,
 * and writes user changes back to the model. Update copies the first selected item's flags into
 * the checkboxes while _Updating is set, so the checkbox handler ignores those programmatic
 * changes. A user change reads all five boxes and executes one SetCytoSettingsShownAction on the
 * current selection. The settings and compensation boxes are coupled through their enabled states,
 * and clicks are marked handled at the page level.
 */
using System.Windows;
using System.Windows.Controls;

using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for CytoSettingsDisplayPage.xaml
    /// </summary>
    public partial class CytoSettingsDisplayPage : BaseDisplayRadialPage
    {
        #region Local Variables

        /// <summary>
        /// Last state passed to Update; while it is null the checkbox handler does nothing.
        /// </summary>
        private SelectionState _CurrentState;

        /// <summary>
        /// True only while Update writes the checkboxes, so UpdateCytoSettingInfo does not send the
        /// values it just read back to the model.
        /// </summary>
        private bool _Updating;

        /// <summary>
        /// Holds the five show checkboxes in a fixed order.
        /// </summary>
        private readonly CheckBox[] _SettingCheckBoxs;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public CytoSettingsDisplayPage()
        {
            InitializeComponent();
            // Registered on the page, so Click events bubbling up from child buttons and
            // checkboxes (which share the ButtonBase click event) reach ButtonClicked.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked));

            _SettingCheckBoxs = new [] { _ShowCyptometerName, _ShowAcquisitionDate, _ShowSettings, _ShowCompensation, _ShowDataSetName };
        }

        #endregion

        #region IRadialPage UserControl Methods

        /// <summary>
        /// Update the page based on the sheet selection state.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void Update(SelectionState state)
        {
            // The state is stored before the null test, so a null state also turns off
            // UpdateCytoSettingInfo.
            _CurrentState = state;
            if (_CurrentState == null)
            {
                return;
            }

            _MaxMinBlock.Update(state);
            try
            {
                _Updating = true;

                // Only the first selected sheet item's flags are shown, and the cast requires that
                // item to be a CytoSettingsSheetItem.
                _ShowCyptometerName.IsChecked = ((Model.CytoSettingsSheetItem)_CurrentState.SheetItems[0].Item).IsShowCytoName;
                _ShowAcquisitionDate.IsChecked = ((Model.CytoSettingsSheetItem)_CurrentState.SheetItems[0].Item).IsShowAcquisitionDate;
                _ShowSettings.IsChecked = ((Model.CytoSettingsSheetItem)_CurrentState.SheetItems[0].Item).IsShowSettings;
                _ShowCompensation.IsChecked = ((Model.CytoSettingsSheetItem)_CurrentState.SheetItems[0].Item).IsShowCompensation;
                _ShowDataSetName.IsChecked = ((Model.CytoSettingsSheetItem)_CurrentState.SheetItems[0].Item).IsShowDataSetName;

                UpdateCheckBoxStatus();
            }
            finally { _Updating = false; }
        }

        /// <summary>
        /// Greys out compensation while settings is enabled and cleared, and greys out settings
        /// while compensation is enabled and cleared. The first test reads the enabled state left
        /// by the previous call. Example: settings checked and compensation cleared leaves
        /// compensation enabled and settings disabled, so settings cannot be cleared as well.
        /// </summary>
        private void UpdateCheckBoxStatus()
        {
            if (_ShowSettings.IsEnabled && _ShowSettings.IsChecked.HasValue && !_ShowSettings.IsChecked.Value)
            {
                _ShowCompensation.IsEnabled = false;
            }
            else
            {
                _ShowCompensation.IsEnabled = true;
            }

            if (_ShowCompensation.IsEnabled && _ShowCompensation.IsChecked.HasValue && !_ShowCompensation.IsChecked.Value)
            {
                _ShowSettings.IsEnabled = false;
            }
            else
            {
                _ShowSettings.IsEnabled = true;
            }
        }

        #endregion

        #region Button Handling

        /// <summary>
        /// Raise to capture control funcitonality so the parent radial menu isn't closed when behind this control.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region Show checkbox Events
        /// <summary>
        /// Update the cytometer setting info.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event</param>
        private void UpdateCytoSettingInfo(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null)
            {
                return;
            }

            // A null (indeterminate) IsChecked counts as false, here and for the other four boxes.
            bool showCyto = _ShowCyptometerName.IsChecked.HasValue && _ShowCyptometerName.IsChecked.Value;
            bool showAcqDate = _ShowAcquisitionDate.IsChecked.HasValue && _ShowAcquisitionDate.IsChecked.Value;
            bool showSettings = _ShowSettings.IsChecked.HasValue && _ShowSettings.IsChecked.Value;
            bool showCompensation = _ShowCompensation.IsChecked.HasValue && _ShowCompensation.IsChecked.Value;
            bool showDataSetName = _ShowDataSetName.IsChecked.HasValue && _ShowDataSetName.IsChecked.Value;

            // One action carries all five flags; note that the constructor takes the data set name
            // flag first.
            _CurrentState.Host.Model.Execute(new SetCytoSettingsShownAction(_CurrentState.SheetItemSelection, showDataSetName, showCyto, showAcqDate, showSettings, showCompensation));
        }

        #endregion
    }
}
