namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of value an interpreter function argument takes.
    /// </summary>
    public enum ArgType
    {
        Numeric,
        Integer,
        OptionalInteger,
        String,
        Scale,
        GateName,
        MeasurementName,
        DataSetIndex,
        Parameter,
        WavelengthGate,
    }
}
