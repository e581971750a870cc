// Stand-in for the WPF Toolkit's DataGridHelper: the star column sizing that the worklist grid
// calls through reflection.
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    internal static class DataGridHelper
    {
        /// <summary>
        /// Shares the available width among the grid's star columns in proportion to their star
        /// values, within each column's minimum and maximum width.
        /// </summary>
        public static void ComputeStarColumnWidths(DataGrid dataGrid, double availableSpace)
        {
            double totalStars = 0.0;
            foreach (System.Windows.Controls.DataGridColumn column in dataGrid.Columns)
            {
                if (column.Width.IsStar && column.Visibility == System.Windows.Visibility.Visible)
                    totalStars += column.Width.Value;
            }
            if (totalStars <= 0.0)
                return;

            foreach (System.Windows.Controls.DataGridColumn column in dataGrid.Columns)
            {
                if (!column.Width.IsStar || column.Visibility != System.Windows.Visibility.Visible)
                    continue;
                double width = System.Math.Max(availableSpace, 0.0) * column.Width.Value / totalStars;
                width = System.Math.Min(System.Math.Max(width, column.MinWidth), column.MaxWidth);
                column.Width = new System.Windows.Controls.DataGridLength(column.Width.Value, System.Windows.Controls.DataGridLengthUnitType.Star, width, width);
            }
        }
    }
}
