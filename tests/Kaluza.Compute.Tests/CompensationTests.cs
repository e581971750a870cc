using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELRODEX.Kaluza.Compute.Tests
{
    /// <summary>
    /// Compensation as the notifier hands it to the engine: the protocol's spillover matrix over
    /// its two biological detectors FL1 and FL2, the map over its valid non-time signals (FS,
    /// FL1, FL2, in measurement order, so engine parameters 0 to 2) and their autofluorescence;
    /// parameter 3 is the time, which the map leaves out.
    /// </summary>
    public class CompensationTests
    {
        private static readonly double[] Identity = { 1, 0 };

        // Row: the detector receiving light, column: the detector whose dye sends it. FL1
        // receives a fifth of FL2's light, FL2 a tenth of FL1's.
        private static readonly double[,] Spillover = { { 1, 0.2 }, { 0.1, 1 } };

        // FS is no biological signal: 1 on its diagonal; the others name matrix cells 100 + r * 2 + c.
        private static readonly int[,] Map = { { 1, 0, 0 }, { 0, 100, 101 }, { 0, 102, 103 } };

        private static readonly double[] Autofluorescence = { 0, 10, 20 };

        // FL1 and FL2 of each event's dyes, before spillover and autofluorescence.
        private static readonly double[,] Dyes = { { 100.5, 0.5 }, { 0.5, 200.5 }, { 300.5, 400.5 }, { 500.5, 100.5 } };

        /// <summary>
        /// FS, FL1 and FL2 as measured, and the time.
        /// </summary>
        private static double[,] Measured()
        {
            var events = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                events[i, 0] = 50 + i;
                events[i, 1] = Dyes[i, 0] + 0.2 * Dyes[i, 1] + 10;
                events[i, 2] = 0.1 * Dyes[i, 0] + Dyes[i, 1] + 20;
                events[i, 3] = i;
            }

            return events;
        }

        private static IComputeEngineAnalysis CreateAnalysis(double[,] events)
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(4, 100);
            analysis.DataSet.AppendData(events);
            return analysis;
        }

        private static void SetAxis(IComputeEngineProtocolItem item, int axis, int parameter)
        {
            item.Axes[axis].SetParameter(parameter);
            item.Axes[axis].SetTransformation(ComputeEngineTransformationType.Linear, Identity);
        }

        private static ComputeEngineGetDataCompletedEventArgs GetData(IComputeEngineProtocolDataItem item)
        {
            ComputeEngineGetDataCompletedEventArgs result = null;
            item.GetDataCompleted += (sender, e) => result = e;
            item.GetDataAsync();
            item.Protocol.Analysis.Engine.Wait();
            return result;
        }

        private static List<float[]> Export(IComputeEngineAnalysis analysis, bool compensated)
        {
            var rows = new List<float[]>();
            analysis.ExportDataAsync(ComputeEngineConstants.Ungated, compensated, block =>
            {
                for (int i = 0; i < block.GetLength(0); i++)
                {
                    rows.Add(Enumerable.Range(0, block.GetLength(1)).Select(j => block[i, j]).ToArray());
                }

                return true;
            }, null);
            analysis.Engine.Wait();
            return rows;
        }

        [Fact]
        public void HistogramAndStatisticsOfACompensatedSignalCountTheDyesWorkedOutByHand()
        {
            var protocol = CreateAnalysis(Measured()).Protocol;
            protocol.SetSpilloverData(Spillover, Autofluorescence, Map, 7);
            var gate = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            SetAxis(gate, 0, 2);
            gate.SetGeometry(150, 450);
            var histogram = protocol.CreatePlot(ComputeEnginePlotType.Histogram, 1024);
            SetAxis(histogram, 0, 1);
            var statistics = protocol.CreateStatistics();
            SetAxis(statistics, 0, 1);
            statistics.SetBaseGate(gate.Id);
            statistics.ComputeCount = statistics.ComputeArithmeticMean = true;

            var bins = GetData(histogram).GetData();
            var values = GetData(statistics).Values;

            // Measured FL1 is 110.6, 50.6, 390.6 and 530.6; compensated it is the dyes' FL1.
            Assert.Equal(7, protocol.SpilloverRevision);
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { bins[0], bins[100], bins[300], bins[500] });
            Assert.Equal(4, bins.Sum());
            // FL2 of the dyes lies in 150 to 450 for the second and third event only.
            Assert.Equal(2, values.Count);
            Assert.Equal((0.5 + 300.5) / 2, values.ArithmeticMean, 3);
        }

        [Fact]
        public void ExportCompensatesOnlyTheMappedSignalsWhenAskedAndAnEmptyCompensationChangesNothing()
        {
            var measured = Measured();
            var analysis = CreateAnalysis(measured);
            analysis.Protocol.SetSpilloverData(Spillover, Autofluorescence, Map, 1);

            var compensated = Export(analysis, true);
            var uncompensated = Export(analysis, false);
            analysis.Protocol.SetSpilloverData(new double[0, 0], new double[3], new[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, 2);
            var emptied = Export(analysis, true);

            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(new[] { measured[i, 0], Dyes[i, 0], Dyes[i, 1], measured[i, 3] }, compensated[i].Select(v => (double)v), new Tolerance());
                Assert.Equal(Enumerable.Range(0, 4).Select(j => (double)(float)measured[i, j]), uncompensated[i].Select(v => (double)v));
                Assert.Equal(uncompensated[i], emptied[i]);
            }
        }

        [Fact]
        public void ListModeStoredInLogDecadesAndCompensatedAtAcquisitionIsMadeLinearAndUncompensatedFirst()
        {
            // FL1 was stored in 4 decades over 1024 channels; channel 768 is 1024 / 10 = 102.4.
            // The instrument had compensated FL2 by the spillover of FL1 (engine parameters 1, 2)
            // and the protocol compensates it by the same.
            var analysis = CreateAnalysis(new double[,] { { 50, 768, 30, 0 } });
            analysis.DataSet.SetReverseTransformation(1, 4, 10, 1024);
            analysis.DataSet.SetReverseTransformation(2, 0, 0, 1024);
            analysis.DataSet.SetReverseCompensationMatrix(new double[,] { { 0, 0, 0 }, { 0, 1, 0 }, { 0, 0.1, 1 } });
            analysis.Protocol.SetSpilloverData(new double[,] { { 1, 0 }, { 0.1, 1 } }, null, Map, 1);

            var raw = Export(analysis, false).Single();
            var compensated = Export(analysis, true).Single();

            Assert.Equal(new[] { 50, 102.4, 30 + 10.24, 0 }, raw.Select(v => (double)v), new Tolerance());
            Assert.Equal(new[] { 50, 102.4, 30, 0 }, compensated.Select(v => (double)v), new Tolerance());
        }

        [Fact]
        public void SpilloverThatCannotBeAppliedIsRefusedAndItsRevisionNotTaken()
        {
            var protocol = CreateAnalysis(Measured()).Protocol;
            Func<Action, DeviceError> error = set => Assert.Throws<ComputeEngineException>(set).Error;

            Assert.Equal(DeviceError.SingularSpilloverMatrix, error(() => protocol.SetSpilloverData(new double[,] { { 1, 1 }, { 1, 1 } }, null, Map, 1)));
            Assert.Equal(DeviceError.SpilloverMatrixNotSquare, error(() => protocol.SetSpilloverData(new double[2, 3], null, Map, 1)));
            Assert.Equal(DeviceError.LoadSpilloverMapFailed, error(() => protocol.SetSpilloverData(Spillover, null, new[,] { { 1, 0 }, { 0, 104 } }, 1)));
            Assert.Equal(DeviceError.CompensationParametersNotMatch, error(() => protocol.SetSpilloverData(Spillover, null, new int[5, 5], 1)));
            Assert.Equal(DeviceError.CompensationParametersNotMatch, error(() => protocol.SetSpilloverData(Spillover, new double[2], Map, 1)));
            Assert.Equal(-1, protocol.SpilloverRevision);
        }

        private sealed class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y)
            {
                return Math.Abs(x - y) < 1e-3;
            }

            public int GetHashCode(double value)
            {
                return 0;
            }
        }
    }
}
