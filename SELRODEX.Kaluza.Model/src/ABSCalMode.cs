namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How an absolute count is calculated: from a calibration factor or from the sample volume.
    /// </summary>
    public enum ABSCalMode
    {
        UseABSCalFactor,
        UseVolumn,
        // The names the protocol options page, the statistics and the LIS and plug-in services give
        // the two modes the analysis file saves: a calibration factor on a beads gate, or a volume.
        Fluorescence = UseABSCalFactor,
        BeadsMode = UseABSCalFactor,
        BeadsGate = UseABSCalFactor,
        AutoIncludeBeads = UseABSCalFactor,
        Factor = UseABSCalFactor,
        Volumetric = UseVolumn,
    }
}
