namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A data set segment, made with its position in the data set; nothing reads the position, so
    /// it is not kept.
    /// </summary>
    internal sealed class ok<TIndex, TSegment>
    {
        public ok(TIndex index, TSegment segment)
        {
            Segment = segment;
        }

        public TSegment Segment { get; private set; }
    }
}
