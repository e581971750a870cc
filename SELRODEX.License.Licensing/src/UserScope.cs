namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// Whose settings a key configuration belongs to, and so where it is stored.
    /// </summary>
    public enum UserScope
    {
        AllUsers = 0,
    }
}
