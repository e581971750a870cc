/*
 * Density variant of the 2D overlay parameters. It creates its compute-engine density plot lazily,
 * registers itself with ComputeEngineDataManager for that plot, and sets up a user-defined color
 * algorithm with NumberOfColorBand bands. On each definitions update, the image size, both axes
 * and the gate are pushed to the engine first, and band thresholds and colors are written only
 * when the gate call succeeds.
 */
using System;
using System.Windows.Media;

using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.Plot.Layers
{
    internal class OverlayDensityParameters : Overlay2DParameters
    {
        public OverlayDensityParameters(OverlayPlot plot) : base(plot){}

        protected override void CreatePlot()
        {
            // A non-null LayerPlot means the plot was already created, so repeated calls do not
            // create a second engine plot.
            IComputeEnginePlot plot = LayerPlot;
            if (plot != null)
            {
                // plot is already created
                return;
            }

            plot = ComputedPlot.CreatePlot(_AnalysisId, ComputeEnginePlotType.Density, _MaxImageSize);
            if (plot == null)
            {
                // A null result from CreatePlot is turned into an exception instead of leaving the
                // parameters without a plot.
                throw new InvalidOperationException();
            }
            // The stored id is what SetComputeEnginePlotGate uses later to address this plot.
            _PlotId = plot.Id;

            ComputeEngineDataManager.Add(plot, this);

            InitializeDensityColorAlgorithm();            
        }

        public void InitializeDensityColorAlgorithm()
        {
            IComputeEnginePlot plot = LayerPlot;
            
            if (plot == null)
            {
                // Does nothing before the engine plot exists.
                return;
            }

            // set the default algorithm and initialize    
            plot.ColorAlgorithm.SetAlgorithm(ComputeEngineColorAlgorithmType.UserDefined);
            // The band count is set here and again in UpdateDensityComputeEngineDefinitions.
            plot.ColorAlgorithm.ColorBands.Size = NumberOfColorBand;
            
        }

        protected override bool UpdateComputeEngineDefinitionsInternal()
        {
            // The band settings are applied only when the size, axis and gate update reports
            // success.
            bool validPlot = UpdateAxisAndInputGate();            
            if (validPlot)
            {
                validPlot = UpdateDensityComputeEngineDefinitions();
            }
            
            return validPlot;
        }

        protected override bool UpdateAxisAndInputGate()
        {
            // Fill is expected to be a SolidColorBrush; any other brush leaves dataFill null, and
            // the next line then throws.
            SolidColorBrush dataFill = Fill as SolidColorBrush;
            System.Windows.Media.Color dataColor = dataFill.Color;

            // set the plot size
            LayerPlot.SetSize(MaxImageSize);

            // set the plot axis
            AxisParameter.UpdateAxis(LayerPlot, 0);
            // Engine axis slot 0 takes the X parameter and slot 1 takes the Y parameter.
            AxisParameterY.UpdateAxis(LayerPlot, 1);

            // set the gate
            return ComputedPlot.SetComputeEnginePlotGate(_AnalysisId, _PlotId, _Gate);            
        }

        private bool UpdateDensityComputeEngineDefinitions()
        {
            // get the color algorithm
            IComputeEngineColorAlgorithm colorAlgorithm = LayerPlot.ColorAlgorithm;

            // set the auto mode, background, bands and contour mode
            colorAlgorithm.SetAutoMode(false);
            // The engine's automatic coloring is turned off and the background is set to white, so
            // only the bands below decide the colors.
            colorAlgorithm.SetBackground(ComputeEngineContourBackground.White);

            
            colorAlgorithm.ColorBands.Size = NumberOfColorBand;

            // Contour drawing is off, so the bands are rendered as a filled density.
            colorAlgorithm.SetContourMode(false);


            // _Bands must hold at least NumberOfColorBand entries; each band's threshold and BGR
            // color integer go to the engine band with the same index.
            for (int i = 0; i < NumberOfColorBand; i++)
            {
                DataBand band = _Bands[i];
                colorAlgorithm.ColorBands[i].SetThreshold(band.Threshold);
                colorAlgorithm.ColorBands[i].SetColor(band.Color);
            }
            
            return true;
        }
    }
}
