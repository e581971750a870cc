/*
 * Plot layer that draws Points as a connected line with pen, after the base layer has drawn. Its
 * visibility follows the parent's ShowGraph setting in both directions.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class GraphLayer : PlotLayer
    {
        public Pen pen
        {
            get;
            set;
        }

        public Point[] Points
        {
            get;
            set;
        }

        internal override void InitializeBindings()
        {
            base.InitializeBindings();
            // The visibility is copied once before the binding is set up, so the layer starts in
            // the matching state.
            this.Visibility = this.Parent.ShowGraph ? Visibility.Visible : Visibility.Collapsed;
            PlotUtilities.BindTwoWay(this, UIElement.VisibilityProperty, this.Parent, PlotSurface.ShowGraphProperty.Name, new BooleanToVisibilityConverter());
        }

        public override void Accept(IPlotLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        protected override void Draw(DrawingContext dc)
        {
            base.Draw(dc);

            if (Points == null)
            {
                return;
            }

            // Each segment is its own open, unfilled figure from one point to the next. Fewer than
            // two points give an empty geometry, and segments meet without line joins.
            var geometry = new StreamGeometry();
            using (var gc = geometry.Open())
            {
                for (var i = 1; i < Points.Length; i++)
                {
                    var point1 = Points[i - 1];
                    var point2 = Points[i];

                    gc.BeginFigure(point1, false, false);
                    gc.LineTo(point2, true, true);
                }
            }

            // Freezing makes the geometry read-only, which lets WPF render it without change
            // tracking.
            if (geometry.CanFreeze)
            {
                geometry.Freeze();
            }

            dc.DrawGeometry(null, pen, geometry);
        }
    }
}
