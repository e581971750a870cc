/*
 * Wraps a native image object so that each getter calls the matching DLLAPI export with the shared
 * handler passed by reference. After every call the method reads mHandler.mError, which the native
 * side writes. A nonzero value raises NOException built from that handler, so callers receive
 * either a valid result or an exception. Text leaves the native side through a NOString, and paths
 * go in as UTF-8 bytes.
 */
using System.Runtime.InteropServices;

namespace DravoTia
{

    public class NOImage : DLLAPI
    {
        /// <summary>
        /// Every native call in this class receives and may update this handler, including its
        /// mError field, before the error check reads it.
        /// </summary>
        public NOHandler mHandler;
        public NOImage(NOHandler pHandler) { mHandler = pHandler; }

        /// <summary>
        /// Leaves mHandler at its default, with a zero package pointer and all numeric fields zero.
        /// </summary>
        public NOImage() { }
        ~NOImage()
        {
        }

        public string getFileName()
        {
            // The native call fills _str.mHandler, and the string is converted only after the
            // error check, so a failed call throws instead of returning text.
            NOString _str = new NOString();
            DLLAPI.NOImage_getFileName(ref mHandler, ref _str.mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return _str.getUTF8String();
        }
        public Image.Format getFormat()
        {
            // The native integer is cast straight to Image.Format, and a cast alone does not check
            // that the value is a defined member.
            Image.Format result = (Image.Format)DLLAPI.NOImage_getFormat(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }
        public void writeImageToFile(string destinationPath)
        {
            DLLAPI.NOImage_writeImageToFile(ref mHandler, System.Text.Encoding.UTF8.GetBytes(destinationPath));
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
        }
        /// <summary>
        /// pSize is passed with the buffer as its length, and the native uint result becomes true
        /// for any nonzero value: 1 gives true and 0 gives false.
        /// </summary>
        public bool getImageData([MarshalAs(UnmanagedType.LPArray)] byte[] pBuffer, uint pSize)
        {
            uint _bool = DLLAPI.NOImage_getImageData(ref mHandler, pBuffer,  pSize);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return _bool != 0;
        }



        public uint getImageSize()
        {
            uint result = DLLAPI.NOImage_getImageSize(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }

        public uint getWidthInPixels()
        {
            uint result = DLLAPI.NOImage_getWidthInPixels(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }
        public uint getHeightInPixels()
        {
            uint result = DLLAPI.NOImage_getHeightInPixels(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }
        /// <summary>
        /// The horizontal and vertical resolutions are read by separate native calls, each followed
        /// by its own error check.
        /// </summary>
        public double getXResolution()
        {
            double result = DLLAPI.NOImage_getXResolution(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }

        public double getYResolution()
        {
            double result = DLLAPI.NOImage_getYResolution(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }
        public Image.ColorType getColorType()
        {
            Image.ColorType result = (Image.ColorType)DLLAPI.NOImage_getColorType(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }
        public Image.BitDepth getBitDepth()
        {
            Image.BitDepth result = (Image.BitDepth)DLLAPI.NOImage_getBitDepth(ref mHandler);
            if (mHandler.mError != 0) throw new DravoTia.NOException(mHandler);
            return result;
        }



    }
}
