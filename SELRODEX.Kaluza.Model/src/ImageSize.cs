namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The resolution of a plot image.
    /// </summary>
    public enum ImageSize
    {
        Size128,
        Size256,
        Size512,
        Size1024,
        Size2048,

        /// <summary>
        /// The smallest size, which a resolution slider shows before it is given a plot's size.
        /// </summary>
        ThumbnailIcon = Size128,
    }
}
