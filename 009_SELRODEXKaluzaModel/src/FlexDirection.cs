namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The side of a flex.
    /// </summary>
    public enum FlexDirection
    {
        Left,
        Right,
        Upper,
        Lower,
    }
}
