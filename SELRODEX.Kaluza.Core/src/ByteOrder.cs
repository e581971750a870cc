namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Byte order of the integer and float values in an FCS DATA segment ($BYTEORD).
    /// </summary>
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian,
        MiddleEndian,
        ReverseMiddleEndian
    }
}
