using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Utilities
{
    public static class ByteArrayImageConverter
    {
        public static byte[] ToByteArray(Image image)
        {
            using (var ms = new MemoryStream())
            {
                // Saved as BMP whatever the source format, so the byte array is uncompressed and
                // can be much larger than the original file.
                image.Save(ms, ImageFormat.Bmp);
                return ms.ToArray();
            }
        }

        public static Image FromByteArray(byte[] bytes)
        {
            // The stream is left open while the Image is still in use; GDI+ may need its
            // source stream for the image's lifetime.
            var ms = new MemoryStream(bytes);
            return Image.FromStream(ms);
        }
    }
}
