namespace SELRODEX.Kaluza.Plot
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using SELRODEX.Kaluza.Core;

    /// <summary>
    ///     Represents an axis in a plot that has a scaled axis line.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Plot axes are line-like elements that resemble conventional Cartesian axes.
    ///         Axis elements may be horizontal or vertical.
    ///     </para>
    ///     <para>
    ///         Plot axes are similar to rulers, with labels that place values along
    ///         the axis.  The length of an axis corresponds directly to a range of
    ///         values represented by that axis.  Each pixel along an axis corresponds
    ///         to a portion of the represented range of values.
    ///     </para>
    /// </remarks>
    public class ScaledAxis : LabeledAxis
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ScaledAxis" /> class.
        /// </summary>
        public ScaledAxis()
            : this("")
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ScaledAxis" /> class.
        /// </summary>
        /// <param name="value">
        ///     The initial value of the first axis label.
        /// </param>
        public ScaledAxis(string value)
            : base(value)
        {
        }

        /// <summary>
        ///     Gets or sets the scale element associated with this axis.
        /// </summary>
        public new ScaledAxisLine Line
        {
            get
            {
                // Returns null when the base line is some other axis line type.
                return base.Line as ScaledAxisLine;
            }

            set
            {
                base.Line = value;
            }
        }

        internal override void CopySettingsFrom(Axis other)
        {
            // The labels and slider are copied by the base class first; the line settings are
            // copied only when the other axis is also scaled.
            base.CopySettingsFrom(other);

            var axis = other as ScaledAxis;
            if (axis == null)
            {
                return;
            }

            // Both lines are used without a null check, so both axes must have a ScaledAxisLine at
            // this point.
            ScaledAxisLine destination = this.Line;
            ScaledAxisLine source = axis.Line;

            destination.ShowTicks = source.ShowTicks;
            destination.LargeTickSize = source.LargeTickSize;
            destination.SmallTickSize = source.SmallTickSize;
            destination.FontFamily = source.FontFamily;
            destination.FontSize = source.FontSize;
            destination.FontStretch = source.FontStretch;
            destination.FontStyle = source.FontStyle;
            destination.FontWeight = source.FontWeight;
            destination.Foreground = source.Foreground;
            destination.ErrorHighlight = source.ErrorHighlight;
        }
    }
}
