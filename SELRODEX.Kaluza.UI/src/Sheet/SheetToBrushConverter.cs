using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// SheetToBrushConverter
    /// </summary>
    public class SheetToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the plot sheet brush.
        /// </summary>
        /// <value>The plot sheet brush.</value>
        public Brush PlotSheetBrush { get; set; }

        /// <summary>
        /// Gets or sets the report sheet brush.
        /// </summary>
        /// <value>The report sheet brush.</value>
        public Brush ReportSheetBrush { get; set; }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only SheetWrapper values are mapped; any other type, or null, gets no brush.
            SheetWrapper wrapper = value as SheetWrapper;

            if (wrapper == null)
            {
                return null;
            }

            // The plot-sheet check comes first, so a sheet that matched both types would get the
            // plot brush.
            if (wrapper.Sheet is PlotSheet)
            {
                return this.PlotSheetBrush;
            }
            else if (wrapper.Sheet is ReportSheet)
            {
                return this.ReportSheetBrush;
            }

            // A sheet that is neither a plot sheet nor a report sheet returns null, which leaves
            // the target property with no brush.
            return null;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works in one direction only.
            throw new NotImplementedException();
        }
    }
}
