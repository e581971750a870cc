/*
 * Builds a small compute-engine analysis with one parameter and a handful of events, defines
 * linear gates on it and a statistics object over them. It then checks the absolute count and
 * grandparent percent gated that LegendStatisticsValueReaders.GetPopulationStatistic reads.
 * ValuesOf runs the engine computation, waits for it to finish, and wraps the resulting values in
 * a GateStatisticsValues without running its constructor.
 */
using System.Reflection;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace SELRODEX.Kaluza.Plot.Tests
{
    /// <summary>
    /// The statistics table's population columns read a gate's engine values by the statistic
    /// that InitializeStatisticsColumnsVisitor gives each column.
    /// </summary>
    public class LegendStatisticsValueReadersTests
    {
        [Fact]
        public void AbsCntAndGrandparentPercentGatedColumnsReadTheGatesValues()
        {
            // The engine is opened on the host before any analysis is created through
            // KaluzaComputeEngine.Current.
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(1, 100);
            analysis.DataSet.AppendData(new double[,] { { 1 }, { 2 }, { 3 }, { 4 }, { 5 }, { 6 } });
            var protocol = analysis.Protocol;
            var b = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            var beads = protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            // Both gates read parameter 0 through the same linear transformation, so only their
            // geometries differ.
            foreach (var gate in new[] { b, beads })
            {
                gate.Axes[0].SetParameter(0);
                gate.Axes[0].SetTransformation(ComputeEngineTransformationType.Linear, new[] { 1.0, 0 });
            }
            // With events 1 to 6, b from 0.5 to 2.5 holds 1 and 2, and beads from 2.5 to 3.5 holds
            // 3.
            b.SetGeometry(0.5, 2.5);
            beads.SetGeometry(2.5, 3.5);
            var statistics = protocol.CreateStatistics();
            statistics.SetBaseGate(b.Id);
            statistics.ComputeGptPctGated = true;
            // b is the base gate. The absolute count uses 1000 as its factor and beads as the
            // reference gate.
            statistics.SetComputeAbsCnt(true, 1000f, beads.Id);
            var list = new[] { ValuesOf(analysis, statistics) };

            // b holds 2 of 6 events, beads 1: 2 × 1000 / 1.
            Assert.Equal(2000L, LegendStatisticsValueReaders.GetPopulationStatistic(list, string.Empty, Scale.Linear, CorrelationStatistic.AbsoluteCount));
            // b holds 2 of the 6 events, which is 100/3 percent, compared to six decimal places.
            Assert.Equal(100.0 / 3, (double)LegendStatisticsValueReaders.GetPopulationStatistic(list, string.Empty, Scale.Linear, CorrelationStatistic.PercentGpg), 6);
        }

        [Fact]
        public void AbsCntOfAnEmptyGateWithAnEmptyReferenceGateReadsNaN()
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(1, 100);
            analysis.DataSet.AppendData(new double[,] { { 1 }, { 2 }, { 3 } });
            var empty = analysis.Protocol.CreateGate(ComputeEngineGateType.LinearGate, false);
            empty.Axes[0].SetParameter(0);
            empty.Axes[0].SetTransformation(ComputeEngineTransformationType.Linear, new[] { 1.0, 0 });
            // A geometry of 10 to 20 takes none of the events 1 to 3, and the gate is also its own
            // reference below.
            empty.SetGeometry(10, 20);
            var statistics = analysis.Protocol.CreateStatistics();
            statistics.SetBaseGate(empty.Id);
            statistics.SetComputeAbsCnt(true, 1000f, empty.Id);

            // 0 events × 1000 / 0 reference events is NaN, shown as no value rather than a count.
            Assert.Equal(double.NaN, LegendStatisticsValueReaders.GetPopulationStatistic(new[] { ValuesOf(analysis, statistics) }, string.Empty, Scale.Linear, CorrelationStatistic.AbsoluteCount));
        }

        /// <summary>
        /// Computes the statistics and wraps the engine's values as the statistics table holds
        /// them.
        /// </summary>
        private static GateStatisticsValues ValuesOf(IComputeEngineAnalysis analysis, IComputeEngineStatistics statistics)
        {
            IComputeEngineStatisticsValues engineValues = null;
            // The handler is attached before GetDataAsync so the completion cannot be missed.
            // Engine.Wait then blocks until it has run and engineValues is set.
            statistics.GetDataCompleted += (sender, e) => engineValues = e.Values;
            statistics.GetDataAsync();
            analysis.Engine.Wait();

            // GetUninitializedObject skips the constructor, and the engine values go straight into
            // the private _Values field by reflection.
            var values = (GateStatisticsValues)FormatterServices.GetUninitializedObject(typeof(GateStatisticsValues));
            typeof(GateStatisticsValues).GetField("_Values", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(values, engineValues);
            return values;
        }
    }
}
