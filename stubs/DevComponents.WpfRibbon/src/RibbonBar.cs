// Stand-in for the DevComponents WPF ribbon library's RibbonBar, RibbonBarPanel and Qat: a
// headed group of ribbon buttons (WPF HeaderedItemsControl), a panel of loose buttons (WPF
// WrapPanel) and the quick access toolbar (WPF ToolBar).
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class RibbonBar : HeaderedItemsControl
    {
        public RibbonBar()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);

            // The buttons above, the header below them.
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Bottom);
            header.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            root.AppendChild(header);
            root.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            Template = new ControlTemplate(typeof(RibbonBar)) { VisualTree = root };
        }
    }

    public class RibbonBarPanel : WrapPanel
    {
    }

    public class Qat : ToolBar
    {
    }
}
