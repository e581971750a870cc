/*
 * Exercises OnlineActivation against a local HTTP listener that answers every request with one
 * fixed status and body, and against a port where nothing listens. The private server class
 * records each request path, FreePort supplies its port, and the Activate helper subscribes to the
 * three activation events before calling Activate. Each test can then check the returned pair, the
 * order in which the events fired and the LicenseException passed to ErrorOccurred.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SELRODEX.License.Activation;
using SELRODEX.License.Licensing;
using Xunit;

namespace SELRODEX.License.Activation.Tests
{
    public class OnlineActivationTests
    {
        /// <summary>
        /// A licence server on 127.0.0.1 that refuses every request with the given status and body.
        /// </summary>
        private sealed class RefusingServer : IDisposable
        {
            /// <summary>
            /// Dispose closes this listener, which makes the worker thread's pending GetContext
            /// call throw; the empty catch then ends the loop.
            /// </summary>
            private readonly HttpListener _Listener = new HttpListener();
            /// <summary>
            /// Absolute paths of all requests received, in arrival order; the worker thread adds to
            /// it and the test thread reads it afterwards.
            /// </summary>
            public readonly List<string> Paths = new List<string>();

            public RefusingServer(HttpStatusCode status, string body)
            {
                this.Address = "http://127.0.0.1:" + FreePort() + "/";
                this._Listener.Prefixes.Add(this.Address);
                this._Listener.Start();
                // The loop runs on its own background thread so the constructor returns at once,
                // and a thread still blocked in GetContext cannot keep the test process alive.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var context = this._Listener.GetContext();
                            // Locked because the add happens on the worker thread while the test
                            // thread may enumerate the list.
                            lock (this.Paths) { this.Paths.Add(context.Request.Url.AbsolutePath); }
                            var bytes = Encoding.UTF8.GetBytes(body);
                            context.Response.StatusCode = (int)status;
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            // Closing the response sends it; without this the client would keep
                            // waiting for the reply.
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public string Address { get; private set; }

            public void Dispose()
            {
                this._Listener.Close();
            }
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the operating system pick an unused loopback port. The probe
            // is stopped at once so the number can be reused, either by a server or as an address
            // where nothing listens.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static Tuple<Tuple<string, string>, List<string>, LicenseException> Activate(string address)
        {
            // The handlers append to this list in the order the events fire, and the error handler
            // keeps the exception it was given.
            var events = new List<string>();
            LicenseException error = null;
            var activation = new OnlineActivation();
            activation.ActivationStarted += (s, e) => events.Add("started");
            activation.ErrorOccurred += (s, e) => { events.Add("error"); error = e.Exception; };
            activation.ActivationEnded += (s, e) => events.Add("ended");
            var result = activation.Activate(new ActivationInformation
            {
                SentinelVendorCode = "vendor",
                ActivationServerAddress = address,
                ProductKey = " key-1 ",
            });
            // Item1 is the pair returned by Activate, Item2 the event order, and Item3 the
            // reported exception, or null if ErrorOccurred never fired.
            return Tuple.Create(result, events, error);
        }

        [Fact]
        public void ActivationRefusedByTheServerIsReportedThroughErrorOccurred()
        {
            using (var server = new RefusingServer(HttpStatusCode.Forbidden, "refused"))
            {
                var outcome = Activate(server.Address);

                // A refused activation returns a pair of empty strings instead of throwing, and
                // the failure surfaces only through the error event between started and ended.
                Assert.Equal(Tuple.Create(string.Empty, string.Empty), outcome.Item1);
                Assert.Equal(new[] { "started", "error", "ended" }, outcome.Item2);
                var message = Assert.Single(outcome.Item3.Messages);
                Assert.Equal(LicenseResultCode.CannotAccessActivationServer, message.ErrorCode);
                Assert.Equal(SELRODEX.License.Licensing.Properties.Resources.EmsClient_Msg_FailedToAccessActivationServer, message.Message);
                Assert.Contains("refused", outcome.Item3.DiagnoticsLog);
                // Exactly one request, to the login path, shows that activation stops after the
                // refused login.
                Assert.Equal(new[] { "/ems/v21/ws/loginByProductKey.ws" }, server.Paths);
            }
        }

        [Fact]
        public void FailedLoginsGiveTheMessageOfTheirCause()
        {
            using (var server = new RefusingServer(HttpStatusCode.BadRequest, string.Empty))
            {
                // A 400 reply with an empty body is reported as an invalid product key.
                var message = Activate(server.Address).Item3.Messages[0];
                Assert.Equal(SELRODEX.License.Licensing.Properties.Resources.EmsClient_Msg_InvalidProductKey, message.Message);
            }

            // Status 200 with a body that is not a login result fails parsing, and that is
            // reported as an access failure with a fixed diagnostics text.
            using (var server = new RefusingServer(HttpStatusCode.OK, "<html><body>Service unavailable</body></html>"))
            {
                var error = Activate(server.Address).Item3;
                Assert.Equal(SELRODEX.License.Licensing.Properties.Resources.EmsClient_Msg_FailedToAccessActivationServer, error.Messages[0].Message);
                Assert.Equal("Parse login result error", error.DiagnoticsLog);
            }

            // The number from FreePort has no listener behind it, so the request fails at the
            // network level and gets a different resource message than an HTTP refusal.
            var unreachable = Activate("http://127.0.0.1:" + FreePort()).Item3;
            Assert.Equal(SELRODEX.License.Licensing.Properties.Resources.ActivationServer_ErrorMsg_CannotAccess, unreachable.Messages[0].Message);
            Assert.StartsWith("Network exception: ", unreachable.DiagnoticsLog);
        }
    }
}
