namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of a zoom-in marker.
    /// </summary>
    public enum ZoomInMarkerType
    {
        Default,
        Linear,
        Rectangle,
        None,
    }
}
