/*
 * Draws the stored points as a connected blue line on a plot layer, but only while auto-gate mode
 * is on. Callers append points with AddPoints and empty them with RemovePoints, and Draw reads
 * that same list when the layer renders. Accept hands the layer to a visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.Plot
{
    public class PlotIndicatorLayer : PlotLayer
    {
        private List<Point> _PointsList;
        private Boolean _AutoGateMode; 

        public Boolean AutoGateMode
        {
            get
            {
                return this._AutoGateMode;
            }
            set
            {
                this._AutoGateMode = value;
            }
        }
        public PlotIndicatorLayer()
            : base() 
        {
            this._PointsList = new List<Point>();
            this._AutoGateMode = false; 
        }
        public void AddPoints(List<Point> ptList)
        {
            // Null or empty input is ignored, so the stored list keeps its current points.
            if (ptList == null || ptList.Count == 0)
            {
                return;
            }
            this._PointsList.AddRange(ptList.ToArray());
        }
        public void AddPoints(Point[] ptList)
        {
            if (ptList == null || ptList.Count() == 0)
            {
                return;
            }
            this._PointsList.AddRange(ptList);
        }
        public void RemovePoints()
        {
            this._PointsList.Clear();
        }
        protected override void Draw(DrawingContext dc)
        {
            // Nothing is drawn when there are no points or when auto-gate mode is off, even if
            // points are stored.
            if (this._PointsList == null || this._PointsList.Count == 0 || !this._AutoGateMode)
            {
                return;
            }
            SolidColorBrush brush = new SolidColorBrush(Colors.Blue);
            Pen pen = new Pen(brush, 3);
            Point p1 = new Point();
            Point p2 = new Point

                ();
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // Each consecutive pair becomes its own open, unfilled figure holding one stroked
                // segment. For example, three points give two segments, and a single point draws
                // nothing because the loop starts at index 1.
                for (int i = 1; i < this._PointsList.Count; i++)
                {
                    p1 = this._PointsList[i - 1];
                    p2 = this._PointsList[i];

                    context.BeginFigure(p1, false, false);
                    context.LineTo(p2, true, true);
                }
            }
            // The geometry is frozen, so it can no longer be changed, before it is handed to the
            // drawing context.
            if (geometry.CanFreeze)
            {
                geometry.Freeze();
            }
            dc.DrawGeometry(brush, pen, geometry);
            return;
        }
        public override void Accept(IPlotLayerVisitor visitor)
        {
            // A null visitor throws instead of being skipped.
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.Visit(this);
        }
    }
}
