using SELRODEX.Kaluza.Model;
using Xunit;

namespace SELRODEX.Kaluza.Plot.Tests
{
    /// <summary>
    /// The statistics that a comparison plot offers, sorted into population and parameter
    /// statistics before the plot checks its parameters.
    /// </summary>
    public class PlotExtensionMethodsTests
    {
        [Fact]
        public void HalfPeakCvIsAParameterStatistic()
        {
            Assert.True(CorrelationStatistic.HPCV.IsParameterStatistic());
        }
    }
}
