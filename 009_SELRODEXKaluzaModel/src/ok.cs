namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A data set segment paired with its position in the data set.
    /// </summary>
    internal sealed class ok<TIndex, TSegment>
    {
        public ok(TIndex index, TSegment segment)
        {
            Index = index;
            Segment = segment;
        }

        public TIndex Index { get; private set; }

        public TSegment Segment { get; private set; }
    }
}
