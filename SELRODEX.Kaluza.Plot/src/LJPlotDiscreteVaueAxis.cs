using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// QC Plot Discrete Value Axis. This is a Chart Axis. 
    /// </summary>
    /// <seealso cref="SELRODEX.Kaluza.Plot"/>
    public sealed class LJPlotDiscreteVaueAxis : DiscreteValueAxis
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LJPlotDiscreteVaueAxis"/> class.
        /// </summary>
        public LJPlotDiscreteVaueAxis() : this("")
        {

        }


        /// <summary>
        /// Fixed axis height before scaling. The measured height is always this value times Scale,
        /// whatever the content.
        /// </summary>
        private int axisXHeight = 50;

        public  int OffsetLeftX = 4;
        public  int OffsetRightX = 4;

        /// <summary>
        /// Initializes a new instance of the <see cref="LJPlotDiscreteVaueAxis"/> class.
        /// </summary>
        /// <param name="label">The label.</param>
        public LJPlotDiscreteVaueAxis(string label) : base(label, true)
        {
            Line = new QCPlotDiscreteValueAxisLine();
            // The offset fields are copied once, at construction. Changing OffsetLeftX or
            // OffsetRightX later does not reach the line.
            Line.OffsetRightX = OffsetRightX;
            Line.OffsetLeftX = OffsetLeftX;
        }

        /// <summary>
        /// Gets or sets the line of chart axis
        /// </summary>
        /// <value>The line of chart axis.</value>
        public new QCPlotDiscreteValueAxisLine Line
        {
            get { return base.Line as QCPlotDiscreteValueAxisLine; }
            set
            {
                base.Line = value;
            }
        }

        /// <summary>
        /// Measures the size required for the axis.
        /// </summary>
        /// <param name="constraint">The size available for measurement.</param>
        /// <returns>The size needed for the axis.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            Size desirdSize = MeasureOverrideInternal(constraint);
            // The rectangle spans the line's X range and runs from Y1 down by the scaled fixed
            // height.
            Rect rectangle = new Rect(new Point(Line.X1,Line.Y1), new Point(Line.X2,Line.Y1+axisXHeight * Scale));
            Line.Rectangle = rectangle;
            // The tick length is 5 units times Scale, rounded. Scale 1.5 gives 8.
            Line.TickLength = (int)System.Math.Round(5.0 * Scale);
            // The base width is kept, and the height is replaced by the fixed scaled height.
            desirdSize = new Size(desirdSize.Width,rectangle.Height);
            BoundingBox.Width = desirdSize.Width;
            BoundingBox.Height = desirdSize.Height;
            BoundingBox.Measure(desirdSize);
            return desirdSize;
        }
    }
}
