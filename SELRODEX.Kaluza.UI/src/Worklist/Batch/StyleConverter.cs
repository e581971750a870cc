/*
 * Maps a row's ProcessedState to one of the three row styles held by BatchView, one per state. Any
 * other value throws NotImplementedException, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    internal class StyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a ProcessedState makes this cast throw.
            ProcessedState pstate = (ProcessedState)value;

            switch (pstate)
            {
                case ProcessedState.NotProcessed:
                    return BatchView.NotProcessedStyle;
                case ProcessedState.Processing:
                    return BatchView.ProcessingStyle;
                case ProcessedState.Processed:
                    return BatchView.ProcessedStyle;
                default:
                    throw new NotImplementedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
