/*
 * Shows a two-parameter overlay layer as a square dot image, with pixel data supplied by the
 * compute engine. The base UpdateComputeEngineDefinitions runs IsValidAxisParameter, then
 * CreatePlot, then UpdateAxisAndInputGate, which sends the fill colour, image size, both axes and
 * the gate. When data arrives, HandleComputeEngineDataCompleted writes it into a WriteableBitmap
 * on the shared _Image instead of loading histogram data. The bitmap is reused while its size
 * still matches.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Core;
    
    /// <summary>
    /// Overlay parameter shown as a two-parameter dot image
    /// </summary>
    public class Overlay2DParameters : OverlayParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Overlay2DParameters"/> class.
        /// </summary>
        /// <param name="plot">
        /// Overlay plot
        /// </param>
        public Overlay2DParameters(OverlayPlot plot)
            : base(plot)
        {
        }

        /// <summary>
        /// messages stays null when the gate and both axes are valid, so callers get null rather
        /// than an empty list.
        /// </summary>
        protected internal override IEnumerable<KaluzaMessage> IsValid()
        {
            List<KaluzaMessage> messages = null;
            if (!ComputedPlot.IsValidGateId(AnalysisId, Gate))
            {
                messages = new List<KaluzaMessage>
                {
                    PlotMessages.GetInvalidInputGateError(_DataSetName, _GateName)
                };
            }

            // Both calls share messages by ref, so the list is created on the first failure and X
            // errors come before Y errors.
            IsValidAxisParameter(ref messages, AxisParameter, "X");
            IsValidAxisParameter(ref messages, AxisParameterY, "Y");
            return messages;
        }

        protected override void CreatePlot()
        {
            // An existing engine plot is kept; the AnalysisId setter clears _PlotId, so a new plot
            // is created after the analysis changes.
            IComputeEnginePlot plot = LayerPlot;
            if (plot != null)
            {
                return;
            }

            // The third argument is the image size here, where the base passes a histogram bin
            // count.
            plot = ComputedPlot.CreatePlot(_AnalysisId, ComputeEnginePlotType.Ungated2D, _MaxImageSize);
            if (plot == null)
            {
                throw new InvalidOperationException();
            }

            _PlotId = plot.Id;

            ComputeEngineDataManager.Add(plot, this);
        }

        /// <summary>
        /// Create plot definitions and send them to compute engine
        /// </summary>
        /// <returns>
        /// Whether the creating the plot succeeded or not
        /// </returns>
        protected override bool UpdateComputeEngineDefinitionsInternal()
        {
            return UpdateAxisAndInputGate();
        }

        protected override bool UpdateAxisAndInputGate()
        {
            var brush = Fill as SolidColorBrush;
            var color = brush.Color;
            // Packs the colour as ARGB, so opaque red (A=255, R=255, G=0, B=0) gives 0xFFFF0000.
            uint eventColor = ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | (uint)color.B;
            LayerPlot.SetCustomizedUngatedEventColor(eventColor);

            LayerPlot.SetSize(this.MaxImageSize);

            // Axis index 0 is X and index 1 is Y.
            AxisParameter.UpdateAxis(LayerPlot, 0);
            AxisParameterY.UpdateAxis(LayerPlot, 1);

            return ComputedPlot.SetComputeEnginePlotGate(_AnalysisId, _PlotId, _Gate);
        }

        protected override bool IsValidAxisParameter()
        {
            if (!AxisParameter.IsValid(_AnalysisId) || !ComputedPlot.IsValidGateId(_AnalysisId, _Gate))
            {
                // The image is cleared so that no stale dot image stays visible while the
                // definitions are invalid.
                _Image.Source = null;
                return false;
            }
            if (!AxisParameterY.IsValid(_AnalysisId) || !ComputedPlot.IsValidGateId(_AnalysisId, _Gate))
            {
                _Image.Source = null;
                return false;
            }
            return true;
        }
        
        protected override void HandleComputeEngineDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
        {
            // The base is not called, so _Data and the histogram cache stay unset for this layer.
            WriteDotImage(e);
        }

        private void WriteDotImage(ComputeEngineGetDataCompletedEventArgs e)
        {
            var data = e.GetData();
            if (data == null)
            {
                _Image.Source = null;
                return;
            }

            int size = e.Size;

            var wbmp = _Image.Source as WriteableBitmap;
            if (wbmp != null)
            {
                // The image is square, so a bitmap whose width or height differs from e.Size is
                // dropped and reallocated.
                if (size != wbmp.PixelWidth || size != wbmp.PixelHeight)
                {
                    _Image.Source = null;
                    wbmp = null;
                }
            }

            if (wbmp == null)
            {
                try
                {
                    wbmp = new WriteableBitmap(size, size, PlotConstants.DefaultImageDpi, PlotConstants.DefaultImageDpi, PixelFormats.Bgra32, null);
                    _Image.Source = wbmp;
                }
                catch (Exception ex)
                {
                    // Bitmap allocation failures are reported as a plot memory error.
                    throw new KaluzaException(PlotMessages.PlotMemoryFailure, ex);
                }
            }

            // The stride is bytes per row; Bgra32 uses four bytes per pixel, so a 256-pixel image
            // with a matching depth gives 1024.
            wbmp.WritePixels(new Int32Rect(0, 0, size, size), data, size * PlotConstants.DefaultImageDepth, 0);
        }
    }
}
