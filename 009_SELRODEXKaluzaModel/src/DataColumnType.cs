namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of a data column.
    /// </summary>
    public enum DataColumnType
    {
        Normal,
        Customized,
        Characteristic,
        CustomizedParameter,
        Raw,
        Signal,
        Source,
        Standard,
    }
}
