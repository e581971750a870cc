/*
 * Fits synthetic DNA histograms with each cell cycle algorithm and checks the G1 and G2 peak
 * positions and event counts, with and without constraints. Histogram builds 1024-bin data from
 * two Gaussian peaks and a flat S-phase band, and Fit runs CreateAnalysis and then
 * GenerateDNAHistogram on that data.
 */
using System;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    public class CellCycleTests
    {
        /// <summary>
        /// A DNA histogram of 1024 bins: a G1 peak at 200, a G2 peak at 400 and S phase between.
        /// </summary>
        private static double[] Histogram(double g1 = 200, double g2 = 400)
        {
            var bins = new double[1024];
            for (int x = 0; x < bins.Length; x++)
            {
                // Gauss is unscaled, so each peak's height is its factor. The band of 40 covers
                // only bins strictly between g1 + 10 and g2 - 10, which is 211 to 389 for the
                // defaults.
                bins[x] = 1000 * Gauss(x, g1, 8) + 250 * Gauss(x, g2, 12) + (x > g1 + 10 && x < g2 - 10 ? 40 : 0);
            }
            return bins;
        }

        private static double Gauss(double x, double mean, double sd)
        {
            return Math.Exp(-(x - mean) * (x - mean) / (2 * sd * sd));
        }

        private static CellCycleAnalysis Fit(CellCycleAnalysis.Alogrithm algorithm, CellCycleConstraints constraints)
        {
            CellCycleAnalysis analysis = CellCycleAnalysis.CreateAnalysis(Histogram(), algorithm, 1024, constraints, false);
            // GenerateDNAHistogram returns true when the fit succeeds, and the analysis's results
            // are read only after it.
            Assert.True(analysis.GenerateDNAHistogram());
            return analysis;
        }

        [Theory]
        [InlineData(CellCycleAnalysis.Alogrithm.Fox)]
        [InlineData(CellCycleAnalysis.Alogrithm.OrmerodJVWartson)]
        [InlineData(CellCycleAnalysis.Alogrithm.PNDean)]
        public void TheFitFindsTheG1AndG2PeaksAndSharesTheEventsAmongThePhases(CellCycleAnalysis.Alogrithm algorithm)
        {
            CellCycleAnalysis analysis = Fit(algorithm, new CellCycleConstraints());

            // The peaks hold 1000 * 8 * sqrt(2 pi) = 20053 and 250 * 12 * sqrt(2 pi) = 7520 events.
            Assert.InRange(analysis.G1Mean, 199, 201);
            Assert.InRange(analysis.G2Mean, 395, 401);
            Assert.InRange(analysis.G1EventCount, 18000, 22000);
            Assert.InRange(analysis.G2EventCount, 6500, 9500);
            // Together the three phases must account for all events to within 10 percent.
            Assert.InRange(analysis.G1EventCount + analysis.SEventCount + analysis.G2EventCount, 0.9 * analysis.AllEvent, 1.1 * analysis.AllEvent);
        }

        [Fact]
        public void ConstraintsPlaceG2AtItsRatioToG1OrSearchThePeaksInTheirRanges()
        {
            // With a ratio of 1.9, G2 is placed at 200 * 1.9 = 380 rather than at the real peak of
            // 400.
            CellCycleAnalysis ratio = Fit(CellCycleAnalysis.Alogrithm.PNDean, new CellCycleConstraints(ConstraintsType.ratio, 1.9));
            CellCycleAnalysis range = Fit(CellCycleAnalysis.Alogrithm.PNDean, new CellCycleConstraints(ConstraintsType.range, 150, 190, 450, 350));

            Assert.Equal(200, ratio.G1Mean);
            Assert.Equal(380, ratio.G2Mean);
            // The G1 window stops short of the peak, so its tallest bin is the last one; the
            // reversed G2 bounds are put in order.
            Assert.Equal(189, range.G1Mean);
            // The G1 result of 189 rather than 190 shows that the window's upper bound itself is
            // not searched.
            Assert.Equal(400, range.G2Mean);
        }

        [Fact]
        public void APeakNearTheTopOfTheHistogramIsFittedInsideIt()
        {
            // The G2 peak at 1010 lies 13 bins below the last bin, 1023, so most of its upper tail
            // is cut off by the end of the histogram.
            CellCycleAnalysis analysis = CellCycleAnalysis.CreateAnalysis(Histogram(505, 1010), CellCycleAnalysis.Alogrithm.OrmerodJVWartson, 1024, new CellCycleConstraints(), false);

            Assert.True(analysis.GenerateDNAHistogram());
            Assert.InRange(analysis.G2Mean, 1005, 1015);
        }
    }
}
