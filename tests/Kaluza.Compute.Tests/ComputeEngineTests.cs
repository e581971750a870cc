/*
 * Checks the engine's gates, plots and statistics on small two-parameter data sets, with expected
 * counts, bins, pixels and statistics worked out by hand in the tests. CreateAnalysis opens the
 * host engine and appends the events, and SetAxes and CreateRectangle configure items. Every
 * result comes through GetData, which subscribes to the item's completion event, starts the
 * computation and waits on the engine. SetAxes and GetData are internal so the
 * calculated-parameter tests can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Compute;
using Xunit;

namespace SELRODEX.Kaluza.Compute.Tests
{
    /// <summary>
    /// Drives the engine as the plots do: a data set, gates and plots set up through the
    /// protocol, GetDataAsync computed on the engine thread, and Wait delivering the callbacks.
    /// Logical units equal data values here, through the linear transformation {1, 0}.
    /// </summary>
    public class ComputeEngineTests
    {
        // x, y of eight events
        private static readonly double[,] Events =
        {
            { 10, 10 }, { 20, 20 }, { 20, 300 }, { 30, 400 }, { 40, 500 }, { 50, 600 }, { 60, 700 }, { 1000, 800 },
        };

        private static readonly double[] Identity = { 1, 0 };

        /// <summary>
        /// Each call opens the host engine and adds another analysis with two parameters and room
        /// for 100 events. Without events, the eight shared ones are used.
        /// </summary>
        private static IComputeEngineAnalysis CreateAnalysis(double[,] events = null)
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(2, 100);
            analysis.DataSet.AppendData(events ?? Events);
            return analysis;
        }

        /// <summary>
        /// Builds a fresh statistics item on the gate for each call and reads only its count, so no
        /// axis is set.
        /// </summary>
        private static int Count(IComputeEngineGate gate)
        {
            var statistics = gate.Protocol.CreateStatistics();
            statistics.SetBaseGate(gate.Id);
            return GetData(statistics).Values.Count;
        }

        internal static void SetAxes(IComputeEngineProtocolItem item)
        {
            // Axis i reads parameter i, so a two-axis item shows x and y, and a one-axis item
            // shows x only.
            for (int i = 0; i < item.Axes.Count; i++)
            {
                item.Axes[i].SetParameter(i);
                item.Axes[i].SetTransformation(ComputeEngineTransformationType.Linear, Identity);
            }
        }

        private static IComputeEngineGate CreateRectangle(IComputeEngineProtocol protocol)
        {
            var gate = protocol.CreateGate(ComputeEngineGateType.RectangleGate, false);
            SetAxes(gate);
            // x 15 to 55 and y 15 to 650 hold five of the eight events: (20, 20), (20, 300), (30,
            // 400), (40, 500) and (50, 600).
            gate.SetGeometry(15, 55, 15, 650);
            return gate;
        }

        internal static ComputeEngineGetDataCompletedEventArgs GetData(IComputeEngineProtocolDataItem item)
        {
            ComputeEngineGetDataCompletedEventArgs result = null;
            // Subscribed before GetDataAsync so the completion cannot be missed. Wait delivers it,
            // and NotNull fails the test if it never came.
            item.GetDataCompleted += (sender, e) => result = e;
            item.GetDataAsync();
            item.Protocol.Analysis.Engine.Wait();
            Assert.NotNull(result);
            return result;
        }

        [Fact]
        public void HistogramCountsTheEventsOfItsBaseGatePerBin()
        {
            var protocol = CreateAnalysis().Protocol;
            var gate = CreateRectangle(protocol);
            var histogram = protocol.CreatePlot(ComputeEnginePlotType.Histogram, 1024);
            SetAxes(histogram);
            histogram.SetBaseGate(gate.Id);

            var bins = GetData(histogram).GetData();

            // With the identity transformation a bin index equals the x value, so the two events
            // at x = 20 share bin 20.
            Assert.Equal(1024, bins.Length);
            Assert.Equal(5, bins.Sum());
            Assert.Equal(new[] { 2, 1, 1, 1 }, new[] { bins[20], bins[30], bins[40], bins[50] });
        }

        [Fact]
        public void GatedHistogramReturnsItsGatesBinsAndPlotsColourByTheColourGatesLessTheDisabled()
        {
            var protocol = CreateAnalysis().Protocol;
            var gate = CreateRectangle(protocol);
            var low = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            var middle = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            SetAxes(low);
            SetAxes(middle);
            // low holds the events at x = 10, 20 and 20; middle holds those at 30 and 40.
            low.SetGeometry(0, 25);
            middle.SetGeometry(25, 45);
            low.Color = unchecked((int)0xFFFF0000);
            middle.Color = unchecked((int)0xFF00FF00);
            low.IsColorPrecedenceEnabled = middle.IsColorPrecedenceEnabled = true;
            protocol.SetColorPrecedence(new[] { low.Id, middle.Id });
            var histogram = protocol.CreatePlot(ComputeEnginePlotType.Histogram, 1024);
            var plot = protocol.CreatePlot(ComputeEnginePlotType.ScatterPlot, 256);
            foreach (var item in new[] { histogram, plot })
            {
                SetAxes(item);
                // Both items list low in the call, which leaves middle as their only colour gate.
                item.ColorAlgorithm.SetColorEvent(true, 1, new[] { low.Id });
            }

            histogram.SetBaseGate(gate.Id);

            // the base gate's five events, then the two of the one colour gate left (x = 30, 40)
            var gateData = GetData(histogram).GetRawGateData();
            Assert.Equal(new[] { gate.Id, middle.Id }, gateData.Select(g => g[0]));
            // Each row holds the gate id, g[1] (not checked here), then bin counts from index 2,
            // so bin 20 of the base gate sits at index 22.
            Assert.Equal(new[] { 5, 2 }, gateData.Select(g => g.Skip(2).Sum()));
            Assert.Equal(2, gateData[0][2 + 20]);
            var pixels = GetData(plot).GetData();
            // Pixels are 4 units wide and row 0 is the top: (30, 400) is row 255 - 100 = 155,
            // column 7.
            Func<int, int, int> pixel = (x, y) => (255 - y / 4) * 256 + x / 4;
            Assert.Equal(unchecked((int)0xFF00FF00), pixels[pixel(30, 400)]);
            // (10, 10) lies in low only, whose colour is left out, so it keeps the default colour.
            Assert.Equal(protocol.DefaultEventColor, pixels[pixel(10, 10)]);
        }

        [Fact]
        public void TreePlotCountsTheEventsOfEachCombinationOfItsGates()
        {
            var protocol = CreateAnalysis().Protocol;
            var left = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            SetAxes(left);
            // left holds x = 10, 20, 20 and 30. low, with y up to 450, holds the same four events,
            // so the other four lie in neither gate.
            left.SetGeometry(0, 35);
            left.Color = unchecked((int)0xFFFF0000);
            left.IsColorPrecedenceEnabled = true;
            protocol.SetColorPrecedence(new[] { left.Id });
            var low = protocol.CreateGate(ComputeEngineGateType.RectangleGate, false);
            SetAxes(low);
            low.SetGeometry(0, 1024, 0, 450);
            var tree = protocol.CreatePlot(ComputeEnginePlotType.TreePlot, 7);
            // The result's index takes the second tree gate as its low bit, so 1 is low only, 2 is
            // left only and 3 is both.
            tree.SetTreeGates(new[] { left.Id, low.Id });

            // neither, low only, left only, both
            Assert.Equal(new[] { 4, 0, 0, 4 }, GetData(tree).GetData());
        }

        [Fact]
        public void EllipseGateHoldsTheEllipseAsDrawnTurnedClockwise()
        {
            var protocol = CreateAnalysis(new double[,] { { 612, 412 }, { 612, 612 } }).Protocol;
            var gate = protocol.CreateGate(ComputeEngineGateType.EllipticalGate, false);
            SetAxes(gate);
            // Centre (512, 512), then two axis lengths and a 45-degree angle; (612, 412) is 100
            // right of and 100 below the centre.
            gate.SetGeometry(new Point(512, 512), 200, 20, 45);
            var statistics = protocol.CreateStatistics();
            // Only y is read: the maximum of 412 shows which of the two events is inside.
            statistics.Axes[0].SetParameter(1);
            statistics.SetBaseGate(gate.Id);

            // (612, 412) lies on the drawn major axis, its mirror (612, 612) off the ellipse
            var values = GetData(statistics).Values;
            Assert.Equal(1, values.Count);
            Assert.Equal(412, values.Max);
        }

        [Fact]
        public void AnEventOnASharedGateEdgeCountsOnceAndTheClampMaximumIsInside()
        {
            var protocol = CreateAnalysis(new double[,] { { 512, 100 }, { 511.5, 100 }, { 600, 100 }, { 2000, 100 } }).Protocol;
            var gates = new[] { protocol.CreateGate(ComputeEngineGateType.RectangleGate, false), protocol.CreateGate(ComputeEngineGateType.RectangleGate, false) };
            foreach (var gate in gates)
            {
                SetAxes(gate);
                // The clamp pulls x = 2000 down to 1023, the top of both gates' ranges.
                gate.SetClamp(0, 1023, 0, 1023);
            }

            gates[0].SetGeometry(0, 512, 0, 512);
            gates[1].SetGeometry(512, 1023, 0, 512);

            // 511.5 falls in the first gate only. 512, on the shared edge, goes to the second
            // gate, whose lower bound it is, as do 600 and the clamped 1023, its upper bound.
            Assert.Equal(new[] { 1, 3 }, gates.Select(Count));
        }

        [Fact]
        public void RadarPlotAndGatePlaceTheProjectionAsTheRadarPlotDrawsItsAxes()
        {
            var protocol = CreateAnalysis(new double[,] { { 0, 0 }, { 512, 0 } }).Protocol;
            var plot = protocol.CreatePlot(ComputeEnginePlotType.RadarPlot, 256);
            var gate = protocol.CreateGate(ComputeEngineGateType.RadarRectangleGate, false);
            foreach (var item in new IComputeEngineProtocolItem[] { plot, gate })
            {
                item.CreateAxis(0);
                item.Axes[0].SetRadius(1024);
                SetAxes(item);
            }

            // as the radar plot sets them: centre size / 2, scale size / (2 zoom 1024)
            plot.SetCenter(new Point(128, 128));
            // With zoom 1, 256 / (2 × 1024) = 0.125 for the plot, and for the gate 1024 / (2 ×
            // 1024) = 0.5.
            plot.SetScale(0.125);
            gate.SetCenter(new Point(512, 512));
            gate.SetScale(0.5);
            gate.SetOffset(new Vector(0, 100));
            gate.SetGeometry(502, 522, 452, 472);

            var counts = GetData(plot).GetDataHeight();
            // The event at 0 lands on the centre pixel (128, 128); the one at 512 lands 512 ×
            // 0.125 = 64 pixels to its right.
            Assert.Equal(1, counts[128 * 256 + 128]);
            Assert.Equal(1, counts[128 * 256 + 192]);
            // The gate's rectangle, placed by its own centre, scale and offset, holds one of the
            // two events.
            Assert.Equal(1, Count(gate));
        }

        [Fact]
        public void LogicleHistogramBinsEachEventWhereTheLogicleTransformPlacesIt()
        {
            var protocol = CreateAnalysis().Protocol;
            var histogram = protocol.CreatePlot(ComputeEnginePlotType.Histogram, 1024);
            // The same settings and bottom go into the axis transformation and into the check
            // below, so both place each event alike.
            double bottom = KaluzaMath.InverseLogicle(0, 1000, 0.5, 3);
            histogram.Axes[0].SetParameter(1);
            histogram.Axes[0].SetTransformation(ComputeEngineTransformationType.Logicle, new[] { 0.5, 3, 1000, bottom, 1000 });

            var bins = GetData(histogram).GetData();

            for (int i = 0; i < Events.GetLength(0); i++)
            {
                // Multiplying the logicle value by the 1024 bins and flooring gives the bin the
                // event is expected in.
                int bin = (int)Math.Floor(1024 * KaluzaMath.Logicle(Events[i, 1], 1000, 0.5, 3, bottom, 1000));
                Assert.True(bins[bin] > 0, "no event in bin " + bin);
            }

            // No base gate is set, so all eight events are binned.
            Assert.Equal(8, bins.Sum());
        }

        [Fact]
        public void DotPlotPlacesTheEventsOfAPolygonGateOnItsPixels()
        {
            var protocol = CreateAnalysis().Protocol;
            protocol.DefaultEventColor = unchecked((int)0xFF00FF00);
            var gate = protocol.CreateGate(ComputeEngineGateType.PolygonGate, false);
            SetAxes(gate);
            // x 0 to 35, with y up to 1000, holds the events at x = 10, 20, 20 and 30.
            gate.SetGeometry(new[] { new Point(0, 0), new Point(35, 0), new Point(35, 1000), new Point(0, 1000) });
            var plot = protocol.CreatePlot(ComputeEnginePlotType.ScatterPlot, 256);
            SetAxes(plot);
            plot.SetBaseGate(gate.Id);

            var e = GetData(plot);
            var counts = e.GetDataHeight();

            // 256 pixels span 1024 logical units, and the top row comes first.
            Func<int, int, int> pixel = (x, y) => (255 - y / 4) * 256 + x / 4;
            Assert.Equal(256, e.Size);
            Assert.Equal(4, counts.Sum());
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { counts[pixel(10, 10)], counts[pixel(20, 20)], counts[pixel(20, 300)], counts[pixel(30, 400)] });
            // GetData gives each pixel's colour, here the protocol default set above, and
            // GetDataHeight gives its event count.
            Assert.Equal(unchecked((int)0xFF00FF00), e.GetData()[pixel(30, 400)]);
        }

        [Fact]
        public void StatisticsOfAGateEqualTheValuesWorkedOutByHand()
        {
            var protocol = CreateAnalysis().Protocol;
            var gate = CreateRectangle(protocol);
            var statistics = protocol.CreateStatistics();
            statistics.Axes[0].SetParameter(0);
            statistics.Axes[0].SetTransformation(ComputeEngineTransformationType.Linear, Identity);
            statistics.SetBaseGate(gate.Id);
            statistics.ComputeCount = statistics.ComputePctGated = statistics.ComputeArithmeticMean = true;
            statistics.ComputeMedian = statistics.ComputeCv = true;

            var values = GetData(statistics).Values;

            // x in the gate: 20, 20, 30, 40, 50; squared deviations from 32 sum to 680.
            Assert.Equal(5, values.Count);
            // PctGated is 5 of all 8 events, 62.5, and the median of 20, 20, 30, 40, 50 is 30.
            Assert.Equal(62.5, values.PctGated, 6);
            Assert.Equal(32, values.ArithmeticMean, 6);
            Assert.Equal(30, values.Median, 6);
            // CV uses the sample deviation, sqrt(680 / 4) ≈ 13.04, so 100 × 13.04 / 32 ≈ 40.75.
            Assert.Equal(100 * Math.Sqrt(680.0 / 4) / 32, values.Cv, 6);
            Assert.True(values.ComputeCv);
        }

        [Fact]
        public void MedianBinIsADataValueAndTimeStatisticsAreInTimeUnits()
        {
            var protocol = CreateAnalysis(new double[,] { { 100000, 0 }, { 131072, 0 }, { 200000, 0 } }).Protocol;
            var statistics = protocol.CreateStatistics();
            SetAxes(statistics);
            // The display maps 262144 data units onto 1024, so the middle event, 131072, sits in
            // bin 512; MedianBin still reports 131072.
            statistics.SetDisplayTransformation(ComputeEngineTransformationType.Linear, new[] { 1024.0 / 262144, 0 }, 262144);
            statistics.ComputeMedianBin = true;
            Assert.Equal(131072, GetData(statistics).Values.MedianBin, 3);

            var ticks = new double[100, 2];
            for (int i = 0; i < 100; i++)
            {
                ticks[i, 0] = i;
            }

            var time = CreateAnalysis(ticks).Protocol.CreateStatistics();
            SetAxes(time);
            // Unit scale 0.01 turns ticks 0 to 99 into 0 to 0.99, so the mean of 49.5 becomes
            // 0.495.
            time.Axes[0].SetUnitScale(0.01);
            time.ComputeArithmeticMean = time.ComputeMax = true;
            var values = GetData(time).Values;
            Assert.Equal(0.495, values.ArithmeticMean, 6);
            Assert.Equal(0.99, values.Max, 6);
        }

        [Fact]
        public void PercentGatedIsTakenOfTheInputGateAndABooleanGateInvertsItsTerm()
        {
            var protocol = CreateAnalysis().Protocol;
            var outer = CreateRectangle(protocol);
            var inner = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            SetAxes(inner);
            inner.SetGeometry(25, 45);
            inner.SetBaseGate(outer.Id);
            var outside = protocol.CreateGate(ComputeEngineGateType.BooleanGate, false);
            // outside has no base gate, so it takes all eight events and keeps the 8 - 2 = 6 not
            // in inner.
            outside.SetMinTerms(new[] { inner.Id }, new[] { 1 }, new[] { 0 }, true, 1);
            var statistics = protocol.CreateStatistics();
            statistics.SetBaseGate(inner.Id);
            var notInner = protocol.CreateStatistics();
            notInner.SetBaseGate(outside.Id);

            var values = GetData(statistics).Values;

            // inner holds x = 30 and 40 of the five events in outer, out of eight in all.
            Assert.Equal(2, values.Count);
            // 2 / 5 = 40 percent and 2 / 8 = 25 percent.
            Assert.Equal(40, values.PctGated, 6);
            Assert.Equal(25, values.PctTotal, 6);
            Assert.Equal(6, GetData(notInner).Values.Count);
        }

        [Fact]
        public void ABooleanGateCountsTheEventsMatchingARowOfOneEntryPerTermGate()
        {
            var protocol = CreateAnalysis().Protocol;
            var a = CreateRectangle(protocol);
            var b = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            SetAxes(b);
            // b has no base gate, so it takes x = 30 and 40 out of all eight events.
            b.SetGeometry(25, 45);
            // Every event is in Ungated, so that column, with mask and pattern 1, excludes none,
            // leaving x = 20, 20 and 50.
            var aNotB = protocol.CreateGate(ComputeEngineGateType.BooleanGate, false);

            // A AND NOT B as the notifier sends the model's row: masks 1, 1 and patterns 1, 0,
            // widened by the Ungated column
            aNotB.SetMinTerms(new[] { a.Id, b.Id, ComputeEngineConstants.Ungated }, new[] { 1, 1, 1 }, new[] { 1, 0, 1 }, false, 1);

            // A holds x = 20, 20, 30, 40, 50; B takes 30 and 40 of them.
            Assert.Equal(3, Count(aNotB));
        }

        [Fact]
        public void GrandparentPercentGatedOfAGrandsonOverThatOfItsGrandparentIsItsShareOfTheGrandparent()
        {
            var protocol = CreateAnalysis().Protocol;
            var a = CreateRectangle(protocol);
            var b = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            SetAxes(b);
            b.SetGeometry(15, 45);
            b.SetBaseGate(a.Id);
            var c = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            SetAxes(c);
            c.SetGeometry(25, 45);
            c.SetBaseGate(b.Id);
            // Each call builds its own statistics item on the same protocol, with only GptPctGated
            // enabled.
            Func<IComputeEngineGate, double> gptPctGated = gate =>
            {
                var statistics = protocol.CreateStatistics();
                statistics.SetBaseGate(gate.Id);
                statistics.ComputeGptPctGated = true;
                return GetData(statistics).Values.GptPctGated;
            };

            // a holds x = 20, 20, 30, 40, 50, b four of them, c x = 30 and 40: 2 of a's 5. The
            // statistics table shows c's value divided by a's, times 100.
            Assert.Equal(40, gptPctGated(c) / gptPctGated(a) * 100, 6);
        }

        [Fact]
        public void AppendingPastTheEventLimitReachesTheAnalysisAsAnUnhandledError()
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            // Room for four events, while Events holds eight.
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(2, 4);
            Exception error = null;
            analysis.UnhandledError += (sender, e) => { error = e.Error; e.Handled = true; };

            analysis.DataSet.AppendData(Events);
            // AppendData itself does not throw; the overflow has reached the handler by the time
            // Wait returns.
            analysis.Engine.Wait();

            var engineError = Assert.IsType<ComputeEngineException>(error);
            Assert.Equal(DeviceError.AppendDataOverflow, engineError.Error);
            Assert.Equal("Append data overflow.", ComputeEngineMessages.GetErrorMessage(engineError.Error));
            // EventCount 0 shows that none of the eight events were kept, not even the first four.
            Assert.Equal(0, analysis.DataSet.EventCount);
        }

        [Fact]
        public void GatesAndStatisticsOfTwoAnalysesGetIdsThatNameOneItemInTheWholeEngine()
        {
            var first = CreateAnalysis().Protocol;
            var second = CreateAnalysis().Protocol;

            // auto-compensation matches each control's statistics by its id alone
            var ids = new[]
            {
                first.CreateGate(ComputeEngineGateType.LinearGate, false).Id, first.CreateStatistics().Id,
                second.CreateGate(ComputeEngineGateType.LinearGate, false).Id, second.CreateStatistics().Id,
            };
            // All four ids differ, across item kinds and across the two analyses.
            Assert.Equal(4, ids.Distinct().Count());
        }

        [Fact]
        public void PlotSizesOtherThanPowersOfTwoFrom128To2048AreRefused()
        {
            var protocol = CreateAnalysis().Protocol;

            // 100 is refused at creation and 4096 by SetSize, while 128 and 2048 are accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => protocol.CreatePlot(ComputeEnginePlotType.ScatterPlot, 100));
            var plot = protocol.CreatePlot(ComputeEnginePlotType.DensityPlot, 128);
            Assert.Throws<ArgumentOutOfRangeException>(() => plot.SetSize(4096));
            plot.SetSize(2048);
        }

        [Fact]
        public void HistogramAndTreePlotSizesAreFixed()
        {
            var protocol = CreateAnalysis().Protocol;

            // Both kinds refuse SetSize, even with 1024, the bin count used for histograms
            // elsewhere, while creating them with 7 is accepted.
            Assert.Throws<NotSupportedException>(() => protocol.CreatePlot(ComputeEnginePlotType.Histogram, 7).SetSize(1024));
            Assert.Throws<NotSupportedException>(() => protocol.CreatePlot(ComputeEnginePlotType.TreePlot, 7).SetSize(1));
        }
    }
}
