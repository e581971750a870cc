/*
 * Lets the user choose the page-number format of the selected page number items. The constructor
 * fills a combo with format/description pairs. Update shows the merged format of the selection,
 * and FormatChanged executes SetPageNumberFormatAction for a choice the user makes. _Updating
 * keeps Update's own change to the selection from being executed as an action.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows.Controls.Primitives;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for PageNumberDataPage.xaml
    /// </summary>
    public partial class PageNumberDataPage
    {
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "One-time initialization")]
        public PageNumberDataPage()
        {
            InitializeComponent();
            // Marks every button click inside the page as handled, so the click does not bubble
            // beyond the page.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));

            _PageNumberFormatCombo.Items.Add(
                new KeyValuePair<PageNumberFormat, string>(
                    PageNumberFormat.Short, PageNumberFormat.Short.Description()));
            _PageNumberFormatCombo.Items.Add(
                new KeyValuePair<PageNumberFormat, string>(
                    PageNumberFormat.Long, PageNumberFormat.Long.Description()));
            _PageNumberFormatCombo.Items.Add(
                new KeyValuePair<PageNumberFormat, string>(
                    PageNumberFormat.CurrentPageOnly, PageNumberFormat.CurrentPageOnly.Description()));

            // The combo shows the description (Value), while SelectedValue is the enum (Key), so
            // Update and FormatChanged work with PageNumberFormat directly.
            _PageNumberFormatCombo.DisplayMemberPath = "Value";
            _PageNumberFormatCombo.SelectedValuePath = "Key";
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            _CurrentState = state;

            if (_CurrentState == null)
            {
                return;
            }

            // Expects at least one selected item, all of them PageNumberSheetItem. An empty list
            // or another item type makes the index or the cast throw.
            PageNumberFormat? format = ((PageNumberSheetItem)_CurrentState.SheetItems[0].Item).PageNumberFormat;

            foreach (var sheetItem in _CurrentState.SheetItems)
            {
                format = RadialMenuUtilities.MergeValues(format, ((PageNumberSheetItem)sheetItem.Item).PageNumberFormat);
            }

            try
            {
                _Updating = true;
                // A null merged format matches no entry and leaves nothing selected, which
                // FormatChanged also ignores through its SelectedIndex check.
                _PageNumberFormatCombo.SelectedValue = format;
            }
            finally
            {
                _Updating = false;
            }
        }

        private void FormatChanged(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no entry is selected.
            if (_Updating || _CurrentState == null || _PageNumberFormatCombo.SelectedIndex == -1)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(new SetPageNumberFormatAction(
                _CurrentState.SheetItemSelection, (PageNumberFormat)_PageNumberFormatCombo.SelectedValue));
        }

        private SelectionState _CurrentState;
        private bool _Updating;
    }
}
