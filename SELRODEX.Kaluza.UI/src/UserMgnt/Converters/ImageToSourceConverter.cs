/*
 * Turns a System.Drawing image into a WPF BitmapImage for binding by saving it to a memory stream
 * in its own raw format and decoding that stream; a value that is not an Image converts to null,
 * and converting back throws.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;


namespace SELRODEX.Kaluza.UI.UserMgnt.Converters
{
    public class ImageToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = value as Image;
            if (image != null)
            {
                var ms = new MemoryStream();
                image.Save(ms, image.RawFormat);
                ms.Seek(0, SeekOrigin.Begin);
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad makes EndInit decode the whole stream at once, so the bitmap does not go
                // back to the stream later.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
