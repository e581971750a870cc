using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// What the Levey-Jennings page and Y-axis menu set, as the plot's readers test it.
    /// </summary>
    public class LeveyJenningsTests
    {
        [Fact]
        public void TheDateThePageWritesIsTheTimeTheAxisTestsAndNoHardwareIndexTakesAStatisticsValue()
        {
            // The page writes Date or DataSetNumber; the presenter and the X axis test Time and Index.
            Assert.Equal(AxisDisplayMode.Time, AxisDisplayMode.Date);
            Assert.Equal(AxisDisplayMode.Index, AxisDisplayMode.DataSetNumber);
            Assert.NotEqual(AxisDisplayMode.Time, AxisDisplayMode.Index);
            // The menu checks the entry whose tag equals the plot's index as a number.
            foreach (HardwareQCIndex hardware in Enum.GetValues(typeof(HardwareQCIndex)))
            {
                Assert.False(Enum.IsDefined(typeof(StatisticsQCIndex), (int)hardware), hardware.ToString());
            }
        }

        [Fact]
        public void AQCIndexTypeEqualsAnotherBothWaysTakesACopyWhollyAndHashesOnlyWhatItCompares()
        {
            var statistic = new QCIndexType { StatisticIndex = StatisticsQCIndex.Median };
            var custom = new QCIndexType { StatisticIndex = StatisticsQCIndex.Median, CustomQcIndex = new CustomQCIndex("Ratio", "A/B") };
            Assert.False(statistic.Equals(custom));
            Assert.False(custom.Equals(statistic));

            statistic.CopyTo(custom);
            Assert.Null(custom.CustomQcIndex);
            Assert.True(custom.Equals(statistic));

            var voltage = new QCIndexType { IsHardwareIndex = true, HardwareIndex = HardwareQCIndex.Voltage, StatisticIndex = StatisticsQCIndex.Median };
            var sameVoltage = new QCIndexType { IsHardwareIndex = true, HardwareIndex = HardwareQCIndex.Voltage, StatisticIndex = StatisticsQCIndex.CV };
            Assert.True(voltage.Equals(sameVoltage));
            Assert.Single(new HashSet<QCIndexType> { voltage, sameVoltage });
        }
    }
}
