namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The positions of the X and Y axes in a gate's axis list.
    /// </summary>
    internal static class ChannelAxis
    {
        public const int X_AXIS = 0;
        public const int Y_AXIS = 1;
    }
}
