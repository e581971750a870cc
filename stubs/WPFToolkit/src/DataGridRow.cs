// Stand-in for the WPF Toolkit's DataGrid rows, cells, headers and presenters: WPF's own types
// do the work; the presenters create this namespace's cells and headers, and the row's template
// holds its cells presenter and row header.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Microsoft.Windows.Controls
{
    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
        private const string TemplateXaml =
            "<ControlTemplate TargetType='tk:DataGridRow' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:tk='clr-namespace:Microsoft.Windows.Controls;assembly=WPFToolkit'>" +
            "<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' SnapsToDevicePixels='True'>" +
            "<SelectiveScrollingGrid><SelectiveScrollingGrid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='*'/></SelectiveScrollingGrid.ColumnDefinitions>" +
            "<SelectiveScrollingGrid.RowDefinitions><RowDefinition Height='*'/><RowDefinition Height='Auto'/></SelectiveScrollingGrid.RowDefinitions>" +
            "<tk:DataGridCellsPresenter Grid.Column='1' ItemsPanel='{TemplateBinding ItemsPanel}' SnapsToDevicePixels='{TemplateBinding SnapsToDevicePixels}'/>" +
            "<DataGridDetailsPresenter Grid.Column='1' Grid.Row='1' Visibility='{TemplateBinding DetailsVisibility}'/>" +
            "<tk:DataGridRowHeader Grid.RowSpan='2' SelectiveScrollingGrid.SelectiveScrollingOrientation='Vertical' Visibility='{Binding HeadersVisibility, RelativeSource={RelativeSource AncestorType=tk:DataGrid}, Converter={x:Static DataGrid.HeadersVisibilityConverter}, ConverterParameter={x:Static DataGridHeadersVisibility.Row}}'/>" +
            "</SelectiveScrollingGrid></Border></ControlTemplate>";

        private static ControlTemplate _Template;

        public DataGridRow()
        {
            if (_Template == null)
                _Template = (ControlTemplate)XamlReader.Parse(TemplateXaml);
            Template = _Template;
        }
    }

    public class DataGridCell : System.Windows.Controls.DataGridCell
    {
    }

    public class DataGridRowHeader : System.Windows.Controls.Primitives.DataGridRowHeader
    {
    }

    public class DataGridColumnHeader : System.Windows.Controls.Primitives.DataGridColumnHeader
    {
    }

    /// <summary>
    /// The panel of a grid's rows.
    /// </summary>
    public class DataGridRowsPresenter : System.Windows.Controls.Primitives.DataGridRowsPresenter
    {
    }

    /// <summary>
    /// The row's cells: creates this namespace's cells.
    /// </summary>
    public class DataGridCellsPresenter : System.Windows.Controls.Primitives.DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridCell();
        }
    }

    /// <summary>
    /// The header row: creates this namespace's column headers.
    /// </summary>
    public class DataGridColumnHeadersPresenter : System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridColumnHeader();
        }
    }
}
