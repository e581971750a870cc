/*
 * Radial menu page that shows and changes the date/time display format of the selected date/time
 * sheet items. The constructor fills a combo box with five format entries keyed by DateTimeFormat.
 * Update merges the formats of all selected items and selects the matching entry under the
 * _Updating guard. FormatChanged executes a SetDateTimeFormatAction on the host model when the
 * user picks an entry, and button clicks routed through the page are marked handled here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for DateTimeDataPage.xaml
    /// </summary>
    public partial class DateTimeDataPage : BaseDataRadialPage
    {
        public DateTimeDataPage()
        {
            InitializeComponent();

            // Click events bubbling up from buttons inside this page are marked handled by
            // ButtonClicked, so ordinary Click handlers on ancestor elements do not run for them.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked));
            _DateTimeFormatCombo.Items.Add(new KeyValuePair<DateTimeFormat, string>(DateTimeFormat.ShortDate, DateTimeFormat.ShortDate.Description()));
            _DateTimeFormatCombo.Items.Add(new KeyValuePair<DateTimeFormat, string>(DateTimeFormat.LongDate, DateTimeFormat.LongDate.Description()));
            _DateTimeFormatCombo.Items.Add(new KeyValuePair<DateTimeFormat, string>(DateTimeFormat.ShortDateTime, DateTimeFormat.ShortDateTime.Description()));
            _DateTimeFormatCombo.Items.Add(new KeyValuePair<DateTimeFormat, string>(DateTimeFormat.LongDateTime, DateTimeFormat.LongDateTime.Description()));
            _DateTimeFormatCombo.Items.Add(new KeyValuePair<DateTimeFormat, string>(DateTimeFormat.Time, DateTimeFormat.Time.Description()));
            // Entries display their description text, while SelectedValue yields the
            // DateTimeFormat key that FormatChanged casts.
            _DateTimeFormatCombo.DisplayMemberPath = "Value";
            _DateTimeFormatCombo.SelectedValuePath = "Key";
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }



        private SelectionState _CurrentState;
        private bool _Updating;

        /// <summary>
        /// Updates the current page with the current selection state
        /// </summary>
        /// <param name="state"></param>
        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            if (_CurrentState == null) return;

            //Get common element
            var format = ((DateTimeSheetItem)_CurrentState.SheetItems[0].Item).DateTimeFormat as DateTimeFormat?;
            // The first item seeds a nullable format so a merged null can be held; every selected
            // item must be a DateTimeSheetItem because the direct casts throw otherwise, and the
            // loop merges item 0 with itself once.
            foreach (var item in _CurrentState.SheetItems)
            {
                format = RadialMenuUtilities.MergeValues(format, ((DateTimeSheetItem)item.Item).DateTimeFormat);
            }
            try
            {
                // If format is null or matches no key, the combo ends with no selection
                // (SelectedIndex -1), which FormatChanged treats as nothing to do.
                _Updating = true;
                //Set values
                _DateTimeFormatCombo.SelectedValue = format;
            }
            finally
            {
                _Updating = false;
            }
        }

        private void FormatChanged(object sender, RoutedEventArgs e)
        {
            // Skips programmatic changes from Update, a page with no selection yet, and an empty
            // combo selection, so only a real user pick is executed.
            if (_Updating || _CurrentState == null || _DateTimeFormatCombo.SelectedIndex == -1) return;

            _CurrentState.Host.Model.Execute(new SetDateTimeFormatAction(_CurrentState.SheetItemSelection, (DateTimeFormat)_DateTimeFormatCombo.SelectedValue));
        }
    }
}
