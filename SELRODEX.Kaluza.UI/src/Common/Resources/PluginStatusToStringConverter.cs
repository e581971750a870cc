/*
 * A WPF value converter that maps PluginUsageStatus values to localized resource strings and back.
 * Convert returns UnsetValue for null or non-status input, and an empty string for any status
 * other than Enabled, Disabled or UnAvailable. ConvertBack matches only those same three resource
 * strings, so only text that Convert produced under the same resource culture converts back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using SELRODEX.Kaluza.Plugin.Management;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common.Resources
{
    public class PluginStatusToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;

            PluginUsageStatus status;
            // This is an unboxing cast, so a boxed value of any other type throws
            // InvalidCastException and yields UnsetValue, which tells the binding no value was
            // produced.
            try { status = (PluginUsageStatus)value; }
            catch (InvalidCastException) { return DependencyProperty.UnsetValue; }

            var text = string.Empty;

            if (status == PluginUsageStatus.Enabled)
                text = Properties.Resources.Plugin_Usage_Status_Enabled;

            else if (status == PluginUsageStatus.Disabled)
                text = Properties.Resources.Plugin_Usage_Status_Disabled;

            else if (status == PluginUsageStatus.UnAvailable)
                    text = Properties.Resources.Plugin_Usage_Status_UnAvailable;

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PluginUsageStatus status;
            var text = value.ToString();
            // string.Equals compares ordinally and case-sensitively, and the culture argument is
            // not used. Text that differs only in case falls through to UnsetValue.
            if (text.Equals(Properties.Resources.Plugin_Usage_Status_Enabled))
                status = PluginUsageStatus.Enabled;
            else if (text.Equals(Properties.Resources.Plugin_Usage_Status_Disabled))
                status = PluginUsageStatus.Disabled;
            else if (text.Equals(Properties.Resources.Plugin_Usage_Status_UnAvailable))
                status = PluginUsageStatus.UnAvailable;
            else return DependencyProperty.UnsetValue;
            return status;
        }
    }
}
