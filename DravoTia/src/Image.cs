namespace DravoTia
{
    /// <summary>Base class for objects that are based on a part of an XPS package.</summary>
    public class NOPartBased : DLLAPI
    {
        /// <summary>Part handle.</summary>
        public NOHandler mHandler;
    }

    /// <summary>
    /// Holds the image enums; its numeric values are shared with the native side.
    /// </summary>
    public class Image : DLLAPI
    {
        public Image()
        {
        }

        public enum BitDepth : int
        {
            /// <summary>
            /// These values cross to native code as int, so they must not be renumbered.
            /// </summary>
            B1 = 0,
            B2 = 1,
            B4 = 2,
            B8 = 3,
            B16 = 4,
        }

        public enum ColorType : int
        {
            /// <summary>
            /// Numeric values must match the native color types.
            /// </summary>
            GRAY = 0,
            GRAYA = 1,
            PALETTE = 2,
            RGB = 3,
            ARGB = 4,
            CMYK = 5,
        }

        public enum Format : int
        {
            /// <summary>
            /// 0 means the format could not be determined.
            /// </summary>
            unknown = 0,
            png = 1,
            tiff = 2,
            jpeg = 3,
            hdphoto = 4,
        }
    }
}
