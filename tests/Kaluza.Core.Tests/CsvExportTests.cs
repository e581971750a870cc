using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using SELRODEX.Kaluza.Core;
using Xunit;

namespace Kaluza.Core.Tests
{
    public class CsvExportTests
    {
        /// <summary>
        /// The event export hands the formatter its column headers and then the event values,
        /// through IFormatter: the headers are labels, one that reads as a number kept as text,
        /// the values plain numbers, a row ending after the last column.
        /// </summary>
        [Fact]
        public void EventsAreWrittenAsRowsOfCellsAfterTheirHeaders()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                IFormatter formatter = new CsvFormatter(2);
                var stream = new MemoryStream();
                foreach (object cell in new object[] { "FS, INT", "0123", 1.5f, 200f, -3f, 0.25f })
                    formatter.Serialize(stream, cell);

                byte[] bytes = stream.ToArray();
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
                Assert.Equal("\"FS, INT\",\"=\"\"0123\"\"\"\r\n1.5,200\r\n-3,0.25\r\n",
                    Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The statistics export writes its column titles as labels in quotes, and finds its
        /// Logic column by the title in quotes to move it last.
        /// </summary>
        [Fact]
        public void ALabelAskedForInQuotesIsWrittenInQuotesWithItsQuotesDoubled()
        {
            Assert.Equal("\"Logic\"", CsvFormatter.FormatExportString("Logic", true));
            Assert.Equal("\"Gate \"\"A\"\"\"", CsvFormatter.FormatExportString("Gate \"A\"", true));
        }
    }
}
