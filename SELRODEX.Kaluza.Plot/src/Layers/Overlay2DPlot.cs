/*
 * Registers a 2D overlay plot type with the plot factory and manages its overlay parameters, each
 * of which adds one image to the plot's Children. Adding inserts a parameter, subscribes to its
 * Changed event and appends its image; removing undoes those steps and then disposes the
 * parameter. The Y axis comes from the first valid parameter and, when Y tracking is off, is kept
 * only if every later valid parameter's Y axis is compatible with it. In dot mode the images are
 * re-added in reverse parameter order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot.Layers
{
    [RegisterPlotType]
    public class Overlay2DPlot : OverlayPlot
    {
        internal static void RegisterPlotType()
        {
            // Once this is registered, the factory can build an instance for PlotType.Overlay_2D
            // by passing a surface to ConstructOverlayPlot.
            PlotFactory.RegisterPlotType(PlotType.Overlay_2D, ConstructOverlayPlot);
        }

        private static void ConstructOverlayPlot(PlotSurface plotSurface)
        {
            ComputedPlot.ConstructPlot(plotSurface, new Overlay2DPlot());
        }

        public Overlay2DPlot()
        {
            // Dot is the default; the density subclass overwrites this in its own constructor,
            // which runs after this one.
            _OverlayGraphicType = OverlayGraphicType.Dot;
        }

        public override bool RemoveOverlayParameter(int index)
        {
            // An out-of-range index returns false instead of throwing, unlike AddOverlayParameter.
            if (index < 0 || index >= Parameters.Count)
            {
                return false;
            }

            // The parameter is unhooked and its image is taken out of Children before the using
            // block disposes it, so the plot no longer reacts to its changes.
            using (OverlayParameter overlayParameters = Parameters[index])
            {
                overlayParameters.Changed -= OverlayParameterChanged;
                Parameters.RemoveAt(index);
                Children.Remove(overlayParameters.Image);
            }

            return true;
        }

        protected override void UpdateValueAxis()
        {
            // The value axis of a 2D overlay has no scale menu, and its first label is blanked.
            YAxis.ShowScaleMenu = false;
            YAxis.Labels[0].Text = String.Empty;
        }

        #region Axis calculations

        public override void UpdateAxes()
        {
            // The X axis is updated first, then the Y axis.
            UpdateAxisParameter();
            UpdateAxisParameterY();
        }

        protected override void UpdateAxisParameterY()
        {
            AxisParameter axisParameterY = null;

            // find a valid axis defintition
            bool shouldUpdateAxis = true;
            // A non-null result from IsValid marks the parameter as invalid, so the parameter is
            // skipped.
            foreach (OverlayParameter overlayParameters in Parameters)
            {
                // skip invalid axis definitions
                if (overlayParameters.IsValid() != null)
                {
                    continue;
                }

                // if it is the first valid axis then use it
                if (shouldUpdateAxis)
                {
                    axisParameterY = overlayParameters.AxisParameterY;
                    shouldUpdateAxis = false;

                    // stop at the first valid paramteter as long as overlay plot is tracking
                    if (IsYAxisTracking)
                    {
                        // While Y tracking is on, only the first valid parameter's axis is used
                        // and later parameters are not checked.
                        break;
                    }

                    continue;
                }

                // if the other axises are compatible then use them as well
                bool isLogicleScale = (axisParameterY.ModeType == ScaleModeType.Astrios);
                // The compatibility test is told whether the first axis uses the Astrios mode; any
                // mismatch clears the choice, so the Y axis is then updated with null.
                if (OverlayPlot.AreAxesCompatible(axisParameterY, overlayParameters.AxisParameterY, isLogicleScale) == false)
                {
                    axisParameterY = null;
                    break;
                }
            }

            // update the axis
            ParameterPlot.UpdateParameterAxis(Parent, 1, axisParameterY);
        }

        #endregion

        protected override void UpdateImages(int index)
        {
            // Only the dot graphic reorders its images; other graphic types leave Children as they
            // are.
            if (OverlayGraphicType == OverlayGraphicType.Dot)
            {
                foreach (OverlayParameter p in OverlayParameters)
                {
                    Children.Remove(p.Image);
                }

                // For parameters A, B, C this leaves the children ending in C, B, A, so the first
                // parameter's image is the last child.
                for (int i = OverlayParameters.Count - 1; i >= 0; i--)
                {
                    Children.Add(OverlayParameters[i].Image);
                }
            }
        }

        public override OverlayParameter AddOverlayParameter(int index)
        {
            // verify the parameters
            if (index < 0 || index > Parameters.Count)
            {
                // An index equal to Count is allowed and appends the parameter at the end.
                throw new ArgumentOutOfRangeException("index");
            }

            // create the new parameters
            Overlay2DParameters overlayParameters = new Overlay2DParameters(this);

            // add to the plot
            overlayParameters.Changed += OverlayParameterChanged;
            Parameters.Insert(index, overlayParameters);
            // The image joins Children at once; for dots, UpdateImages later fixes the order.
            Children.Add(overlayParameters.Image);

            return overlayParameters;
        }

        protected override void AdjustYAxisRange()
        {
            // Does nothing until a Y axis exists.
            if (YAxis == null)
            {
                return;
            }

            // With AutoScale on, the base range adjustment is skipped.
            if (!AutoScale)
            {
                base.AdjustYAxisRange();
            }
        }

        /// <summary>
        /// Renders nothing itself; what shows on screen comes from the parameter images added to
        /// Children.
        /// </summary>
        protected override void Draw(DrawingContext dc)
        {
        }
    }
}
