namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    /// <summary>
    /// Where batch output is printed.
    /// </summary>
    public enum PrintMedia
    {
        Printer,
        File,
    }
}
