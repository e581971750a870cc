using SELRODEX.Kaluza.Model;
using Xunit;

namespace SELRODEX.Kaluza.Plot.Tests
{
    /// <summary>
    /// The alarm limits of a QC sheet item, which decide the points (and axis labels) shown as
    /// out of limits: missing values take no part, a standard value replaces the mean.
    /// </summary>
    public class LeveyJenningsBoundaryCalculateTests
    {
        private static double[] Limits(LJPlotAlarmType alarmType, double? boundary, double? standard, params double[] values)
        {
            var calculate = new LeveyJenningsBoundaryCalculate(values, alarmType) { AlarmBoundary = boundary, AlarmStandard = standard };
            double lower, upper;
            calculate.CalculateBoundaryValue(out lower, out upper);
            return new[] { lower, upper };
        }

        [Fact]
        public void LimitsFollowTheAlarmType()
        {
            Assert.Equal(new[] { 196.0, 204.0 }, Limits(LJPlotAlarmType.LJFixedRelativePct, 2, null, 190, 200, 210, double.NaN));
            Assert.Equal(new[] { 95.0, 105.0 }, Limits(LJPlotAlarmType.LJFreeRangeAbsolute, 5, 100, 190, 200, 210));
            Assert.Equal(new[] { 197.0, 203.0 }, Limits(LJPlotAlarmType.LJFixedAbsolute, 3, 100, 190, 200, 210));

            double[] sigma = Limits(LJPlotAlarmType.LJFixedSigma, 1, null, 1, 2, 3);
            Assert.Equal(2 - System.Math.Sqrt(2.0 / 3), sigma[0], 5);
            Assert.Equal(2 + System.Math.Sqrt(2.0 / 3), sigma[1], 5);
        }
    }
}
