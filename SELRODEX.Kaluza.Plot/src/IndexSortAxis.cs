namespace SELRODEX.Kaluza.Plot
{
    ///<summary>
    /// Represents a IndexSort axis in a Plot
    ///</summary>
    public class IndexSortAxis : ScaledAxis
    {
        ///<summary>
        /// Creates an IndexSortAxis.
        ///</summary>
        public IndexSortAxis() : this("") { }

        ///<summary>
        /// Creates an IndexSortAxis with a label.
        ///</summary>
        ///<param name="label">label name</param>
        public IndexSortAxis(string label) : base(label)
        {
            // The default line is replaced so that ticks are labelled by sort index.
            Line = new IndexSortAxisLine();
        }

        ///<summary>
        /// Creates an IndexSortAxis with a given label, world minimum and world maximum.
        ///</summary>
        ///<param name="label">label name</param>
        ///<param name="worldMin">world minimum</param>
        ///<param name="worldMax">world maximum</param>
        public IndexSortAxis(string label, double worldMin, double worldMax) : this(label)
        {
            // Must run after the line is created in the chained constructor.
            Line.WorldMin = worldMin;
            Line.WorldMax = worldMax;
        }

        /// <summary>
        /// Gets or sets the IndexSortAxisLine for this IndexSortAxis.
        /// </summary>
        public new IndexSortAxisLine Line
        {
            // Returns null if base.Line holds a line of a different type.
            get { return base.Line as IndexSortAxisLine; }
            set
            {
                base.Line = value;
            }
        }
    }
}
