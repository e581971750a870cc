namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// The 1-based filter indexes that the open file dialog starts with: "All files" is 1 and
    /// the aggregate filter of the offered types is 2.
    /// </summary>
    public static class FileDialogFilterIndex
    {
        /// <summary>
        /// The aggregate filter of the graphic file types offered.
        /// </summary>
        public const int CommonGraphic = 2;
    }
}
