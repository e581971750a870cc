/*
 * Turns a bound value into a Visibility: Visible only when the value is a List<object>, even an
 * empty one, and Collapsed otherwise, including for null; converting back always throws.
 */
namespace SELRODEX.Kaluza {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class MenuVisibilityConverter : IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture) {
            List<object> moduleList = value as List<object>;
            return moduleList == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture) {
            throw new InvalidOperationException();
        }
    }
}
