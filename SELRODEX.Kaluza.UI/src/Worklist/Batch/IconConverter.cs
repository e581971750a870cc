/*
 * Chooses the status icon for a batch row from two bound values: the ProcessedState in values[0]
 * and an error flag in values[1]. The error icon wins over everything, and a processing entry gets
 * the green bullet. Anything else gets no image, including values of the wrong type that fail the
 * casts.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    internal class IconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                bool hasErrors = (bool)values[1];

                if (hasErrors)
                    return new BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/error.png"));

                ProcessedState pstate = (ProcessedState)values[0];

                if (pstate == ProcessedState.Processing)
                    return new BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/bullet_ball_green.png"));
            }
            catch (InvalidCastException)
            {
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
