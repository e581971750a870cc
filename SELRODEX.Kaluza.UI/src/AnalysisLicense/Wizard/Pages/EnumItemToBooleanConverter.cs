using System;
using System.Windows;
using System.Windows.Data;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.License.Licensing;
using Microsoft.Win32;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    public class EnumItemToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// this converter takes an enum value of a radio button group and converts it to boolean.
        /// </summary>
        /// <param name="value">the enum value bound to the radio button group</param>
        /// <param name="targetType">the binding target type</param>
        /// <param name="parameter">the enum value represented by the radio button</param>
        /// <param name="culture">the culture</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // A null value throws here. The parameter must be the same boxed enum type, because a
            // string from XAML is never equal to it.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // Unchecking returns DoNothing, so only the button being checked writes back its own
            // enum value.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
        #endregion
    }
}
