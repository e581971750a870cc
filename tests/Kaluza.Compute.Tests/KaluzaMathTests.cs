/*
 * Checks the logicle scale and its inverse at top 262144, linear width 0.5 and 4.5 decades, the
 * plain hyperbolic-sine case at zero width, and the overloads that take a bottom and top display
 * limit.
 */
using System;
using SELRODEX.Kaluza.Compute;
using Xunit;

namespace SELRODEX.Kaluza.Compute.Tests
{
    public class KaluzaMathTests
    {
        [Theory]
        [InlineData(-50)]
        [InlineData(2500)]
        public void LogicleAndItsInverseRoundTrip(double value)
        {
            double fraction = KaluzaMath.Logicle(value, 262144, 0.5, 4.5);

            // Both directions run in single precision.
            double tolerance = 0.01 + 1e-5 * Math.Abs(value);
            Assert.InRange(fraction, 0, 1.01);
            Assert.InRange(KaluzaMath.InverseLogicle(fraction, 262144, 0.5, 4.5), value - tolerance, value + tolerance);
        }

        [Fact]
        public void LogicleWithoutLinearWidthIsTheHyperbolicSineScale()
        {
            // W = 0 gives S(y) = T 10^-M (10^y - 10^-y): S(2) = 10000 * 1e-4 * (100 - 0.01).
            Assert.Equal(0.5, KaluzaMath.Logicle(99.99, 10000, 0, 4), 5);
            Assert.Equal(0, KaluzaMath.Logicle(0, 10000, 0, 4), 5);
        }

        [Fact]
        public void DisplayLimitsMapToTheEndsOfTheScale()
        {
            // bottom is where fraction 0 falls on the unlimited scale; as limits, it and 262144
            // must map to 0 and 1, and 1000 must round-trip to the nearest unit.
            double bottom = KaluzaMath.InverseLogicle(0, 262144, 0.5, 4.5);

            Assert.Equal(0, KaluzaMath.Logicle(bottom, 262144, 0.5, 4.5, bottom, 262144), 4);
            Assert.Equal(1, KaluzaMath.Logicle(262144, 262144, 0.5, 4.5, bottom, 262144), 4);
            Assert.Equal(1000, KaluzaMath.InverseLogicle(KaluzaMath.Logicle(1000, 262144, 0.5, 4.5, bottom, 262144), 262144, 0.5, 4.5, bottom, 262144), 0);
        }
    }
}
