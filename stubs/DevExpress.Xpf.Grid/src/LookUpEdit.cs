// Stand-in for the DevExpress WPF LookUpEdit and the editors' ButtonInfo: a WPF ComboBox that
// holds the template of its popup's content and shows its extra buttons beside its drop-down arrow.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid
{
    public class LookUpEdit : ComboBox
    {
        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register(
            "PopupContentTemplate", typeof(ControlTemplate), typeof(LookUpEdit));

        private readonly ObservableCollection<ButtonInfo> _Buttons = new ObservableCollection<ButtonInfo>();

        public ControlTemplate PopupContentTemplate
        {
            get { return (ControlTemplate)GetValue(PopupContentTemplateProperty); }
            set { SetValue(PopupContentTemplateProperty, value); }
        }

        public ObservableCollection<ButtonInfo> Buttons
        {
            get { return _Buttons; }
        }

        /// <summary>
        /// Adds a last column to the template's root grid, right of the drop-down arrow, with one
        /// button per ButtonInfo showing its content and running its command.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            System.Windows.Controls.Grid root = VisualTreeHelper.GetChildrenCount(this) > 0 ? VisualTreeHelper.GetChild(this, 0) as System.Windows.Controls.Grid : null;
            if (root == null || _Buttons.Count == 0)
                return;

            if (root.ColumnDefinitions.Count == 0)
                root.ColumnDefinitions.Add(new ColumnDefinition());
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
            System.Windows.Controls.Grid.SetColumn(bar, root.ColumnDefinitions.Count - 1);
            System.Windows.Controls.Grid.SetRowSpan(bar, Math.Max(1, root.RowDefinitions.Count));
            foreach (ButtonInfo info in _Buttons)
            {
                // The button info stands outside the visual tree, so its bindings read the
                // editor's data context through this binding.
                info.SetBinding(FrameworkContentElement.DataContextProperty, new Binding("DataContext") { Source = this });
                Button button = new Button();
                button.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = info });
                button.SetBinding(ButtonBase.CommandProperty, new Binding("Command") { Source = info });
                bar.Children.Add(button);
            }
            root.Children.Add(bar);
        }
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// An extra button of an editor: its content and the command it runs.
    /// </summary>
    public class ButtonInfo : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content", typeof(object), typeof(ButtonInfo));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(ButtonInfo));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
