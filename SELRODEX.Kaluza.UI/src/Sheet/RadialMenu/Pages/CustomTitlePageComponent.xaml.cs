/*
 * Radial menu page that edits the title of the selected sheet items and hosts sub-blocks for the
 * data set name, input gate and min/max options. Update first passes the selection to those
 * blocks, then merges the item titles into the custom title box. It hides the box and its label
 * when any selected TransformationPlotSheetItem does not use a custom title. A placeholder text
 * appears only when none of the option groups it checks is visible. Edits typed into the box
 * become a SetTitleDisplayPropertiesAction executed on the host model.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for CustomTitlePageComponent.xaml
    /// </summary>
    public partial class CustomTitlePageComponent : BaseDisplayRadialPage
    {
        public CustomTitlePageComponent()
        {
            InitializeComponent();

            this.ShowMinMaxButtons = true;
            // Titles longer than 128 characters cannot be typed into the box.
            _TitleCustomBox.MaxLength = 128;
        }

        /// <summary>
        /// Declared with new, so it hides the base member; Update reads this property to decide
        /// whether _MaxMinBlock is refreshed and shown.
        /// </summary>
        public new bool ShowMinMaxButtons { get; set; }

        private SelectionState _CurrentState;
        private bool _Updating;

        /// <summary>
        /// Updates the current page with the current selection state
        /// </summary>
        /// <param name="state"></param>
        public override void Update(SelectionState state)
        {
            _CurrentState = state;

            // The sub-blocks receive the state even when it is null, because they are updated
            // before the early return below.
            _ShowDataSetNameBlock.Update(_CurrentState);
            _ShowInputGateBlock.Update(_CurrentState);
            if (this.ShowMinMaxButtons)
            { 
                _MaxMinBlock.Update(_CurrentState);
            }
            if (_CurrentState == null) return;
            var title = _CurrentState.SheetItems[0].Item.Title;

            // Collapsed as soon as one TransformationPlotSheetItem has UseCustomTitle false, while
            // items of other types leave it visible; for example, one title plot with a custom
            // title plus one without collapses the title editor.
            var visibility = Visibility.Visible;
            foreach (var item in _CurrentState.SheetItems)
            {
                TransformationPlotSheetItem ext = item.Item as TransformationPlotSheetItem;
                if (ext != null)
                {
                    if (!ext.UseCustomTitle) { visibility = Visibility.Collapsed; }
                }
                // The loop includes item 0, so the seed title is merged with itself once before
                // the other items.
                title = RadialMenuUtilities.MergeValues(title, item.Item.Title);
            }

            try
            {
                _Updating = true;
                _TitleCustomBox.Value = title;
                _TitleCustomBox.Visibility = visibility;
                _TitleLabel.Visibility = visibility;
                _MaxMinBlock.Visibility = (this.ShowMinMaxButtons) ? Visibility.Visible : Visibility.Collapsed;
            }
            finally
            {
                _Updating = false;
            }

            // Reads the sub-blocks' Visibility after their Update calls above, so it sees whatever
            // those calls left for the current selection.
            if (_ShowDataSetNameBlock.Visibility == Visibility.Collapsed &&
                visibility == Visibility.Collapsed &&
                _ShowInputGateBlock.Visibility == Visibility.Collapsed)
            { _NoOptText.Visibility = Visibility.Visible; }
            else
            { _NoOptText.Visibility = Visibility.Collapsed; }
        }

        private void TitleCustomBoxTextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Also returns when the box carries any non-null Tag, so only untagged edits made
            // outside Update reach the model.
            if (_CurrentState == null || _Updating || _TitleCustomBox.Tag != null) return;

            _CurrentState.Host.Model.Execute(new SetTitleDisplayPropertiesAction(_CurrentState.SheetItemSelection, _TitleCustomBox.Value));
        }
    }
}
