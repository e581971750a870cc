// Stand-in for the DevComponents WPF ribbon library's Ribbon: a WPF TabControl whose tab strip
// also holds the application menu, the quick access toolbar and loose buttons, with the title
// chrome (RibbonContentPanel, RibbonBackgroundChrome, TitlePanel) that Kaluza.UI reaches into.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    public class Ribbon : TabControl
    {
        /// <summary>
        /// The name that a context menu takes to be shown in the ribbon's own menu style.
        /// </summary>
        public const string SysQatCustomizeContextMenu = "SysQatCustomizeContextMenu";

        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            "IsMinimized", typeof(bool), typeof(Ribbon), new PropertyMetadata(false));

        private readonly ObservableCollection<ContextGroup> _ContextGroups = new ObservableCollection<ContextGroup>();

        public Ribbon()
        {
            // The title chrome above the tab strip, and below it the selected tab's bars, hidden
            // while the ribbon is minimized.
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(RibbonContentPanel), "PART_RCP");
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            FrameworkElementFactory strip = new FrameworkElementFactory(typeof(TabPanel));
            strip.SetValue(DockPanel.DockProperty, Dock.Top);
            strip.SetValue(Panel.IsItemsHostProperty, true);
            root.AppendChild(strip);
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentSourceProperty, "SelectedContent");
            content.SetBinding(VisibilityProperty, new Binding("IsMinimized")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new InverseBooleanToVisibilityConverter()
            });
            root.AppendChild(content);
            Template = new ControlTemplate(typeof(Ribbon)) { VisualTree = root };
        }

        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            set { SetValue(IsMinimizedProperty, value); }
        }

        public ObservableCollection<ContextGroup> ContextGroups
        {
            get { return _ContextGroups; }
        }

        /// <summary>
        /// Application menu, quick access toolbar and buttons stand in the tab strip as they are;
        /// only other items get a tab.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        /// <summary>
        /// Switches the ribbon's colours to the given visual style.
        /// </summary>
        public void ChangeColorScheme(eRibbonVisualStyle style)
        {
            if (style == eRibbonVisualStyle.ExpressionDark)
            {
                Background = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C));
                Foreground = Brushes.WhiteSmoke;
            }
        }

        private class InverseBooleanToVisibilityConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return (bool)value ? Visibility.Collapsed : Visibility.Visible;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return (Visibility)value != Visibility.Visible;
            }
        }
    }

    public enum eRibbonVisualStyle
    {
        ExpressionDark
    }

    /// <summary>
    /// The ribbon template's root: the title chrome on top, then the template's own children.
    /// </summary>
    public class RibbonContentPanel : DockPanel
    {
        private readonly RibbonBackgroundChrome m_BackChrome = new RibbonBackgroundChrome();

        public RibbonContentPanel()
        {
            SetDock(m_BackChrome, Dock.Top);
            Children.Add(m_BackChrome);
        }
    }

    /// <summary>
    /// The chrome behind the ribbon's title: holds the title panel.
    /// </summary>
    public class RibbonBackgroundChrome : Border
    {
        private readonly TitlePanel m_TitlePanel = new TitlePanel();

        public RibbonBackgroundChrome()
        {
            Child = m_TitlePanel;
        }
    }

    /// <summary>
    /// The panel of the ribbon's title: a label showing the title of the window that holds the
    /// ribbon.
    /// </summary>
    public class TitlePanel : StackPanel
    {
        public TitlePanel()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Center;
            Label title = new Label { Name = "SysTitleLabel", FontSize = 12 };
            title.SetBinding(ContentControl.ContentProperty, new Binding("Title")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1)
            });
            Children.Add(title);
        }
    }

    /// <summary>
    /// A ribbon tab: its bars stand side by side.
    /// </summary>
    [ContentProperty("Items")]
    public class RibbonTab : TabItem
    {
        private readonly StackPanel _Bars = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTab()
        {
            Content = _Bars;
        }

        public UIElementCollection Items
        {
            get { return _Bars.Children; }
        }
    }

    /// <summary>
    /// A group of contextual tabs, with the visibility given to its tabs.
    /// </summary>
    public class ContextGroup : FrameworkElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(ContextGroup));

        public static readonly DependencyProperty TabsVisibilityProperty = DependencyProperty.Register(
            "TabsVisibility", typeof(Visibility), typeof(ContextGroup), new PropertyMetadata(Visibility.Visible));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Visibility TabsVisibility
        {
            get { return (Visibility)GetValue(TabsVisibilityProperty); }
            set { SetValue(TabsVisibilityProperty, value); }
        }
    }

    /// <summary>
    /// The keys of the ribbon's skin resources.
    /// </summary>
    public static class RibbonSkins
    {
        public static readonly ComponentResourceKey SkinKey = new ComponentResourceKey(typeof(RibbonSkins), "SkinKey");
    }
}
