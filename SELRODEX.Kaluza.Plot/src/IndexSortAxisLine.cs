using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    ///<summary>
    /// Represents a IndexSortAxisLine with minor, major ticks and labels.
    ///</summary>
    public class IndexSortAxisLine : ScaledAxisLine
    {
        #region private
        private List<string> _LabelList;

        private SortIndexType _type;
        #endregion  private


        public SortIndexType Type
        {
            get { return _type; }
            set { _type = value; }
        }


        ///<summary>
        /// Constructor
        ///</summary>
        public IndexSortAxisLine()
        {
            // Index 0 maps to an empty label, 1 to 26 map to A to Z, and 27 to 32 map to doubled
            // letters. This gives 33 entries, which matches the clamp to 32 below.
            _LabelList = new List<string>()
                {
                    "",
                    "A",
                    "B",
                    "C",
                    "D",
                    "E",
                    "F",
                    "G",
                    "H",
                    "I",
                    "J",
                    "K",
                    "L",
                    "M",
                    "N",
                    "O",
                    "P",
                    "Q",
                    "R",
                    "S",
                    "T",
                    "U",
                    "V",
                    "W",
                    "X",
                    "Y",
                    "Z",
                    "AA",
                    "BB",
                    "CC",
                    "DD",
                    "EE",
                    "FF"
                };
        }

        ///<summary>
        /// Returns the positions for ticks according to its length, larger and smaller divisions.
        ///</summary>
        ///<param name="largeTickPositions">large ticks positions</param>
        ///<param name="smallTickPositions">small ticks positions</param>
        ///<param name="length">axis length</param>
        public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length)
        {
            double largeTickStep = LargeTickStep;
            double largeTickValue = LargeTickValue;

            GetLinearTickPositions(largeTickPositions, smallTickPositions, length, WorldMin, WorldMax, largeTickStep, largeTickValue);
        }

        ///<summary>
        /// Draws the tick label.
        ///</summary>
        ///<param name="drawingContext">drawing context</param>
        ///<param name="position">tick position to draw on axis line</param>
        ///<param name="point">to display point</param>
        protected override void DrawTickLabel(DrawingContext drawingContext, double position, Point point)
        {
            DrawSortIndexTickLabel(drawingContext, position, point);
        }

        private void DrawSortIndexTickLabel(DrawingContext drawingContext, double position, Point point)
        {
            var fmtText = GetLinearTickLabel(position);
            var pos = CalculateTickLabelPosition(point, fmtText.Width, fmtText.Height);
            drawingContext.DrawText(fmtText, pos);
        }

        /// <summary>
        /// Gets teh tick label size and position.
        /// </summary>
        /// <param name="position">position to calculate tick label size</param>
        /// <returns>size of tick label</returns>
        protected override Size CalculateTickLabelSize(double position)
        {
            // Sizes are measured at whole positions, because fractional positions give empty
            // labels.
            position = Math.Round(position);
            return CalculateSortIndexTickLabelSize(position);
        }

        private Size CalculateSortIndexTickLabelSize(double position)
        {
            FormattedText fmtText = GetLinearTickLabel(position);

            return new Size(fmtText.Width, fmtText.Height);
        }

        private FormattedText GetLinearTickLabel(double position)
        {
            // Near-zero values are snapped to zero so that floating-point noise still counts as
            // position 0.
            if (Math.Abs(position) <= PlotConstants.ZeroThreshold)
            {
                position = 0.0;
            }

            string text = GetLabelTextFromPosition(position);

            return new FormattedText(string.Format(CultureInfo.CurrentCulture, "{0}",
                                                                      text),
                                                                      CultureInfo.CurrentCulture,
                                                                      FlowDirection.LeftToRight,
                                                                      Typeface,
                                                                      TickFontSize,
                                                                      Foreground);
        }

        ///<summary>
        /// Returns the label text for the specified position.
        ///</summary>
        ///<param name="position">position on the plot associated with a label</param>
        ///<returns>label text</returns>
        private string GetLabelTextFromPosition(double position)
        {
            string labelText = String.Empty;
            double roundedPosition = Math.Round(position);
            // Only whole-number positions get a label, so small ticks between them stay blank.
            if (!DoubleUtilities.AreClose(position, roundedPosition))
                return labelText;

            if (_type == SortIndexType.SortLabel)
            {
                // The clamp keeps the index within the 33-entry list.
                if (roundedPosition > 32.0)
                    roundedPosition = 32.0;
                if (roundedPosition < 0.0)
                    roundedPosition = 0.0;
                labelText = _LabelList[(int)roundedPosition];
            }
            else
                labelText = position.ToString();


            return labelText;
        }


        ///<summary>
        /// Converts world coordinates to display (screen) coordinates.
        ///</summary>
        ///<param name="coordinates">world coordinates</param>
        ///<param name="offset">offset from to apply to resulting coordinate</param>
        ///<param name="round">defines whether the resulting coordinate should be rounded or not</param>
        ///<returns>list of coordinates where the ticks will be drawn</returns>
        public override IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round)
        {
            return LinearWorldToDisplay(coordinates, offset, round);
        }

        ///<summary>
        /// Converts display (screen) coordinates to world coordinates.
        ///</summary>
        ///<param name="coordinates">display coordinates.</param>
        ///<param name="offset">offset from axis beginning point (in display)</param>
        ///<returns>list of world coordinates</returns>
        public override IList<double> DisplayToWorld(IList<double> coordinates, double offset)
        {
            return DisplayToLinearWorld(coordinates, offset);
        }

        /// <summary>
        /// Gets the min blank position for tick labels on the axis
        /// </summary>
        protected override double MinimumTickLabelLengthPosition
        {
            // Uses WorldMax, the end of the axis, as the reference position for label length.
            get { return WorldMax; }
        }
    }
}
