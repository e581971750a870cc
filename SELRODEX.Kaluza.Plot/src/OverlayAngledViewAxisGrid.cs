/*
 * Draws the gridlines of the angled overlay view, in which each overlay layer is shifted right by
 * the angled X offset and up by the angled Y offset. Each line runs from the plot's bottom edge
 * back to the deepest layer, which sits (ParameterCount - 1) offsets away. DrawAngledViewAxisLine
 * stores the overlay plot in _Overlayplot before it calls the helpers, and the helpers read
 * ParameterCount from that field, so they depend on being called from it. Pens are built on first
 * use and frozen.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;


namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// A visual class that renders inner gridlines of overlay angle view
    /// </summary>
    public class OverlayAngledViewAxisGrid
    {
        #region Pens

        Brush _MajorStroke = new SolidColorBrush(Colors.Gray);
        double _MajorStrokeThickness = 1;
        Brush _MinorStroke = new SolidColorBrush(Colors.Gray);
        double _MinorStrokeThickness = 0.5;

        Pen _LargePen = null;
        internal Pen SmallPen
        {
            get
            {
                // The pen is built once; freezing makes it read-only, so WPF does not track it for
                // changes.
                if (_SmallPen == null)
                {
                    Pen in_pen = new Pen(this._MinorStroke, this._MinorStrokeThickness);
                    if (in_pen.CanFreeze)
                    {
                        in_pen.Freeze();
                    }
                    this._SmallPen = in_pen;
                }
                return this._SmallPen;
            }
        }
        internal Pen LargePen
        {
            get
            {
                if (this._LargePen == null)
                {
                    Pen in_pen = new Pen(this._MajorStroke, this._MajorStrokeThickness);
                    if (in_pen.CanFreeze)
                    {
                        in_pen.Freeze();
                    }
                    this._LargePen = in_pen;
                }
                return this._LargePen;
            }
        }
        #endregion Pens

        OverlayPlot _Overlayplot;
        Pen _SmallPen = null;

        #region Normal Grids

        public void DrawAngledViewAxisLine(DrawingContext dc, Size gridsize, Size plotsize, OverlayPlot overlayplot, double angledxoffset, double angledyoffset)
        {
            Axis axis = null;
            List<double> mjorPositions = null;
            List<double> minorPositions = null;
            if (mjorPositions == null)
            {
                mjorPositions = new List<double>();
            }
            if (minorPositions == null)
            {
                minorPositions = new List<double>();
            }            

            
            this._Overlayplot = overlayplot;
            axis = overlayplot.Parent.XAxis1;

            // Fills both lists with the world tick values of the parent's first X axis.
            axis.GetTickPositions(mjorPositions, minorPositions);

            // The two slanted outer edges are always drawn with the major pen; tick lines are
            // drawn only when the overlay's X axis shows ticks.
            DrawGridOutlines(dc, LargePen, gridsize, plotsize, angledxoffset, angledyoffset);
            if (overlayplot.XAxis.Line.ShowTicks)
            {
                if (minorPositions != null)
                {
                    // Minor lines go first, so major lines paint over them where they coincide.
                    DrawGridLines(dc, axis, SmallPen, minorPositions, gridsize, plotsize, angledxoffset, angledyoffset);
                }
                if (mjorPositions != null)
                {
                    DrawGridLines(dc, axis, LargePen, mjorPositions, gridsize, plotsize, angledxoffset, angledyoffset);
                }
            }



        }

        private void DrawGridLines(DrawingContext dc, Axis axis, Pen pen, IList<double> positions, Size gridsize, Size plotsize, double angledxoffset, double angledyoffset)
        {
            double gridwidth = gridsize.Width - 1;
            double gridheight = gridsize.Height;

            // Example: with ParameterCount 3, angled offsets 10 and 8 and a plot height of 200,
            // xoffset is 20 and yoffset is 200 - 16 = 184.
            double xoffset = angledxoffset * (_Overlayplot.ParameterCount - 1);
            double yoffset = plotsize.Height - angledyoffset * (_Overlayplot.ParameterCount - 1);

            // Each line's wall end lies at the back layer's height, and its floor end lies on the
            // plot's bottom edge.
            Point wall = new Point(1, 1 + yoffset);
            Point floor = new Point(gridwidth, plotsize.Height);

            double halfThickness = 0.5 * pen.Thickness;

            IList<double> displayPositions = axis.WorldToDisplay(positions);
            IList<double> modifiedPresitions = displayPositions;
            // When the last tick lands past the grid width, every entry of the returned list is
            // multiplied by (1 - DefaultOverlayAngledViewWidthPercentage), which squeezes the
            // ticks into the width left after the angled depth.
            if (displayPositions.Count > 0 && (displayPositions[displayPositions.Count - 1] > gridsize.Width) && (modifiedPresitions[modifiedPresitions.Count - 1] >= gridsize.Width - 1))
            {
                int n = displayPositions.Count;
                for (int m = 0; m < n; m++)
                {

                    modifiedPresitions[m] = displayPositions[m] * (1 - PlotConstants.DefaultOverlayAngledViewWidthPercentage);
                }
            }

            StreamGeometry sg = new StreamGeometry();

            using (StreamGeometryContext sgc = sg.Open())
            {
                for (int i = 0, n = modifiedPresitions.Count; i < n; i++)
                {

                    wall.X = modifiedPresitions[i];

                    // Example: tick 50, pen thickness 1 and xoffset 20 give a floor at (50.5, 200)
                    // and a wall at (70.5, 185), so each line slants back to the right.
                    wall.X += halfThickness;
                    floor.X = wall.X;
                    wall.X += xoffset;
                    // Each tick gets its own open, unfilled figure.
                    sgc.BeginFigure(wall, false, false);
                    sgc.LineTo(floor, true, true);

                }
            }
            if (sg.CanFreeze)
            {
                sg.Freeze();
            }
            dc.DrawGeometry(null, pen, sg);
        }

        private void DrawGridOutlines(DrawingContext dc, Pen pen, Size gridsize, Size plotsize, double angledxoffset, double angledyoffset)
        {
            double gridwidth = gridsize.Width - 1;
            double gridheight = gridsize.Height;

            double xoffset = angledxoffset * (_Overlayplot.ParameterCount - 1);
            double yoffset = plotsize.Height - angledyoffset * (_Overlayplot.ParameterCount - 1);

            // One edge runs from the left front corner (0, height) to (xoffset, yoffset), and the
            // other from (gridwidth, height) to (gridwidth + xoffset, yoffset).
            Point lefttop = new Point(0, plotsize.Height);
            Point righttop = new Point(xoffset, yoffset);

            Point rightbtm = new Point(gridwidth, plotsize.Height);
            Point btmtop = new Point(gridwidth + xoffset, yoffset);

            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext sgc = sg.Open())
            {
                sgc.BeginFigure(lefttop, false, false);
                sgc.LineTo(righttop, true, true);
                sgc.BeginFigure(rightbtm, false, false);
                sgc.LineTo(btmtop, true, true);
            }
            if (sg.CanFreeze)
            {
                sg.Freeze();
            }
            dc.DrawGeometry(null, pen, sg);
        }

        #endregion
    }
}
