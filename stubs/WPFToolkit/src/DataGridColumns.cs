// Stand-in for the WPF Toolkit's DataGrid columns: WPF's own columns do the work.
namespace Microsoft.Windows.Controls
{
    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
        /// <summary>
        /// The binding of the column's cells to the row's data (the column's Binding).
        /// </summary>
        public System.Windows.Data.BindingBase DataFieldBinding
        {
            get { return Binding; }
            set { Binding = value; }
        }
    }

    public class DataGridCheckBoxColumn : System.Windows.Controls.DataGridCheckBoxColumn
    {
    }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
    {
    }
}
