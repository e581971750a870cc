namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of application the model serves.
    /// </summary>
    public enum ApplicationType
    {
        Analysis,
        GalliosAcquisition,
        FACSCanto,
        Acquisition,
        Cytometer,
        Fcs,
        Overlay,
        Reporter,
    }
}
