using System;
using System.Reflection;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// A measurement's range taken from the maximum that the engine computes over its events.
    /// </summary>
    public class MeasurementMaxValueTests
    {
        [Fact]
        public void TheMeasurementsRangeBecomesTheMaximumOfItsEvents()
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            IComputeEngineAnalysis analysis = KaluzaComputeEngine.Current.CreateAnalysis(1, 100);
            analysis.DataSet.AppendData(new double[,] { { 100 }, { 700 }, { 300 } });
            IComputeEngineStatistics statistics = analysis.Protocol.CreateStatistics();
            statistics.SetBaseGate(ComputeEngineConstants.Ungated);
            statistics.Axes[0].SetParameter(0);
            statistics.ComputeMax = true;

            using (var model = new AnalysisModel())
            {
                Measurement measurement = model.Worklist.AddNew().Protocol.AddMeasurement("FL1");
                // The proxy that UpdateMeasurementMaxValues hands the work to; the method's own
                // class holds WPF fonts that Mono cannot load.
                Type proxyType = typeof(ComputeEngineNotifier).Assembly.GetType("SELRODEX.Kaluza.UI.Common.CommonExtensionMethods+StatisticsGetMaxValuesProxy");
                object proxy = Activator.CreateInstance(proxyType, statistics);
                proxyType.GetProperty("Measurement").SetValue(proxy, measurement);
                proxyType.GetMethod("GetValues").Invoke(proxy, null);
                analysis.Engine.Wait();

                Assert.Equal(700, measurement.Range);
            }
        }
    }
}
