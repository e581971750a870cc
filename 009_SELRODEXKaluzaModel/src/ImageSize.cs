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
        ThumbnailIcon,
    }
}
