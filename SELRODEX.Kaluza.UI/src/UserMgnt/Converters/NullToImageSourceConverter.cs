/*
 * Passes any non-null value through unchanged and turns null into DependencyProperty.UnsetValue,
 * so the binding falls back to the target's fallback or default value instead of receiving null;
 * converting back is ignored.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.UserMgnt.Converters
{
    public class NullToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
