/*
 * Names a Left or Right vertical segment, or None.
 */
namespace SELRODEX.Kaluza.Plot
{
    public enum VerticalSegment
    {
        None,
        Left,
        Right
    }
}
