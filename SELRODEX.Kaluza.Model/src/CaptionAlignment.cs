namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The alignment of a column caption.
    /// </summary>
    public enum CaptionAlignment
    {
        Left,
        Center,
        Right,
    }
}
