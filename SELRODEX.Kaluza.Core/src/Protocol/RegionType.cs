namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// Kind of a region in an old protocol file. The protocol loader reads the kinds under their gate names.
    /// </summary>
    public enum RegionType
    {
        Unknown,
        Linear,
        Rectangular,
        Polygonal,
        Interval = Linear,
        Gate = Rectangular,
        Polygon = Polygonal
    }
}
