using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Common
{
    // This ComboBox class implements a combobox that handles two types of templates:
    //      - The ItemTemplate displays the items in the drop down list
    //      - The SelectedItemTemplate template displays the currently selected item
    //      outside the drop down list
    public class TwoTemplateComboBox : ComboBox
    {
        /// <summary>
        /// The properties are registered here because their fields have no initialisers. The
        /// default style key makes WPF look up a style keyed to this type rather than the ComboBox
        /// style.
        /// </summary>
        static TwoTemplateComboBox()
        {
            SelectedItemTemplateProperty = DependencyProperty.Register(
                "SelectedItemTemplate",
                typeof(DataTemplate),
                typeof(TwoTemplateComboBox),
                new UIPropertyMetadata(null));

            IsToggleButtonFocusableProperty = DependencyProperty.Register(
                "IsToggleButtonFocusable",
                typeof(Boolean),
                typeof(TwoTemplateComboBox),
                new UIPropertyMetadata(true));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TwoTemplateComboBox),
                new FrameworkPropertyMetadata(typeof(TwoTemplateComboBox)));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The handler is removed before it is added, so it is attached only once. Passing true
            // makes it run even for right-clicks that were already marked handled.
            RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(TwoTemplateComboBox_MouseRightButtonDown));
            AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(TwoTemplateComboBox_MouseRightButtonDown), true);
        }

        void TwoTemplateComboBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears Handled so the right-click can still bubble to ancestors, for example to open
            // a context menu.
            e.Handled = false;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // The item containers are stretched so the item template fills the whole width and
            // height of each row.
            return new ComboBoxItem()
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };
        }

        // This dependency property represents the template that is used
        // to display the selected item in the combobox's text area
        public static readonly DependencyProperty SelectedItemTemplateProperty;
        public DataTemplate SelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
            set { SetValue(SelectedItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty IsToggleButtonFocusableProperty;

        public bool IsToggleButtonFocusable
        {
            get { return (bool)GetValue(IsToggleButtonFocusableProperty); }
            set { SetValue(IsToggleButtonFocusableProperty, value); }
        }

        /// <summary>
        /// While the drop-down is closed, arrow keys skip the ComboBox handling, so the selection
        /// does not change and the key stays unhandled for parent controls.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            //added exception to the combo box when its closed & keydown/up must be handed to parent. 
            //There can be valid key down but disabled stop other controls to capture this event
            if ((!IsDropDownOpen) && (e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right
                || e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down))
                return;

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Mirrors OnKeyDown so key-up for the arrow keys also reaches the parent controls while
        /// the drop-down is closed.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            //added exception to the combo box when its closed & keydown/up must be handed to parent. 
            //There can be valid key down but disabled stop other controls to capture this event
            if ((!IsDropDownOpen) && (e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right
                || e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down))
                return;

            base.OnKeyUp(e);
        }
    }
}
