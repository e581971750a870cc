/*
 * Export tests for the LIS link over TCP in HL7 and ASTM form. A class fixture opens the LIS log
 * once in a temporary folder. Each test plays the LIS with a Peer on a loopback port, which
 * accepts one connection and runs a scripted conversation. Export and Exchange queue items, export
 * them and pump the dispatcher until the result or link handler has run. Each test then checks the
 * handler's arguments, the bytes the peer received and the log's info and error records. Parallel
 * runs are switched off because the working directory, the environment variable and the log are
 * shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using SELRODEX.LISLib.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELRODEX.LISLib.Tests
{
    /// <summary>
    /// Opens the LIS log once, as the export window does, in a temporary folder: the data folder
    /// under an entry assembly, else the current one.
    /// </summary>
    public sealed class LogFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets a new folder, so log records from earlier runs never show up in these
        /// tests.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "lislog-" + Guid.NewGuid());
        /// <summary>
        /// The constructor changes the process's working directory, so it is kept here for Dispose
        /// to restore.
        /// </summary>
        private readonly string _Current = Environment.CurrentDirectory;

        public LogFixture()
        {
            Directory.CreateDirectory(_Folder);
            Environment.CurrentDirectory = _Folder;
            // The working directory and XDG_DATA_HOME both point at the temporary folder, so the
            // log lands under it in either place the summary names.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _Folder);
            // The log is opened only after both redirections, and before any test in the class
            // runs.
            LISFactory.OpenLog();
        }

        public void Dispose()
        {
            // The log is closed before its folder is deleted. The Exists check lets Dispose run
            // even if the folder is already gone.
            LISFactory.TerminateLog();
            Environment.CurrentDirectory = _Current;
            if (Directory.Exists(_Folder))
                Directory.Delete(_Folder, true);
        }
    }

    /// <summary>
    /// A LIS on 127.0.0.1 that takes one connection and runs the given conversation on it.
    /// </summary>
    internal sealed class Peer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port. Configuration reads back the real port after
        /// Start.
        /// </summary>
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient _Client;

        /// <summary>
        /// The listener starts at once, so the endpoint is known and a connection attempt queues
        /// even before Serve accepts it.
        /// </summary>
        public Peer() { _Listener.Start(); }

        public Configuration Configuration(LISTYPE type)
        {
            var endpoint = (IPEndPoint)_Listener.LocalEndpoint;
            return new Configuration { Type = type, LISAddress = endpoint.Address.ToString(), LISPort = endpoint.Port };
        }

        public Task<string> Serve(Func<NetworkStream, string> talk)
        {
            return Task.Run(() =>
            {
                // The accept and the conversation run on a pool thread, which leaves the test
                // thread free to export and pump its dispatcher. A failed assert or end of stream
                // inside talk comes out through the task's Result.
                _Client = _Listener.AcceptTcpClient();
                // If the client goes silent, a read fails after 30 s instead of blocking the task
                // forever.
                _Client.ReceiveTimeout = 30000;
                return talk(_Client.GetStream());
            });
        }

        public void Dispose()
        {
            // Stopping the listener closes the port. The cannot-connect test relies on this to get
            // a refused connection.
            _Listener.Stop();
            if (_Client != null)
                _Client.Close();
        }
    }

    public class LinkTests : IClassFixture<LogFixture>
    {
        /// <summary>
        /// ENQ, ACK, NAK, EOT and LF are the ASTM link bytes. SB, EB and CR are the MLLP start
        /// block and the end block that wraps each HL7 message.
        /// </summary>
        private const byte ENQ = 5, ACK = 6, NAK = 21, EOT = 4, LF = 10, SB = 0x0b, EB = 0x1c, CR = 0x0d;

        /// <summary>
        /// The handlers in Export set these fields. xUnit builds a new class instance per test, so
        /// both start null, and PumpUntilAnswered stops once either is set.
        /// </summary>
        private ResultEventArgs _Result;
        private LISLinkStatusArgs _Link;

        /// <summary>
        /// Queues the given items (one keyword when none are given), exports them and waits for the
        /// answer, as the export window does.
        /// </summary>
        private void Export(Configuration configuration, string sampleId, Action<LISInterface> enqueue = null)
        {
            // The two callbacks only record their arguments for the asserts. The LIS captures this
            // thread's dispatcher to raise them.
            LISInterface lis = LISFactory.CreateLIS(configuration, MessageBuildingTests.Parameter(sampleId), e => _Result = e, (s, e) => _Link = e);
            (enqueue ?? (l => l.Enqueue("Ann", "Operator", "Operator")))(lis);
            lis.Export();
            PumpUntilAnswered();
            // The link is stopped only after an answer or after 30 s of pumping.
            lis.Stop();
        }

        /// <summary>
        /// Exports to a LIS on 127.0.0.1 that answers as given, and returns what it received.
        /// </summary>
        private string Exchange(LISTYPE type, string sampleId, Func<NetworkStream, string> answer, int timeoutSeconds = 15, Action<LISInterface> enqueue = null)
        {
            using (var peer = new Peer())
            {
                // The peer is serving before the export starts, so its conversation is already
                // waiting for the first bytes.
                Task<string> received = peer.Serve(answer);
                Configuration configuration = peer.Configuration(type);
                // Most tests keep 15 s; the timeout test passes 1 s so the LIS gives up quickly.
                configuration.CommandTimeoutSeconds = timeoutSeconds;
                Export(configuration, sampleId, enqueue);
                // Up to 30 s is allowed for the peer to finish. Result rethrows any failure inside
                // the conversation.
                Assert.True(received.Wait(30000));
                return received.Result;
            }
        }

        /// <summary>
        /// Runs the dispatcher of this thread, which the LIS captured in Init, until its handlers have
        /// been called or 30 s have gone by.
        /// </summary>
        private void PumpUntilAnswered()
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            DateTime end = DateTime.Now.AddSeconds(30);
            // Each pass rechecks the handler fields, so the loop ends as soon as a handler has run
            // on this thread.
            while (_Result == null && _Link == null && DateTime.Now < end)
            {
                var frame = new DispatcherFrame();
                // A one-shot timer posts to this dispatcher after 100 ms and ends the pushed
                // frame. While the frame runs, the handler calls the LIS has queued are processed.
                using (new Timer(_ => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false)), null, 100, Timeout.Infinite))
                    Dispatcher.PushFrame(frame);
            }
        }

        /// <summary>
        /// Turns the log's callback reads into a blocking call: the callback stores the list and
        /// signals the event. The test fails if nothing arrives within 10 s.
        /// </summary>
        private static List<T> Read<T>(Action<LISLog, Action<List<T>>> read)
        {
            List<T> records = null;
            using (var done = new ManualResetEvent(false))
            {
                read(LISLog.GetInstance(), r => { records = r; done.Set(); });
                Assert.True(done.WaitOne(10000));
            }
            return records;
        }

        private static List<LogInfoRecord> InfoOf(string sampleId)
        {
            // The callback is set before ReadInfo starts the read. The log is shared by every test
            // in the class, so records are filtered by sample id.
            return Read<LogInfoRecord>((log, got) => { log.InfoRecordChanged = r => got(r); log.ReadInfo(); }).Where(r => r.Sampleid == sampleId).ToList();
        }

        private static List<LogErrorRecord> ErrorsOf(string sampleId)
        {
            return Read<LogErrorRecord>((log, got) => { log.ErrorRecordChanged = r => got(r); log.ReadError(); }).Where(r => r.Sampleid == sampleId).ToList();
        }

        private static string ReadMllp(NetworkStream stream)
        {
            var bytes = new List<byte>();
            // Bytes are read until the last two are EB CR, which is the MLLP end of a message.
            while (bytes.Count < 2 || bytes[bytes.Count - 2] != EB || bytes[bytes.Count - 1] != CR)
                bytes.Add(Next(stream));
            Assert.Equal(SB, bytes[0]);
            // The text is what lies between SB and EB. For SB 'a' 'b' EB CR, the count is 5, so 2
            // bytes are read from index 1, giving "ab".
            return Encoding.UTF8.GetString(bytes.ToArray(), 1, bytes.Count - 3);
        }

        /// <summary>
        /// Reads one message and answers it with an ACK^R01 whose MSA follows the given pattern, {0}
        /// standing for the message control ID that was read.
        /// </summary>
        private static Func<NetworkStream, string> AnswerHl7(string msa)
        {
            return stream =>
            {
                string text = ReadMllp(stream);
                // Index 9 of the first segment is MSH-10, the message control ID, because MSH-1 is
                // the separator itself and so index 1 holds MSH-2.
                string controlId = text.Split('\r')[0].Split('|')[9];
                // The MSH header is fixed. Only the MSA part varies with the pattern, and a
                // pattern without {0} sends an acknowledgement that names no control ID.
                string ack = "MSH|^~\\&|LIS|Hospital|Kaluza|Lab|20260101090000||ACK^R01|A1|P|2.8.1\r" + string.Format(msa, controlId);
                byte[] body = Encoding.ASCII.GetBytes(ack);
                // The answer is framed as SB, body, EB, CR, which is 3 bytes more than the body.
                stream.Write(new[] { SB }.Concat(body).Concat(new[] { EB, CR }).ToArray(), 0, body.Length + 3);
                return text;
            };
        }

        private static byte Next(NetworkStream stream)
        {
            // ReadByte returns -1 at end of stream. Throwing here stops ReadMllp or a frame loop
            // from spinning on a closed connection.
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return (byte)b;
        }

        private static void Expect(NetworkStream stream, byte expected)
        {
            Assert.Equal(expected, Next(stream));
        }

        /// <summary>
        /// ENQ, then one frame per answer given, then EOT unless the last answer refused; returns the
        /// frames, each ending with its LF.
        /// </summary>
        private static Func<NetworkStream, string> AnswerAstm(params byte[] answers)
        {
            return stream =>
            {
                // The conversation starts with the sender's ENQ, and the peer accepts it with ACK.
                Expect(stream, ENQ);
                stream.WriteByte(ACK);
                var frames = new List<byte>();
                foreach (byte answer in answers)
                {
                    // A frame ends with CR LF, so bytes are read up to LF. A frame that is sent
                    // again after a NAK is collected again.
                    do
                        frames.Add(Next(stream));
                    while (frames[frames.Count - 1] != LF);
                    stream.WriteByte(answer);
                }
                // After a final NAK the sender gives up without EOT, so EOT is expected only after
                // an accepted last frame.
                if (answers.Last() == ACK)
                    Expect(stream, EOT);
                return Encoding.ASCII.GetString(frames.ToArray());
            };
        }

        /// <summary>
        /// Checks STX, the frame number, the end character and the checksum (the sum of all between
        /// STX and it, in hex) followed by CR LF, and returns the frame's text.
        /// </summary>
        private static string FrameText(string frame, char number, char end)
        {
            Assert.Equal("\u0002" + number, frame.Substring(0, 2));
            // The last four characters are two hex digits and CR LF, so the end character (ETX or
            // ETB) sits 5 from the end.
            Assert.Equal(end, frame[frame.Length - 5]);
            int sum = Encoding.ASCII.GetBytes(frame.Substring(1, frame.Length - 5)).Sum(b => b) % 256;
            Assert.Equal(sum.ToString("X2") + "\r\n", frame.Substring(frame.Length - 4));
            // The text drops STX and the number at the front, and the end character, checksum and
            // CR LF (7 characters in all).
            return frame.Substring(2, frame.Length - 7);
        }

        [Fact]
        public void Hl7ResultIsSentOverTcpAcceptedAndLoggedAsSent()
        {
            string[] received = Exchange(LISTYPE.HL7, "H-OK", AnswerHl7("MSA|AA|{0}\r"), enqueue: lis =>
            {
                lis.Enqueue(42.0, "CD3", "%", "CD3 percent");
                lis.Enqueue("Ann", "Operator", "Operator");
            }).Split('\r');

            Assert.Null(_Link);
            // Error code 2 with this hint is the accepted outcome. The result's control ID must
            // equal MSH-10 of the message that was sent.
            Assert.Equal(2, _Result.ErrorCode);
            Assert.Equal("Acceptted", _Result.HintMessage);
            Assert.Equal("H-OK", _Result.SampleID);
            Assert.Equal(_Result.ControlID, received[0].Split('|')[9]);
            // The third segment is the OBX carrying the numeric result queued first.
            Assert.StartsWith("OBX|1|NM|^CD3^L|1|", received[2]);

            List<LogInfoRecord> log = InfoOf("H-OK");
            // Each queued item gets one info record. All are marked 0 and share the message's
            // control ID.
            Assert.Equal(new[] { "CD3 Statistics", "Operator Keyword" }, log.Select(r => r.Item + " " + r.Type));
            Assert.All(log, r => Assert.Equal(0, r.Status));
            Assert.All(log, r => Assert.Equal(_Result.ControlID, r.Controlid));
            Assert.Empty(ErrorsOf("H-OK"));
        }

        [Fact]
        public void Hl7RejectionFollowedByAnErrorSegmentIsReportedAndLogged()
        {
            // An AR acknowledgement is followed by an ERR segment, which must not get in the way
            // of reading the rejection.
            string received = Exchange(LISTYPE.HL7, "H-AR", AnswerHl7("MSA|AR|{0}\rERR||^^^207|E\r"));

            Assert.Equal(1, _Result.ErrorCode);
            Assert.Equal("Rejected", _Result.HintMessage);
            Assert.Equal(received.Split('\r')[0].Split('|')[9], _Result.ControlID);
            // A rejected message is marked 1 in the info log, and the error record keeps the full
            // message text as it was sent.
            Assert.Equal(1, InfoOf("H-AR").Single().Status);
            LogErrorRecord error = ErrorsOf("H-AR").Single();
            Assert.Equal("Response from LIS software denied", error.Description);
            Assert.Equal(received, error.Messagetext);
        }

        [Fact]
        public void Hl7AcknowledgementWithoutControlIdIsNotTakenAndTheMessageTimesOut()
        {
            // An MSA without a control ID matches no sent message, so the LIS waits out its 1 s
            // timeout.
            Exchange(LISTYPE.HL7, "H-TO", AnswerHl7("MSA|AA|\r"), timeoutSeconds: 1);

            Assert.Equal(0, _Result.ErrorCode);
            Assert.Equal("Request timeout", _Result.HintMessage);
            Assert.Equal(1, InfoOf("H-TO").Single().Status);
            Assert.Equal("Response from LIS software timeout", ErrorsOf("H-TO").Single().Description);
        }

        [Fact]
        public void AstmResultIsSentOverTcpInOneCheckedFrameAcceptedAndLogged()
        {
            string frame = Exchange(LISTYPE.ASTM_TCP, "A-OK", AnswerAstm(ACK), enqueue: lis => lis.Enqueue(42.0, "CD3", "%", "CD3 percent"));

            Assert.Equal(2, _Result.ErrorCode);
            Assert.Equal("Acceptted", _Result.HintMessage);
            string text = FrameText(frame, '1', '\u0003');
            Assert.StartsWith("H|\\^&|", text);
            // After the header, the one frame holds the patient, order, result and terminator
            // records.
            Assert.EndsWith("\rP|1\rO|1|A-OK||CD4|R||" + MessageBuildingTests.Start + "||||A" + new string('|', 14) + "F\r"
                + "R|1|^^^CD3^^^|42|%||||F||||" + MessageBuildingTests.Start + "|\rL|1|N\r", text);

            LogInfoRecord log = InfoOf("A-OK").Single();
            Assert.Equal("CD3", log.Liscode);
            Assert.Equal("NM", log.Type);
            Assert.Equal(0, log.Status);
        }

        [Fact]
        public void AstmMessageLongerThanATcpFrameGoesInNumberedFrames()
        {
            // 60000 bytes encode to 80000 Base64 characters, more than one frame holds, so the
            // message needs two frames and two ACKs.
            var image = new byte[60000];
            string[] frames = Exchange(LISTYPE.ASTM_TCP, "A-LONG", AnswerAstm(ACK, ACK),
                enqueue: lis => lis.Enqueue(image, "jpg", "Plot1", "dot plot")).Split('\n');

            Assert.Equal(2, _Result.ErrorCode);
            // Splitting on LF gives the two frames plus an empty piece after the last LF.
            Assert.Equal(3, frames.Length);
            string first = FrameText(frames[0] + "\n", '1', '\u0017');
            // With STX, the number, ETB, the checksum and CR LF, the first frame is 64000
            // characters long.
            Assert.Equal(63993, first.Length);
            string text = first + FrameText(frames[1] + "\n", '2', '\u0003');
            Assert.Contains("\rM|1|^^^Plot1^^^|" + Convert.ToBase64String(image) + "|", text);
            Assert.EndsWith("\rL|1|N\r", text);
        }

        [Fact]
        public void AstmFrameRefusedWithNakIsSentAgainSixTimesAtMost()
        {
            string[] frames = Exchange(LISTYPE.ASTM_TCP, "A-NAK", AnswerAstm(NAK, NAK, ACK)).Split('\n');

            Assert.Equal(2, _Result.ErrorCode);
            // Two NAKs and an ACK make the same frame arrive three times. It is still logged as
            // accepted (status 0).
            Assert.Equal(new[] { frames[0], frames[0], frames[0], "" }, frames);
            Assert.Equal(0, InfoOf("A-NAK").Single().Status);

            // The field is reset so the second exchange's outcome is not confused with the
            // first's.
            _Result = null;
            // The sender sends the frame once and retries it six times, which uses up all seven
            // NAKs. It then gives up without sending EOT.
            Exchange(LISTYPE.ASTM_TCP, "A-NAK7", AnswerAstm(Enumerable.Repeat(NAK, 7).ToArray()));

            Assert.Equal(0, _Result.ErrorCode);
            Assert.Equal(1, InfoOf("A-NAK7").Single().Status);
            LogErrorRecord error = ErrorsOf("A-NAK7").Single();
            Assert.Equal("Stream is closed or an unknown I/O error occurred", error.Description);
            Assert.Equal("Please check the communication status", error.Details);
        }

        [Theory]
        [InlineData(LISTYPE.ASTM_TCP)]
        [InlineData(LISTYPE.HL7)]
        public void NumericResultsAreSentWithAPointUnderACommaDecimalCulture(LISTYPE type)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma. The sent numbers must still use a point, and
            // this is checked for both Enqueue forms.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string received;
            try
            {
                received = Exchange(type, "DEC-" + type, type == LISTYPE.HL7 ? AnswerHl7("MSA|AA|{0}\r") : AnswerAstm(ACK), enqueue: lis =>
                {
                    lis.Enqueue(42.5, "CD3", "%", "CD3 percent");
                    lis.Enqueue(new List<Tuple<string, double, string, string>> { Tuple.Create("CD4", 0.25, "%", "CD4 percent") });
                });
            }
            finally
            {
                // The culture is restored even when the exchange fails, so later tests run under
                // their usual culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Contains("|42.5|%|", received);
            Assert.Contains("|0.25|%|", received);
        }

        [Fact]
        public void ClearedLogHoldsNoMessagesSegmentsOrErrors()
        {
            // Records are written straight into the log without any export. They are found by
            // "DEL", the second argument here and the last one to LogError.
            LISLog.LogMessage("C-DEL", "DEL", 1, LISLog.GetCurrentTime(), 0);
            LISLog.LogSegment("C-DEL", "CD3", "", "NM");
            LISLog.LogError("C-DEL", "timeout", "no answer", "H|\\^&|", LISLog.GetCurrentTime(), "DEL");
            Assert.Equal("CD3", InfoOf("DEL").Single().Liscode);
            Assert.Equal("no answer", ErrorsOf("DEL").Single().Details);

            // A single DeleteLog must clear both the info and the error records.
            LISLog.DeleteLog();

            Assert.Empty(InfoOf("DEL"));
            Assert.Empty(ErrorsOf("DEL"));
        }

        [Theory]
        [InlineData(LISTYPE.ASTM_TCP, "Please check the network and IP settings", "H|\\^&|")]
        [InlineData(LISTYPE.HL7, "Please check the network settings", "MSH|^~\\&#|")]
        public void LinkThatCannotConnectReportsInactiveAndLogsTheMessage(LISTYPE type, string details, string message)
        {
            Configuration configuration;
            // The peer is disposed before the export, so its listener is stopped and the
            // connection attempt fails.
            using (var peer = new Peer())
                configuration = peer.Configuration(type);
            Export(configuration, "DOWN-" + type);

            Assert.Null(_Result);
            // No result is raised. The link handler reports Inactive instead.
            Assert.Equal(LISLinkStatus.Inactive, _Link.LinkStatus);
            LogErrorRecord error = ErrorsOf("DOWN-" + type).Single();
            Assert.Equal("Stream is closed or an unknown I/O error occurred", error.Description);
            Assert.Equal(details, error.Details);
            // The error record keeps the unsent message, which starts with the ASTM header record
            // or the HL7 MSH segment.
            Assert.StartsWith(message, error.Messagetext);
        }
    }
}
