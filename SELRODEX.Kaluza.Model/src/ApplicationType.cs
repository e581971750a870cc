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
        Overlay,
        Reporter,
        // The names the sheet and drag-drop code give this analysis program, in which every item
        // may be added and dragged, and the acquisition program that restricts them.
        Cytometer = Analysis,
        Fcs = Analysis,
        Acquisition = GalliosAcquisition,
    }
}
