using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.UserMgnt.Converters
{
    /// <summary>
    /// Shows an element once a sign-in has failed: a count of failed attempts above zero is
    /// Visible, else Collapsed.
    /// </summary>
    public class AttemptCounter2VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int count && count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
