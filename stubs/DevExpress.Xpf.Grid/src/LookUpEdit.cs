// Stand-in for the DevExpress WPF LookUpEdit and the editors' ButtonInfo: a WPF ComboBox that
// holds the template of its popup's content and its extra buttons.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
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
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// An extra button of an editor.
    /// </summary>
    public class ButtonInfo : FrameworkContentElement
    {
    }
}
