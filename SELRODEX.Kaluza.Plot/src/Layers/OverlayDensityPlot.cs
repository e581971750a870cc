/*
 * Registers the Overlay_Density plot type and builds overlays whose parameters are
 * OverlayDensityParameters. It otherwise inherits the 2D overlay behavior, including Y axis
 * selection and parameter removal.
 */
using System;

using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot.Layers
{
    [RegisterPlotType]
    internal class OverlayDensityPlot : Overlay2DPlot
    {
        internal static void RegisterPlotType()
        {
            PlotFactory.RegisterPlotType(PlotType.Overlay_Density, ConstructOverlayPlot);
        }

        private static void ConstructOverlayPlot(PlotSurface plotSurface)
        {
            ComputedPlot.ConstructPlot(plotSurface, new OverlayDensityPlot());
        }

        public OverlayDensityPlot()
        {
            // This replaces the Dot type set by the base constructor, so the base UpdateImages
            // skips its dot reordering.
            _OverlayGraphicType = OverlayGraphicType.Density;            
        }

        public override OverlayParameter AddOverlayParameter(int index)
        {
            // verify the parameters
            if (index < 0 || index > Parameters.Count)
            {
                // An index equal to Count appends the parameter.
                throw new ArgumentOutOfRangeException("index");
            }

            // create the new parameters
            OverlayDensityParameters overlayParameters = new OverlayDensityParameters(this);

            // add to the plot
            overlayParameters.Changed += OverlayParameterChanged;
            Parameters.Insert(index, overlayParameters);
            // Same steps as the base method, but each new parameter drives an engine density plot.
            Children.Add(overlayParameters.Image);

            return overlayParameters;
        }
     }
}
