using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

// ReSharper disable once CheckNamespace


namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents a DiscreteValueAxisLine objects.
    /// </summary>
    public class DiscreteValueAxisLine : LinearAxisLine
    {
        #region Constants

        /// <summary>
        /// Tick label is truncated to MaxTickLabelWidth if it tends to be too narrow.
        /// </summary>
        public static readonly int MinTicksForMaxLabelWidth = 4;

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DiscreteValueAxisLine()
        {
            // The world range is driven by the value count through the Changed handler. The
            // initial range is 0 to 0.
            Values = new PlotParameterCollection<DiscreteValue>();

            Values.Changed += DiscreteValuesCollectionChanged;

            WorldMax = 0.0;
            WorldMin = 0.0;
        }

        #endregion // Constructor

        #region Protected

        protected PlotParameterCollection<DiscreteValue> Values;

        #endregion // Protected 

        #region public

        /// <summary>
        /// Gets the discrete values.
        /// </summary>
        /// <value>a list of discrete value in readonly format.</value>
        public IList<DiscreteValue> DiscreteValues
        {
            get
            {
                return Values.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the maximum tick label width.
        /// </summary>
        public double MaxTickLabelWidth
        {
            get 
            {
                // Width per category minus the margins on both sides, floored and never negative.
                // The span is treated as at least 4, so a few categories do not produce very wide
                // labels. Example: an axis length of 400, span 9 and margin 5 give 400/9 - 10 =
                // 34.
                return Math.Max(0.0, Math.Floor((Parent.AxisLength) / (Math.Max(WorldMax - WorldMin, MinTicksForMaxLabelWidth)) - 2.0 * TickLabelMargin));
            }
        }
        #endregion // public

        #region private

        /// <summary>
        /// this is where the axis get draw.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void Draw(DrawingContext drawingContext)
        {
            // Replaces the linear drawing, so the scale-power logic and cached ticks of the base
            // class are not used here.
            InternalDraw(drawingContext);
        }

        #endregion // private

        #region Methods

        /// <summary>
        /// Adds the discrete value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        /// <returns></returns>
        public DiscreteValue AddDiscreteValue(string value, bool isError)
        {
            // Appends at the end of the list.
            return AddDiscreteValue(Values.Count, value, isError);
        }

        /// <summary>
        /// Adds the discrete value.
        /// </summary>
        /// <param name="valueIndex">Index of the value.</param>
        /// <param name="value">The value.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        /// <returns></returns>
        public DiscreteValue AddDiscreteValue(int valueIndex, string value, bool isError)
        {
            var discreteValue = new DiscreteValue(value, isError);

            // Subscribes so that editing a value remeasures the axis. RemoveDiscreteValue
            // unsubscribes, which keeps a removed value from holding the axis.
            discreteValue.Changed += DiscreteValueChanged;

            // Inserting into the collection raises Changed, which updates WorldMax.
            Values.Insert(valueIndex, discreteValue);

            return discreteValue;
        }

        /// <summary>
        /// Removes the discrete value.
        /// </summary>
        public bool RemoveDiscreteValue()
        {
            // Removes the last value. On an empty list the index is -1, so it returns false.
            return RemoveDiscreteValue(Values.Count - 1);
        }

        /// <summary>
        /// Removes the discrete value.
        /// </summary>
        /// <param name="valueIndex">Index of the value.</param>
        /// <returns></returns>
        public bool RemoveDiscreteValue(int valueIndex)
        {
            if (valueIndex < 0 || valueIndex >= Values.Count) return false;
            var discreteValue = Values[valueIndex];
            Values.RemoveAt(valueIndex);
            discreteValue.Changed -= DiscreteValueChanged;

            return true;
        }

        /// <summary>
        /// Removes all discrete values.
        /// </summary>
        public void RemoveAllDiscreteValue()
        {
            // Iterates backwards so the indices stay valid while items are removed.
            for (var i = Values.Count - 1; i >= 0; i--)
            {
                RemoveDiscreteValue(i);
            }
        }

        /// <summary>
        /// Gets tick positions for large and small ticks
        /// </summary>
        /// <param name="largeTickPositions">Large tick positions</param>
        /// <param name="smallTickPositions">Small tick positions</param>
        /// <param name="length">axisLength</param>
        public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length)
        {
            if (largeTickPositions != null) largeTickPositions.Clear();
            if (smallTickPositions != null) smallTickPositions.Clear();

            // Each category gets one large tick at its index and no small ticks.
            // largeTickPositions must not be null here.
            for (var i = 0; i < Values.Count; i++)
            {
                largeTickPositions.Add(i);
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// draws the tick label
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="position">The position.</param>
        /// <param name="point">The point.</param>
        protected override void DrawTickLabel(DrawingContext drawingContext, double position, Point point)
        {
            var fmtText = GetDiscreteTickLabel(position);
            var pos = CalculateTickLabelPosition(point, fmtText.Width, fmtText.Height);
            drawingContext.DrawText(fmtText, pos);
        }

        /// <summary>
        /// Calculates the size of the discrete tick label.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        protected override Size CalculateTickLabelSize(double position)
        {
            var fmtText = GetDiscreteTickLabel(position);
            return new Size(fmtText.Width, fmtText.Height);
        }

        #endregion Protected

        #region Private Methods
        /// <summary>
        /// get the tick label string, and whether it is an error value
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        protected FormattedText GetDiscreteTickLabel(double position)
        {
            // The position is truncated toward zero. Any index outside the list gives an empty
            // label.
            var index = (int)position;

            if (index >= 0 && index < Values.Count)
            {
                // Error values are drawn with ErrorHighlight. Long labels are wrapped up to the
                // row limit and then trimmed with an ellipsis.
                return new FormattedText(Values[index].Value, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface, TickFontSize,  Values[index].IsError? ErrorHighlight: Foreground)
                {
                    // Restrict maximum lines.
                    MaxLineCount = PlotConstants.MaximumLabelRows,
                    MaxTextWidth = MaxTickLabelWidth,
                    Trimming = TextTrimming.CharacterEllipsis
                };
            }
            else
            {
                return new FormattedText(string.Empty, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface, TickFontSize, Foreground);
            }
        }

        /// <summary>
        /// called by it self if any structural changes are made.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DiscreteValuesCollectionChanged(object sender, EventArgs e)
        {
            // Keeps one unit per value, starting at WorldMin. With WorldMin 0 and 5 values,
            // WorldMax becomes 4.
            WorldMax = Values.Count - WorldMin - 1;
            InvalidateAllMeasures();
        }

        /// <summary>
        /// called by it self if any value has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DiscreteValueChanged(object sender, EventArgs e)
        {
            InvalidateAllMeasures();
        }
        #endregion Private Methods

    }
}
