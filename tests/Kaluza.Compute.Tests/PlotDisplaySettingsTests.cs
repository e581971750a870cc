/*
 * Builds small analyses on a host compute engine and checks, pixel by pixel, how a plot's display
 * settings colour events. CreatePlot gives ten diagonal events with a red colour-precedence gate
 * over the first two, and CreateDensityPlot gives twenty events stacked on three pixels. Each test
 * reads back either pixel colours or per-pixel event counts through ComputeEngineTests.GetData.
 */
using System.Linq;
using SELRODEX.Kaluza.Compute;
using Xunit;

namespace SELRODEX.Kaluza.Compute.Tests
{
    /// <summary>
    /// The display settings that the plots hand the engine (colour algorithm, first events shown,
    /// rare events, density bands and contour background), applied to the pixels of a dot or
    /// density plot of 256 pixels, 4 logical units each.
    /// </summary>
    public class PlotDisplaySettingsTests
    {
        /// <summary>
        /// ARGB colours; the unchecked casts turn values above int.MaxValue into the signed ints
        /// the pixel data holds.
        /// </summary>
        private const int Red = unchecked((int)0xFFFF0000), Blue = unchecked((int)0xFF0000FF);

        // The pixel of each event: ten events on the diagonal, at 10, 110, ... 910.
        private static readonly int[] Pixels = Enumerable.Range(0, 10).Select(i => (255 - (i * 100 + 10) / 4) * 256 + (i * 100 + 10) / 4).ToArray();

        /// <summary>
        /// A dot plot of the ten events and a red gate of colour precedence holding the first two.
        /// </summary>
        private static IComputeEnginePlot CreatePlot(out IComputeEngineGate gate)
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(2, 100);
            var events = new double[10, 2];
            for (int i = 0; i < 10; i++)
            {
                // With equal x and y, every event lies on the diagonal. At 4 units a pixel, with
                // row 0 at the top, the event at 110 lands in column 27, row 228: index 228 * 256
                // + 27 = 58395.
                events[i, 0] = events[i, 1] = i * 100 + 10;
            }

            analysis.DataSet.AppendData(events);
            var protocol = analysis.Protocol;
            gate = protocol.CreateGate(ComputeEngineGateType.RectangleGate, false);
            ComputeEngineTests.SetAxes(gate);
            // The rectangle spans 0 to 150 on both axes, so only the events at 10 and 110 fall
            // inside it.
            gate.SetGeometry(0, 150, 0, 150);
            gate.Color = Red;
            gate.IsColorPrecedenceEnabled = true;
            // With precedence on, gated events take the gate's red, and every other event falls
            // back to the default blue.
            protocol.SetColorPrecedence(new[] { gate.Id });
            protocol.DefaultEventColor = Blue;
            var plot = protocol.CreatePlot(ComputeEnginePlotType.ScatterPlot, 256);
            ComputeEngineTests.SetAxes(plot);
            return plot;
        }

        // The pixels of the peak (ten events), of one event (10% of the peak) and of nine (90%).
        private static readonly int[] DensityPixels = new[] { 10, 110, 210 }.Select(v => (255 - v / 4) * 256 + v / 4).ToArray();

        private static IComputeEngineColorAlgorithm CreateDensityPlot(int bands, out IComputeEnginePlot plot)
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(2, 100);
            var events = new double[20, 2];
            for (int i = 0; i < 20; i++)
            {
                // Ten events at 10, one at 110 and nine at 210 give pixels at 100%, 10% and 90% of
                // the peak count.
                events[i, 0] = events[i, 1] = i < 10 ? 10 : i < 11 ? 110 : 210;
            }

            analysis.DataSet.AppendData(events);
            analysis.Protocol.DefaultEventColor = Blue;
            plot = analysis.Protocol.CreatePlot(ComputeEnginePlotType.DensityPlot, 256);
            ComputeEngineTests.SetAxes(plot);
            var coloring = plot.ColorAlgorithm;
            coloring.SetAlgorithm(ComputeEngineColorAlgorithmType.Density);
            coloring.ColorBands.Size = bands;
            for (int band = 0; band < bands; band++)
            {
                // Each band's colour is its one-based number, so a pixel's value reads back as the
                // band it fell in.
                coloring.ColorBands[band].SetColor(band + 1);
            }

            return coloring;
        }

        [Fact]
        public void ManualBandThresholdsAreTheUpperBoundsOfTheirBands()
        {
            IComputeEnginePlot plot;
            var coloring = CreateDensityPlot(5, out plot);
            coloring.SetAutoMode(false);
            for (int band = 0; band < 5; band++)
            {
                // The thresholds are 20, 40, 60, 80 and 100. The 10% pixel stays under 20 and
                // takes band 1, while the 90% pixel passes 80 and joins the peak in band 5.
                coloring.ColorBands[band].SetThreshold(20 * (band + 1));
            }

            var data = ComputeEngineTests.GetData(plot).GetData();
            Assert.Equal(new[] { 5, 1, 5 }, DensityPixels.Select(p => data[p]));
        }

        [Fact]
        public void TheContourBackgroundDecidesWhichEventPixelsStayBehindTheContours()
        {
            IComputeEnginePlot plot;
            var coloring = CreateDensityPlot(2, out plot);
            coloring.SetAutoMode(true);
            coloring.SetContourMode(true);

            // two bands in auto mode: the lowest contour at half the peak
            coloring.SetBackground(ComputeEngineContourBackground.Density);
            var e = ComputeEngineTests.GetData(plot);
            // The peak and the 90% pixel lie above the half-peak contour and take band 2, while
            // the 10% pixel lies below it in band 1.
            Assert.Equal(new[] { 2, 1, 2 }, DensityPixels.Select(p => e.GetData()[p]));
            Assert.NotEmpty(e.GetEdges());
            coloring.SetBackground(ComputeEngineContourBackground.Special);
            var data = ComputeEngineTests.GetData(plot).GetData();
            // Pixels inside a contour are cleared to 0, and the 10% pixel below the lowest contour
            // shows its event in the default blue.
            Assert.Equal(new[] { 0, Blue, 0 }, DensityPixels.Select(p => data[p]));
            coloring.SetBackground(ComputeEngineContourBackground.White);
            Assert.All(ComputeEngineTests.GetData(plot).GetData(), pixel => Assert.Equal(0, pixel));
        }

        [Fact]
        public void SolidColourModeDrawsEveryEventInTheUngatedColourAndADensityOverlayItsBands()
        {
            IComputeEngineGate gate;
            var plot = CreatePlot(out gate);

            plot.ColorAlgorithm.SetAlgorithm(ComputeEngineColorAlgorithmType.Color);
            // Colour mode keeps gate precedence, so the first event is red; White mode then draws
            // every event, the gated ones included, in the default colour.
            Assert.Equal(Red, ComputeEngineTests.GetData(plot).GetData()[Pixels[0]]);
            plot.ColorAlgorithm.SetAlgorithm(ComputeEngineColorAlgorithmType.White);
            var data = ComputeEngineTests.GetData(plot).GetData();
            Assert.All(Pixels, p => Assert.Equal(Blue, data[p]));

            // a density overlay's plot
            var overlay = plot.Protocol.CreatePlot(ComputeEnginePlotType.DensityPlot, 256);
            ComputeEngineTests.SetAxes(overlay);
            overlay.ColorAlgorithm.SetAlgorithm(ComputeEngineColorAlgorithmType.UserDefined);
            overlay.ColorAlgorithm.ColorBands.Size = 1;
            overlay.ColorAlgorithm.ColorBands[0].SetColor(unchecked((int)0xFF00FF00));
            data = ComputeEngineTests.GetData(overlay).GetData();
            // A single user-defined band colours every event pixel of the overlay in that band's
            // green.
            Assert.All(Pixels, p => Assert.Equal(unchecked((int)0xFF00FF00), data[p]));
        }

        [Fact]
        public void AnUngated2DPlotDrawsEveryEventInItsUngatedColourWhateverTheGateColours()
        {
            IComputeEngineGate gate;
            var layer = CreatePlot(out gate).Protocol.CreatePlot(ComputeEnginePlotType.Ungated2D, 256);
            ComputeEngineTests.SetAxes(layer);
            // The layer's own green overrides both the red gate and the default blue for all ten
            // events.
            layer.SetCustomizedUngatedEventColor(0xFF00FF00);

            var data = ComputeEngineTests.GetData(layer).GetData();
            Assert.All(Pixels, p => Assert.Equal(unchecked((int)0xFF00FF00), data[p]));
        }

        [Fact]
        public void AFixedNumberOrPercentageOfTheFirstEventsIsDrawn()
        {
            IComputeEngineGate gate;
            var plot = CreatePlot(out gate);

            // the model's DisplayEventType: All 0, FixNumber 1, Percentage 2
            plot.SetEventDisplayInfo(1, 3, 100);
            // FixNumber with 3 draws only the first three events, one count on each of their
            // pixels.
            var counts = ComputeEngineTests.GetData(plot).GetDataHeight();
            Assert.Equal(3, counts.Sum());
            Assert.Equal(new[] { 1, 1, 1 }, Pixels.Take(3).Select(p => counts[p]));

            // Percentage 50 of ten events draws five; All draws all ten, whatever the number and
            // percent.
            plot.SetEventDisplayInfo(2, 3, 50);
            Assert.Equal(5, ComputeEngineTests.GetData(plot).GetDataHeight().Sum());
            plot.SetEventDisplayInfo(0, 3, 50);
            Assert.Equal(10, ComputeEngineTests.GetData(plot).GetDataHeight().Sum());
        }

        [Fact]
        public void TheEventsOfARareEventGateColourThePixelsAroundThemByTheExtendSize()
        {
            IComputeEngineGate gate;
            var plot = CreatePlot(out gate);
            gate.SetShowRareEvent(true);
            gate.SetExtendSize(1);

            var e = ComputeEngineTests.GetData(plot);

            // The eight neighbours in a 256-wide row-major grid: -257 is up and left, +257 down
            // and right.
            int[] around = { -257, -256, -255, -1, 1, 255, 256, 257 };
            // Pixels[1] is the event at 110, inside the rare-event gate, so its ring turns red.
            Assert.All(around, d => Assert.Equal(Red, e.GetData()[Pixels[1] + d]));
            // The event at 210 lies outside the gate, so the pixel diagonally below it stays
            // empty.
            Assert.Equal(0, e.GetData()[Pixels[2] + 257]);
            // The extension only colours pixels; the event counts still sum to ten.
            Assert.Equal(10, e.GetDataHeight().Sum());
        }
    }
}
