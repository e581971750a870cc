/*
 * Writes a small FCS file and reads it back with FcsReader to check that parameters, keywords and
 * event values survive the round trip. It also checks which calls the writer refuses. xUnit builds
 * a new instance for each test, so each test gets its own temporary path, and Dispose deletes that
 * file afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SELRODEX.Kaluza.Core;
using Xunit;

namespace Kaluza.Core.Tests
{
    public class FcsWriterTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name gives each test instance its own file, so tests never read each
        /// other's output.
        /// </summary>
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fcs");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so cleanup also works for a test
            // that never created it.
            File.Delete(_Path);
        }

        [Fact]
        public void WrittenFileReadsBackWithItsParametersKeywordsAndEvents()
        {
            // Disposing the writer at the end of this block closes the file before the reader
            // below opens the same path.
            using (IFcsWriter writer = FcsWriter.Create(_Path, FileMode.Create))
            {
                // The parameter count is set before any per-parameter setter or event write; the
                // second test shows events are refused until the count matches the event width.
                writer.ParameterCount = 2;
                writer.SetParameterShortName(0, "FS");
                writer.SetParameterLongName(0, "Forward scatter");
                writer.SetParameterShortName(1, "FL1");
                writer.SetParameterRange(1, 262144);
                writer.SetParameterVoltage(1, 450);
                writer.SetParameterGain(1, 2.5m);
                writer.SetCytometerType("Test Cytometer");
                writer.SetBeginTime(new DateTime(2020, 1, 5, 13, 4, 5));
                // Two events of two values each; the negative and fractional values exercise the
                // double data type the reader reports.
                writer.WriteEvents(new List<double[]> { new[] { 1.5, 1000.0 }, new[] { -3.25, 262143.0 } });
            }

            using (var reader = new FcsReader(_Path))
            {
                Assert.Equal(FcsVersion.FCS31, reader.Info.Version);
                Assert.Equal(FcsDataType.Double, reader.Info.DataType);
                Assert.Equal(2L, reader.EventCount);
                Assert.Equal("FS", reader.GetParameterName(0));
                Assert.Equal("Forward scatter", reader.GetParameterDescription(0));
                Assert.Equal(262144.0, reader.GetParameterRange(1));
                Assert.Equal(450.0, reader.GetParameterVoltage(1));
                Assert.Equal(2.5, reader.GetParameterGain(1));
                Assert.Equal("Test Cytometer", reader.GetKeywordValue("$CYT"));
                // The single begin time is expected to come back as two keywords: $DATE in day,
                // upper-case month abbreviation, year form, and $BTIM in hours:minutes:seconds.
                Assert.Equal("05-JAN-2020", reader.GetKeywordValue("$DATE"));
                Assert.Equal("13:04:05", reader.GetKeywordValue("$BTIM"));
                var values = new double[2];
                // Read advances one event at a time and GetValues fills the caller's array, so one
                // buffer serves every event; a third Read after the two written events returns
                // false.
                Assert.True(reader.Read());
                reader.GetValues(values);
                Assert.Equal(new[] { 1.5, 1000.0 }, values);
                Assert.True(reader.Read());
                reader.GetValues(values);
                Assert.Equal(new[] { -3.25, 262143.0 }, values);
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void RefusesModesThatKeepAFileAndChangesAfterTheFirstEvents()
        {
            // FileMode.Open is rejected with NotSupportedException, while FileMode.Create below is
            // accepted.
            Assert.Throws<NotSupportedException>(() => FcsWriter.Create(_Path, FileMode.Open));
            using (IFcsWriter writer = FcsWriter.Create(_Path, FileMode.Create))
            {
                // WriteEvents throws InvalidOperationException with no parameter count, and again
                // when the count is 2 but the event holds one value.
                Assert.Throws<InvalidOperationException>(() => writer.WriteEvents(new[] { new[] { 1.0 } }));
                writer.ParameterCount = 2;
                Assert.Throws<InvalidOperationException>(() => writer.WriteEvents(new[] { new[] { 1.0 } }));
                writer.WriteEvents(new[] { new[] { 1.0, 2.0 } });
                // Once events have been written, the parameter count can no longer change.
                Assert.Throws<InvalidOperationException>(() => writer.ParameterCount = 3);
            }
        }
    }
}
