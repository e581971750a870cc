/*
 * Checks that exceptions and warnings are appended to the exception log file, with the outer
 * exception before its inner one and the text of registered helpers, whether or not a video
 * controller is listed. Appended measures the file before the call, so each check sees only the
 * text its own call added.
 */
using System;
using System.IO;
using SELRODEX.Kaluza.Core;
using Xunit;

namespace Kaluza.Core.Tests
{
    public class ExceptionLogTests
    {
        /// <summary>
        /// Mono has no video controller query, so Devices stays null; the tests list one
        /// controller, as the query does on Windows.
        /// </summary>
        internal static void ListAVideoController()
        {
            // Devices is a static property, hence the null target.
            typeof(ExceptionLoggerUtilities).GetProperty("Devices").SetValue(null, new[] { "Display adapter" });
        }

        private static string Appended(Action log)
        {
            long before = File.Exists(ExceptionLoggerUtilities.LogFile) ? new FileInfo(ExceptionLoggerUtilities.LogFile).Length : 0;
            log();
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var stream = new FileStream(ExceptionLoggerUtilities.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Seeking to the old length skips everything logged before this call; a missing
                // file counts as length 0.
                stream.Position = before;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void ExceptionsAreWrittenToTheLogFileWithTheirInnerExceptionsAndHelpers()
        {
            ListAVideoController();
            ExceptionLoggerUtilities.AddHelper((ex, message) => message.Append("\nHelper saw " + ex.Message));
            var text = Appended(() => ExceptionLoggerUtilities.AppendExceptionToLogFile(
                new InvalidOperationException("outer failure", new ArgumentException("inner\r\ncause"))));

            Assert.Contains("Exception:", text);
            Assert.Contains("Type=System.InvalidOperationException", text);
            Assert.Contains("Message=outer failure", text);
            Assert.Contains("Type=System.ArgumentException", text);
            Assert.Contains("Helper saw outer failure", text);
            // The outer exception is written before its inner one.
            Assert.True(text.IndexOf("outer failure") < text.IndexOf("inner"));

            var warning = Appended(() => ExceptionLoggerUtilities.AppendWarningToLogFile("disk nearly full"));
            Assert.Contains("Warning:", warning);
            Assert.Contains("Message=disk nearly full", warning);
            Assert.Throws<ArgumentNullException>(() => ExceptionLoggerUtilities.AddHelper(null));
        }

        [Fact]
        public void ExceptionsAreWrittenWhenNoVideoControllerIsListed()
        {
            // A null Devices gives the state of a platform with no video controller query.
            typeof(ExceptionLoggerUtilities).GetProperty("Devices").SetValue(null, null);
            var text = Appended(() => ExceptionLoggerUtilities.AppendExceptionToLogFile(new InvalidOperationException("no display")));
            Assert.Contains("Message=no display", text);
        }
    }
}
