using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using Xunit;

namespace SELRODEX.Kaluza.Compute.Tests
{
    /// <summary>
    /// Customized parameters as the engine computes them for appended events.
    /// </summary>
    public class CustomizedParameterTests
    {
        /// <summary>
        /// What the formula interpreter's Divide hands two parameters to; the interpreter itself
        /// needs PresentationCore, which Mono lacks.
        /// </summary>
        private sealed class RatioEvaluator : IParameterFormulaEvaluate
        {
            public object Evaluate(ParameterOperator paramOperator, string plainFormula)
            {
                return ParameterOperator.Divide(paramOperator.GetParameterData("FL1"), paramOperator.GetParameterData("FL2"));
            }
        }

        [Fact]
        public void ARatioOverAZeroDivisorGivesTheCapOfTheFormulasScalarDivision()
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var analysis = KaluzaComputeEngine.Current.CreateAnalysis(3, 10);
            analysis.DataSet.RegisterCustomizedParameterCallBack(new RatioEvaluator(), null);
            analysis.DataSet.AddCustomizedParameters(new object[,] { { "R", "FL1/FL2" } }, new object[,] { { "FL1", 0 }, { "FL2", 1 }, { "R", 2 } });
            analysis.DataSet.AppendData(new double[,] { { 600, 0, 0 }, { 600, 3, 0 }, { 0, 0, 0 } });

            var ratios = new List<float>();
            analysis.ExportDataAsync(ComputeEngineConstants.Ungated, false, block =>
            {
                ratios.AddRange(Enumerable.Range(0, block.GetLength(0)).Select(i => block[i, 2]));
                return true;
            }, null);
            analysis.Engine.Wait();

            Assert.Equal(new[] { 4294967296f, 200, 4294967296f }, ratios);
        }
    }
}
