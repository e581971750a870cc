// Stand-in for the WPF Toolkit's DataGrid: WPF's own DataGrid does the work. Its template and its
// rows' template hold this namespace's presenters, so rows, cells and headers are of the types
// that the program's styles, class handlers and visual tree searches name.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        private const string TemplateXaml =
            "<ControlTemplate TargetType='tk:DataGrid' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:tk='clr-namespace:Microsoft.Windows.Controls;assembly=WPFToolkit'>" +
            "<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' Padding='{TemplateBinding Padding}' SnapsToDevicePixels='True'>" +
            "<ScrollViewer Name='DG_ScrollViewer' Focusable='False' CanContentScroll='{TemplateBinding ScrollViewer.CanContentScroll}' HorizontalScrollBarVisibility='{TemplateBinding ScrollViewer.HorizontalScrollBarVisibility}' VerticalScrollBarVisibility='{TemplateBinding ScrollViewer.VerticalScrollBarVisibility}'><ScrollViewer.Template><ControlTemplate TargetType='ScrollViewer'><Grid>" +
            "<Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='*'/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
            "<Grid.RowDefinitions><RowDefinition Height='Auto'/><RowDefinition Height='*'/><RowDefinition Height='Auto'/></Grid.RowDefinitions>" +
            "<Border Width='{Binding CellsPanelHorizontalOffset, RelativeSource={RelativeSource AncestorType=tk:DataGrid}}'/>" +
            "<tk:DataGridColumnHeadersPresenter Name='PART_ColumnHeadersPresenter' Grid.Column='1' Visibility='{Binding HeadersVisibility, RelativeSource={RelativeSource AncestorType=tk:DataGrid}, Converter={x:Static DataGrid.HeadersVisibilityConverter}, ConverterParameter={x:Static DataGridHeadersVisibility.Column}}'/>" +
            "<ScrollContentPresenter Name='PART_ScrollContentPresenter' Grid.Row='1' Grid.ColumnSpan='2' CanContentScroll='{TemplateBinding CanContentScroll}'/>" +
            "<ScrollBar Name='PART_VerticalScrollBar' Grid.Row='1' Grid.Column='2' Orientation='Vertical' Maximum='{TemplateBinding ScrollableHeight}' ViewportSize='{TemplateBinding ViewportHeight}' Value='{Binding VerticalOffset, Mode=OneWay, RelativeSource={RelativeSource TemplatedParent}}' Visibility='{TemplateBinding ComputedVerticalScrollBarVisibility}'/>" +
            "<ScrollBar Name='PART_HorizontalScrollBar' Grid.Row='2' Grid.Column='1' Orientation='Horizontal' Maximum='{TemplateBinding ScrollableWidth}' ViewportSize='{TemplateBinding ViewportWidth}' Value='{Binding HorizontalOffset, Mode=OneWay, RelativeSource={RelativeSource TemplatedParent}}' Visibility='{TemplateBinding ComputedHorizontalScrollBarVisibility}'/>" +
            "</Grid></ControlTemplate></ScrollViewer.Template>" +
            "<ItemsPresenter SnapsToDevicePixels='{TemplateBinding SnapsToDevicePixels}'/></ScrollViewer></Border></ControlTemplate>";

        private static ControlTemplate _Template;
        private static ItemsPanelTemplate _RowsPanel;

        public DataGrid()
        {
            if (_Template == null)
            {
                _Template = (ControlTemplate)XamlReader.Parse(TemplateXaml);
                FrameworkElementFactory rows = new FrameworkElementFactory(typeof(DataGridRowsPresenter));
                rows.SetValue(System.Windows.Controls.Panel.IsItemsHostProperty, true);
                _RowsPanel = new ItemsPanelTemplate(rows);
            }
            // These are set as local values, so they outrank any Template or ItemsPanel that a
            // style sets. In the toolkit's grid, the template comes from its theme style and gives
            // way to a style's setter.
            Template = _Template;
            ItemsPanel = _RowsPanel;
        }

        /// <summary>
        /// Raised when a cell's edit is about to be committed.
        /// </summary>
        public event EventHandler<DataGridEndingEditEventArgs> CommittingEdit;

        /// <summary>
        /// Raised before a cell enters edit mode; setting Cancel keeps it from editing.
        /// </summary>
        public new event EventHandler<DataGridBeginningEditEventArgs> BeginningEdit;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }

        protected override void OnBeginningEdit(System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            // The toolkit's grid has a single BeginningEdit event. Here, handlers on WPF's own
            // BeginningEdit run first, and this event is not raised once they have cancelled; a
            // Cancel set here is copied back.
            if (BeginningEdit != null && !e.Cancel)
            {
                DataGridBeginningEditEventArgs args = new DataGridBeginningEditEventArgs(e.Column, e.Row, e.EditingEventArgs);
                BeginningEdit(this, args);
                e.Cancel = args.Cancel;
            }
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (CommittingEdit != null && !e.Cancel && e.EditAction == DataGridEditAction.Commit)
            {
                DataGridEndingEditEventArgs args = new DataGridEndingEditEventArgs(e.Column, e.Row, e.EditingElement, e.EditAction);
                CommittingEdit(this, args);
                e.Cancel = args.Cancel;
            }
        }

        /// <summary>
        /// Makes the given cell the anchor from which a Shift-click selects a range.
        /// </summary>
        public void SetSelectionAnchor(DataGridCellInfo cellInfo)
        {
            FieldInfo anchor = typeof(System.Windows.Controls.DataGrid).GetField("_selectionAnchor", BindingFlags.Instance | BindingFlags.NonPublic);
            anchor.SetValue(this, (System.Windows.Controls.DataGridCellInfo?)(System.Windows.Controls.DataGridCellInfo)cellInfo);
        }

        /// <summary>
        /// Adds the item to the selection (the program reaches this through reflection).
        /// </summary>
        private void SelectItem(object item)
        {
            if (!SelectedItems.Contains(item))
                SelectedItems.Add(item);
        }

        /// <summary>
        /// Removes the item from the selection (the program reaches this through reflection).
        /// </summary>
        private void UnselectItem(object item)
        {
            SelectedItems.Remove(item);
        }
    }

    public class DataGridBeginningEditEventArgs : System.Windows.Controls.DataGridBeginningEditEventArgs
    {
        public DataGridBeginningEditEventArgs(System.Windows.Controls.DataGridColumn column, System.Windows.Controls.DataGridRow row, RoutedEventArgs editingEventArgs)
            : base(column, row, editingEventArgs)
        {
        }
    }

    public class DataGridEndingEditEventArgs : DataGridCellEditEndingEventArgs
    {
        public DataGridEndingEditEventArgs(System.Windows.Controls.DataGridColumn column, System.Windows.Controls.DataGridRow row, FrameworkElement editingElement, DataGridEditAction editAction)
            : base(column, row, editingElement, editAction)
        {
        }
    }
}
