namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The orientation of a report page.
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape,
    }
}
