namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    ///     Represents an axis along which discrete values on a Cartesian
    ///     plot are set.
    /// </summary>
    public class DiscreteValueAxis : ScaledAxis
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DiscreteValueAxis"/> class.
        /// </summary>
        public DiscreteValueAxis()
            : this("")
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DiscreteValueAxis"/> class.
        /// </summary>
        /// <param name="label">
        ///     The axis label.
        /// </param>
        public DiscreteValueAxis(string label)
            : base(label)
        {
            this.Line = new DiscreteValueAxisLine();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DiscreteValueAxis"/> class.
        /// </summary>
        /// <param name="label">
        ///     The axis label.
        /// </param>
        /// <param name="noLine">
        ///     A value indicating whether an initial <see cref="DiscreteValueAxisLine"/>
        ///     instance should be create for the current <see cref="DiscreteValueAxis"/> instance.
        /// </param>
        public DiscreteValueAxis(string label, bool noLine)
            : base(label)
        {
            // Passing true leaves the axis without a line, so the caller must assign one before
            // layout or settings copies, which read Line.
            if (!noLine)
            {
                this.Line = new DiscreteValueAxisLine();
            }
        }

        /// <summary>
        ///     Gets or sets the scale element associated with this axis.
        /// </summary>
        public new DiscreteValueAxisLine Line
        {
            get
            {
                // Returns null when the line assigned through a base class is not a
                // DiscreteValueAxisLine.
                return base.Line as DiscreteValueAxisLine;
            }

            set
            {
                base.Line = value;
            }
        }
    }
}
