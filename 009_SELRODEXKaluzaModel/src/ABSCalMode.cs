namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How an absolute count is calculated: from a calibration factor or from the sample volume.
    /// </summary>
    public enum ABSCalMode
    {
        UseABSCalFactor,
        UseVolumn,
        AutoIncludeBeads,
        BeadsGate,
        BeadsMode,
        Factor,
        Fluorescence,
        Volumetric,
    }
}
