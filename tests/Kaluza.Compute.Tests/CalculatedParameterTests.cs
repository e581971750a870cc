/*
 * Checks a calculated parameter end to end. A data set whose C is defined by a formula is filled,
 * and C's statistics or exported values are compared with numbers worked out by hand.
 * CreateDataSet registers the test's own formula evaluator before adding C. StatisticsOfC reads C
 * through ComputeEngineTests.GetData, which waits for the engine.
 */
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using Xunit;

namespace SELRODEX.Kaluza.Compute.Tests
{
    /// <summary>
    /// A calculated parameter C of a data set of three parameters A, B and C, registered as the
    /// worklist's notifier registers them; its formula is a sum of parameter names or a ratio of
    /// two, handed to ParameterOperator as the formula interpreter's Add and Divide hand them (the
    /// interpreter itself needs PresentationCore, which Mono lacks).
    /// </summary>
    public class CalculatedParameterTests
    {
        private class FormulaEvaluator : IParameterFormulaEvaluate
        {
            public object Evaluate(ParameterOperator paramOperator, string plainFormula)
            {
                // Splits on both + and /, so A+B yields the data of A and of B. A lone name yields
                // one item, which Aggregate returns unchanged. Any formula containing a slash is
                // folded wholly by Divide.
                var parameters = plainFormula.Split('+', '/').Select(paramOperator.GetParameterData);
                return plainFormula.Contains("/") ? parameters.Aggregate(ParameterOperator.Divide) : parameters.Aggregate(ParameterOperator.Add);
            }
        }

        private static IComputeEngineDataSet CreateDataSet(string formula, int maxEventCount)
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var dataSet = KaluzaComputeEngine.Current.CreateAnalysis(3, maxEventCount).DataSet;
            dataSet.RegisterCustomizedParameterCallBack(new FormulaEvaluator(), null);
            // The second array gives each name its engine parameter index, so C is parameter 2,
            // the one StatisticsOfC reads.
            dataSet.AddCustomizedParameters(new object[,] { { "C", formula } }, new object[,] { { "A", 0 }, { "B", 1 }, { "C", 2 } });
            return dataSet;
        }

        /// <summary>
        /// The statistics of C over every event, as the engine computes them.
        /// </summary>
        private static IComputeEngineStatisticsValues StatisticsOfC(IComputeEngineDataSet dataSet)
        {
            var statistics = dataSet.Analysis.Protocol.CreateStatistics();
            statistics.Axes[0].SetParameter(2);
            statistics.ComputeMin = statistics.ComputeMax = true;
            return ComputeEngineTests.GetData(statistics).Values;
        }

        [Fact]
        public void TwentyThousandEventsLoadInChunksWithinATransaction()
        {
            // Room for 100000 events, well above the 20000 appended.
            var dataSet = CreateDataSet("A+B", 100000);
            KaluzaComputeEngine.BeginTransaction();
            try
            {
                for (int chunk = 0; chunk < 20; chunk++)
                {
                    var rows = new double[1000, 3];
                    for (int i = 0; i < 1000; i++)
                    {
                        rows[i, 0] = chunk;
                        rows[i, 1] = i;
                    }

                    dataSet.AppendData(rows);
                }
            }
            finally
            {
                // Committed in finally, so the transaction is closed even when an append throws.
                KaluzaComputeEngine.CommitTransaction();
            }

            var values = StatisticsOfC(dataSet);
            Assert.Equal(20000, values.Count);
            // A is the chunk number 0 to 19 and B the row 0 to 999, so the largest C is 19 + 999 =
            // 1018.
            Assert.Equal(19 + 999, values.Max);
        }

        [Fact]
        public void AParameterStoredInLogDecadesEntersTheFormulaWithItsLinearValue()
        {
            var dataSet = CreateDataSet("A", 10);
            dataSet.SetReverseTransformation(0, 4, 10, 1024);
            dataSet.AppendData(new double[,] { { 768, 0, 0 }, { 1024, 0, 0 } });

            var values = StatisticsOfC(dataSet);
            // Channel 1024 is read as 1024, and channel 768, a quarter of the four-decade range
            // lower, as a tenth of that, 102.4. Since C equals A, these are C's min and max.
            Assert.Equal(102.4, values.Min, 3);
            Assert.Equal(1024, values.Max, 3);
        }

        [Fact]
        public void ARatioOverAZeroDivisorGivesTheCapOfTheFormulasScalarDivision()
        {
            var dataSet = CreateDataSet("A/B", 10);
            dataSet.AppendData(new double[,] { { 600, 0, 0 }, { 600, 3, 0 }, { 0, 0, 0 } });

            var ratios = new List<float>();
            dataSet.Analysis.ExportDataAsync(ComputeEngineConstants.Ungated, false, block =>
            {
                // Column 2 of each exported block is C; true is returned for every block.
                ratios.AddRange(Enumerable.Range(0, block.GetLength(0)).Select(i => block[i, 2]));
                return true;
            }, null);
            dataSet.Analysis.Engine.Wait();

            // 600 / 3 = 200, and both rows with B = 0, including 0 / 0, give the same capped
            // value.
            Assert.Equal(new[] { 4294967296f, 200, 4294967296f }, ratios);
        }
    }
}
