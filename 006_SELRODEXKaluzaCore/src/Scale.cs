namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Scale of a parameter axis.
    /// </summary>
    public enum Scale
    {
        Unknown,
        Linear,
        Logarithmic,
        Logicle,
        Log,
        BiExponential,
        LogScale,
        Default,
        BiExp,
        Hyperlog,
        Lin,
        Radar,
        Logicile,
        LOG,
        LINEAR,
        AsDefined,
        Original,
        None,
        Fl1A,
        Calibrated,
        Biexponential,
        Asinh,
        Unspecified,
        Inverse,
        Interval,
        Bilog,
        Bilinear,
        Track,
        Percent,
        Logrithmic,
        LogarithmicT,
        LinearScale,
        LOGICLE,
        Internal,
        HYPERLOG,
        FlowJo,
        CyToF,
        Custom,
        Categorical,
        Bivariate,
        Bilogarithmic,
        Auto,
        Astrios,
        // The analysis file writes Unknown under this name (U) and reads it back as Unknown.
        Undefined = Unknown
    }
}
