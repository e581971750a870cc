/*
 * Turns a plugin's usage status into the label for its toggle button: an enabled plugin shows the
 * disable text, a disabled one the enable text, and an unavailable one the unavailable text. Any
 * other status gives an empty label.
 */
using System;
using System.Globalization;using System.Windows.Data;


namespace SELRODEX.Kaluza.Plugin.UI
{
    class ButtonContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            Management.PluginUsageStatus status = (Management.PluginUsageStatus)value;
            switch (status)
            {
                case Management.PluginUsageStatus.Enabled:
                    result = SELRODEX.Kaluza.UI.Properties.Resources.Plugin_Management_Disable;
                    break;
                case Management.PluginUsageStatus.Disabled:
                    result = SELRODEX.Kaluza.UI.Properties.Resources.Plugin_Management_Enable;
                    break;
                case Management.PluginUsageStatus.UnAvailable:
                    result = SELRODEX.Kaluza.UI.Properties.Resources.Plugin_Management_UnAvailable;
                    break;
                default:
                    break;
            }

            return result;
        }
        /// <summary>
        /// Conversion is one-way; any binding that writes back to the status throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
