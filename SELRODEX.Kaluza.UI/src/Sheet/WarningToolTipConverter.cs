/*
 * Builds a warning tooltip from exactly two bound values by placing them around a resource warning
 * text with a resource format string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// A value converter for creating a standard warning tooltip.
    /// </summary>
    public class WarningToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other count returns UnsetValue, so the binding uses its fallback.
            if (values.Length != 2)
            {
                return DependencyProperty.UnsetValue;
            }
            // values[0] and values[1] become format arguments 0 and 2, with the warning text as
            // argument 1.
            return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Assignment_WarningStringFormat, values[0].ToString(), Properties.Resources.Assignment_WarningToolTip, values[1].ToString());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; converting back throws.
            throw new NotImplementedException();
        }
    }
}
