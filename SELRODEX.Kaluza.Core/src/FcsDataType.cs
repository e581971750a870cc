namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Type of the values in an FCS DATA segment ($DATATYPE).
    /// </summary>
    public enum FcsDataType
    {
        Integer,
        Float,
        Double,
        Ascii
    }
}
