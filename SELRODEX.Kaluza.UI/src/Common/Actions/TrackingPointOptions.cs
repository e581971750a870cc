namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// What a vertex change does to a polygon.
    /// </summary>
    public enum TrackingPointOptions
    {
        None,
        Add,
        Insert,
        Remove,
        XAndY,
    }
}
