namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// How the axes of a protocol are scaled.
    /// </summary>
    public enum ScaleModeType
    {
        None,
        Legacy,
        Astrios,
        FullRange,
        Linear,
        Logarithmic,
        Log,
        Tektronix,
        LogicalScale,
        LogScale,
        FourDecadeLogScale,
        CytometerDefined,
        CalibratedLinearScale,
        AstriosYO,
        Win,
        SSC,
        Mixed,
        Manual,
        Logicle,
        AstriosScale,
        UnitStandard,
        NativeScaleMode,
        Log4,
        Geometric,
        Galliosv1,
        FullDataRange,
        Full,
        Flouresence,
        Extended,
        Downsample,
        Display,
        Biexponential,
        AstriosNominal
    }
}
