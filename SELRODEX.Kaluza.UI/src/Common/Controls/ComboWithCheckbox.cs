/*
 * Shows a read-only editable combo box whose items are check boxes, one Node for each key of
 * ItemsSource. A click on a check box rebuilds SelectedItems from the ticked nodes. Any new
 * ItemsSource or SelectedItems reruns ShowSelection, which reticks the nodes and rewrites Text.
 * Only assigning a new dictionary is noticed: changing a dictionary in place leaves the ticks and
 * Text as they were.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
    /// <summary>
    /// A drop-down whose items are check boxes, so several can be chosen. Items and chosen items
    /// are named values; Text lists the chosen names and changes whenever the choice does.
    /// </summary>
    public class ComboWithCheckbox : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(Dictionary<string, object>), typeof(ComboWithCheckbox),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(Dictionary<string, object>), typeof(ComboWithCheckbox),
            new FrameworkPropertyMetadata(null, OnSelectedItemsChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ComboWithCheckbox), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Holds one node for each ItemsSource key, in the order the keys enumerate; the combo box
        /// lists these nodes, not the dictionary itself.
        /// </summary>
        private readonly ObservableCollection<Node> _Nodes = new ObservableCollection<Node>();

        public ComboWithCheckbox()
        {
            // In the item template, each node is a check box titled with its key. Its tick writes
            // back to the node's IsSelected before the Click handler runs, so the handler sees the
            // new state.
            var checkBox = new FrameworkElementFactory(typeof(CheckBox));
            checkBox.SetBinding(ContentControl.ContentProperty, new Binding("Title"));
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            checkBox.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CheckBoxClicked));

            // Editable but read-only lets the box show the joined Text while the user cannot type
            // into it.
            var combo = new ComboBox
            {
                ItemsSource = _Nodes,
                ItemTemplate = new DataTemplate { VisualTree = checkBox },
                IsEditable = true,
                IsReadOnly = true,
            };
            // The binding runs one way from this control's Text, so the box only displays what
            // UpdateText writes.
            combo.SetBinding(ComboBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.OneWay });
            Content = combo;
        }

        public Dictionary<string, object> ItemsSource
        {
            get { return (Dictionary<string, object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Dictionary<string, object> SelectedItems
        {
            get { return (Dictionary<string, object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ComboWithCheckbox)d;
            // Rebuilding the nodes drops every tick; ShowSelection then reapplies them from
            // SelectedItems and ignores chosen keys that the new source lacks.
            control._Nodes.Clear();
            if (control.ItemsSource != null)
            {
                foreach (string title in control.ItemsSource.Keys)
                {
                    control._Nodes.Add(new Node(title));
                }
            }
            control.ShowSelection();
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComboWithCheckbox)d).ShowSelection();
        }

        /// <summary>
        /// Ticks the items that are chosen and lists their names.
        /// </summary>
        private void ShowSelection()
        {
            foreach (Node node in _Nodes)
            {
                // A null SelectedItems clears every tick.
                node.IsSelected = SelectedItems != null && SelectedItems.ContainsKey(node.Title);
            }
            UpdateText();
        }

        /// <summary>
        /// The chosen items are set before Text changes, so a Text watcher reads the new choice.
        /// </summary>
        private void CheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // SetCurrentValue keeps any binding on SelectedItems in place. The dictionary is a new
            // object each time, so the change callback always runs and the ticks and Text follow
            // it. Each value is looked up in ItemsSource by the node's key.
            SetCurrentValue(SelectedItemsProperty, _Nodes.Where(n => n.IsSelected)
                .ToDictionary(n => n.Title, n => ItemsSource[n.Title]));
        }

        private void UpdateText()
        {
            // For example, nodes A, B and C with C then A chosen give "A, C": the names follow
            // node order, not the order of choosing. Nothing chosen gives an empty string.
            Text = string.Join(", ", _Nodes.Where(n => n.IsSelected).Select(n => n.Title));
        }
    }
}
