/*
 * Runs a background thread that sends a PUT heartbeat to the license server once a minute with the
 * session token, and reports the resulting status and due time through a callback. Start creates
 * the thread unless one already exists. Stop sets a shared event that the thread's wait observes,
 * so the loop ends at its next wake-up. Brief connection failures are tolerated and reported only
 * after three in a row; any status other than Online or a connection failure is reported once and
 * ends the loop. On exit the thread clears its own reference under the lock, so a later Start can
 * create a new one.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

using SELRODEX.License.NlccClient.ApiClient.Models;
using SELRODEX.License.NlccClient.ApiClient.Utils;

namespace SELRODEX.License.NlccClient.ApiClient.Dashboard
{
    internal class HeartbeatExecutor
    {
        private const int _HeartbeatIntervalMilliseconds = 60 * 1000; // 1 minute
        /// <summary>
        /// Number of consecutive connection failures that are reported and stop the loop; shorter
        /// runs stay silent.
        /// </summary>
        private const int _MaxFailureTimes = 3;

        private readonly object _SyncLock = new object();
        /// <summary>
        /// Set by Stop and waited on between heartbeats; it is manual-reset, so it stays signalled
        /// until Start clears it.
        /// </summary>
        private readonly ManualResetEvent _ThreadStopEvent = new ManualResetEvent(false);
        private readonly Action<LicenseStatus, DateTime?> _OnLicenseInfoUpdatedCallback;
        private readonly Uri _ApiBaseUri;
        private readonly string _SessionId;

        /// <summary>
        /// Non-null while a heartbeat thread exists; guarded by _SyncLock in both Start and the
        /// thread's exit.
        /// </summary>
        private Thread _CheckThread = null;

        public HeartbeatExecutor(Action<LicenseStatus, DateTime?> onLicenseInfoUpdatedCallback, Uri apiBaseUri, string sessionId)
        {
            this._OnLicenseInfoUpdatedCallback = onLicenseInfoUpdatedCallback;
            this._ApiBaseUri = apiBaseUri;
            this._SessionId = sessionId;
        }

        public void Start()
        {
            // Clearing the stop signal first lets a stopped executor be started again; without it
            // the new thread's first wait would return at once and no heartbeat would ever be
            // sent.
            this._ThreadStopEvent.Reset();
            lock (this._SyncLock)
            {
                if (this._CheckThread != null) return;
                this._CheckThread = new Thread(this.HeartbeatProc) { IsBackground = true, };
                this._CheckThread.Start();
            }
        }

        public void Stop()
        {
            this._ThreadStopEvent.Set();
        }

        private void HeartbeatProc(object data)
        {
            int failedTimes = 0;
            DateTime? licenseDueDateTime;

            // WaitOne returns false on timeout, so each pass first waits one full interval before
            // sending. It returns true as soon as Stop sets the event, which ends the loop.
            while (!this._ThreadStopEvent.WaitOne(_HeartbeatIntervalMilliseconds))
            {
                bool stop = false;
                bool notifyStatus = true;
                LicenseStatus status = this.PulseHeartbeat(out licenseDueDateTime);
                switch (status)
                {
                    case LicenseStatus.Online:
                        failedTimes = 0;
                        break;
                    case LicenseStatus.CannotConnectToServer:
                        // Example with the limit of 3: the first and second failures in a row are
                        // not reported, and the third sets stop and is reported. An Online result
                        // in between resets the count to zero.
                        if ((stop = ++failedTimes >= _MaxFailureTimes))
                        {
                            notifyStatus = true;
                        }
                        else
                        {
                            notifyStatus = false;
                        }
                        break;
                    // Any other status, such as Timeout, KickedOff or Expired, is reported once
                    // and ends the thread.
                    default:
                        stop = true;
                        break;
                }
                if (notifyStatus) this._OnLicenseInfoUpdatedCallback(status, licenseDueDateTime);
                if (stop) break;
            }

            // Taking the same lock that Start checks means a later Start either sees the old
            // thread or creates a fresh one.
            lock (this._SyncLock)
            {
                this._CheckThread = null;
            }
        }

        /// <summary>
        /// Sends one heartbeat and maps the outcome to a status. dueDateTime defaults to four
        /// minutes from now and is replaced by the first license's due time, already converted to
        /// local time, when the server returns any licenses.
        /// </summary>
        private LicenseStatus PulseHeartbeat(out DateTime? dueDateTime)
        {
            dueDateTime = DateTime.Now.AddMinutes(4);
            LicenseStatus status = LicenseStatus.CannotConnectToServer;
            try
            {
                HttpClient client = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, UriHelper.BuildHttpUrl(this._ApiBaseUri, Constants.HeartbeatApiUri));
                request.Headers.Add(Constants.HttpNlccAccessTokenHeader, this._SessionId);
                request.Headers.Accept.Add(Constants.AcceptJsonHeader);

                // .Result blocks this background thread until the response arrives.
                HttpResponseMessage returnMessage = client.SendAsync(request).Result;
                if (returnMessage.StatusCode == HttpStatusCode.OK)
                {
                    // The JSON body is parsed only for 200 OK; the status then comes from the
                    // body's own code.
                    var result = returnMessage.Content.ReadAsAsync<HeartbeatResponse>().Result;
                    if (result != null)
                    {
                        if (result.Licenses != null)
                        {
                            foreach (var license in result.Licenses)
                            {
                                license.ConvertDueDateTimeFormUtcToLocal();
                            }
                            if (result.Licenses.Any())
                            {
                                dueDateTime = result.Licenses.ElementAt(0).DueDateTime;
                            }
                        }
                        status = result.Status();
                    }
                }
                else if (returnMessage.StatusCode == HttpStatusCode.InternalServerError)
                {
                    // A server error reply is reported as Online, so it neither counts as a
                    // failure nor stops the loop.
                    status = LicenseStatus.Online;
                }
                else if (returnMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Unauthorized maps to Timeout, which ends the loop. Any other HTTP status
                    // keeps CannotConnectToServer and counts as a failure.
                    status = LicenseStatus.Timeout;
                }
            }
            catch (HttpRequestException) // cann't connect to license server
            {
                status = LicenseStatus.CannotConnectToServer;
            }
            catch (Exception) // unknown exception
            {
                status = LicenseStatus.CannotConnectToServer;
            }
            return status;
        }
    }
}
