using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SELRODEX.Kaluza.UI.UserMgnt.Converters
{
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte[] imageByteArray = (byte[])value;
            // Null or empty input yields no image instead of letting the decoder throw on an empty
            // stream.
            if (null == imageByteArray)
                return null;
            if (imageByteArray.Length == 0)
                return null;

            var bitmapImage = new BitmapImage();
            using (var ms = new MemoryStream(imageByteArray))
            {
                ms.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole stream during EndInit. This is required because the
                // MemoryStream is disposed as soon as the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = null;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
            }
            // Before binding image to an image control, we have to call the Freeze() method, 
            // to let the image be used on another thread. By default, image is created on a main 
            // UI thread and is not accessible from other threads.
            bitmapImage.Freeze();
            return bitmapImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
