namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Reports the number of bytes copied so far by <see cref="FileSystem.CopyFileEx"/>.
    /// </summary>
    public delegate void CopyFileExProgress(long transferred);
}
