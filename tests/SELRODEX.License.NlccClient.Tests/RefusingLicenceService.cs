// Test stand-in for the online licence service: an HTTP listener on 127.0.0.1 that refuses
// every request with the answer it was given, and records what it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SELRODEX.License.NlccClient.Tests
{
    /// <summary>
    /// Serves HTTP on a free loopback port under the /nlcc/ path, answering each request with the
    /// status and JSON text given to the constructor. The constructor starts the listener before a
    /// background thread starts taking requests one at a time. Each request's method, path, Accept
    /// header and body are added to Requests under a lock on that list before the reply is written,
    /// so a reader holding the same lock sees every answered request. Dispose closes the listener,
    /// which ends the serving thread.
    /// </summary>
    internal sealed class RefusingLicenceService : IDisposable
    {
        internal sealed class Received
        {
            public string Method;
            public string Path;
            public string Accept;
            public string Body;
        }

        private readonly HttpListener _Listener = new HttpListener();
        private readonly int _HttpStatus;
        private readonly string _Answer;
        private readonly Thread _Thread;

        public List<Received> Requests { get; } = new List<Received>();

        public string BaseUrl { get; }

        public RefusingLicenceService(int httpStatus, string answer)
        {
            _HttpStatus = httpStatus;
            _Answer = answer;
            // HttpListener prefixes must end with a slash, so the base URL ends with "/nlcc/".
            BaseUrl = "http://127.0.0.1:" + FreePort() + "/nlcc/";
            _Listener.Prefixes.Add(BaseUrl);
            _Listener.Start();
            _Thread = new Thread(Serve) { IsBackground = true };
            _Thread.Start();
        }

        /// <summary>
        /// Binding port 0 makes the OS pick an unused port, which is read back and then released
        /// for the HttpListener to claim.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request arrives; once Dispose closes the listener it
                // throws, and returning here ends the thread.
                try { context = _Listener.GetContext(); }
                catch (Exception) { return; }

                // The body is decoded as UTF-8 whatever charset the request declares, and it is
                // read in full before any reply is sent.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    lock (Requests)
                    {
                        Requests.Add(new Received
                        {
                            Method = context.Request.HttpMethod,
                            Path = context.Request.Url.AbsolutePath,
                            Accept = context.Request.Headers["Accept"],
                            Body = reader.ReadToEnd(),
                        });
                    }
                }

                // The content length is the UTF-8 byte count, not the character count: an answer
                // of "é" is one character but two bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(_Answer);
                context.Response.StatusCode = _HttpStatus;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }
    }
}
