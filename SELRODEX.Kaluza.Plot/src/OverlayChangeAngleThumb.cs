/*
 * A drag thumb placed directly in an OverlayPlot that sets the angled view's per-layer X and Y
 * offsets. Each drag delta is spread over the ParameterCount - 1 layer steps. The thumb is moved
 * and kept within the plot, and the per-layer offsets are clamped and written back together with
 * their ratios to the largest allowed offset. The plot is then invalidated and notified, and when
 * the drag ends the last ratios are passed to the parent through AngledThumbChnaged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using SELRODEX.Kaluza.Plot.Layers;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// A visual class for changing angles of overlay angle view
    /// </summary>
    public sealed class OverlayChangeAngleThumb : Thumb
    {

        public OverlayChangeAngleThumb()
        {
            DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(OverlayChangeAngleThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(OverlayChangeAngleThumb_DragCompleted);
        }

        /// <summary>
        /// These hold the ratios from the latest DragDelta for DragCompleted; they stay 0 if no
        /// delta arrived.
        /// </summary>
        double newThumbChangeXOffsetRatio;
        double newThumbChangeYOffsetRatio;

        void OverlayChangeAngleThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Marking the event handled stops it from bubbling further.
            e.Handled = true;
            Thumb thumb = (Thumb)sender;
            // Both handlers act only when the thumb's Parent is an OverlayPlot.
            OverlayPlot overlayplot = (thumb.Parent as OverlayPlot);
            int maxdisplaydepth = overlayplot != null ? overlayplot.ParameterCount - 1 : 0;
            if (overlayplot != null)
            {
                
                Size overlaySize = new Size();
                double newAngledXOffsetSize = 0;
                double newAngledYOffsetSize = 0;
                overlaySize = overlayplot.MeasuredSize;
                {
                    // Example: dragging 30 px right with 3 parameters (depth 2) raises each
                    // layer's X offset by 15; the Y sign is flipped, so dragging up raises the Y
                    // offset.
                    newAngledXOffsetSize = overlayplot.AngledXOffsetSize + e.HorizontalChange / maxdisplaydepth;
                    newAngledYOffsetSize = overlayplot.AngledYOffsetSize - e.VerticalChange / maxdisplaydepth;
                    double newYOffset = Canvas.GetTop(thumb) + e.VerticalChange;
                    // The thumb is anchored by its right edge, so a drag to the right shrinks the
                    // right distance.
                    double newXOffset = Canvas.GetRight(thumb) - e.HorizontalChange;
                    // The top is kept between H * HightPercentage and H minus the thumb height
                    // minus the Y offset limit, and the right distance between 0 and W *
                    // WidthPercentage minus the thumb width.
                    if (newYOffset > (overlaySize.Height - PlotConstants.DefaultOverlayAngledViewThumbHeight - PlotConstants.DefaultOverlayAngledViewYoffsetLimit))
                    {
                        newYOffset = (overlaySize.Height - PlotConstants.DefaultOverlayAngledViewThumbHeight - PlotConstants.DefaultOverlayAngledViewYoffsetLimit);
                    }
                    if (newXOffset < 0)
                    {
                        newXOffset = 0;
                    }
                    if (newYOffset < (overlaySize.Height * PlotConstants.DefaultOverlayAngledViewHightPercentage))
                    {
                        newYOffset = (overlaySize.Height * PlotConstants.DefaultOverlayAngledViewHightPercentage);
                    }
                    if (newXOffset > ((overlaySize.Width * PlotConstants.DefaultOverlayAngledViewWidthPercentage) - PlotConstants.DefaultOverlayAngledViewThumbWidth))
                    {
                        newXOffset = (overlaySize.Width * PlotConstants.DefaultOverlayAngledViewWidthPercentage) - PlotConstants.DefaultOverlayAngledViewThumbWidth;
                    }
                    Canvas.SetTop(thumb, newYOffset);
                    Canvas.SetRight(thumb, newXOffset);                                 

                    // The per-layer X offset is kept in [0, W * WidthPercentage / depth], and the
                    // total Y depth is raised to at least the Y offset limit before it is capped
                    // at H * (1 - HightPercentage) / depth per layer.
                    if (newAngledXOffsetSize < 0)
                    {
                        newAngledXOffsetSize = 0;
                    }
                    if ((newAngledYOffsetSize * maxdisplaydepth) < PlotConstants.DefaultOverlayAngledViewYoffsetLimit)
                    {
                        newAngledYOffsetSize = PlotConstants.DefaultOverlayAngledViewYoffsetLimit / maxdisplaydepth;
                    }
                    if (newAngledXOffsetSize > ((overlaySize.Width * PlotConstants.DefaultOverlayAngledViewWidthPercentage) / maxdisplaydepth) )
                    {
                        newAngledXOffsetSize = (overlaySize.Width * PlotConstants.DefaultOverlayAngledViewWidthPercentage) / maxdisplaydepth;
                    }
                    if (newAngledYOffsetSize > ((overlaySize.Height * (1 - PlotConstants.DefaultOverlayAngledViewHightPercentage)) / maxdisplaydepth))
                    {
                        newAngledYOffsetSize = (overlaySize.Height * (1 - PlotConstants.DefaultOverlayAngledViewHightPercentage)) / maxdisplaydepth;
                    }
                    overlayplot.AngledXOffsetSize = newAngledXOffsetSize;
                    overlayplot.AngledYOffsetSize = newAngledYOffsetSize;
                    // Each ratio divides the offset by its per-layer maximum, so after clamping
                    // both ratios are at most 1.
                    newThumbChangeXOffsetRatio = newAngledXOffsetSize / ((overlaySize.Width * PlotConstants.DefaultOverlayAngledViewWidthPercentage) / maxdisplaydepth);
                    newThumbChangeYOffsetRatio = newAngledYOffsetSize / ((overlaySize.Height * (1 - PlotConstants.DefaultOverlayAngledViewHightPercentage)) / maxdisplaydepth);
                    overlayplot.ThumbChangeXOffsetRatio = newThumbChangeXOffsetRatio;
                    overlayplot.ThumbChangeYOffsetRatio = newThumbChangeYOffsetRatio;
                    // ThumbChanged is set before Invalidate so the redraw can tell the change came
                    // from the thumb.
                    overlayplot.ThumbChanged = true;
                    overlayplot.Invalidate();
                    overlayplot.OnChanged();
                }
                
            }
        }

        void OverlayChangeAngleThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Thumb thumb = (Thumb)sender;
            OverlayPlot overlayplot = (thumb.Parent as OverlayPlot);
            if (overlayplot != null)
            {                
                // The ratios sent are the ones computed in the last DragDelta.
                AngledThumbRoutedEventArgs args = new AngledThumbRoutedEventArgs(newThumbChangeXOffsetRatio, newThumbChangeYOffsetRatio, false);
                overlayplot.Parent.AngledThumbChnaged(args);
            }
        }
    }
}
