/*
 * Holds the client's shared license state: the current license information, the API base address
 * and the running heartbeat. Each is kept behind its own lock, so the caller's thread and the
 * heartbeat thread can read and update it at the same time. License information is copied on the
 * way in and on the way out, so no caller shares the stored instance. StartHeartbeat passes the
 * executor the current address, the session id and the status-update method as its callback.
 * ResetLicenseInfo clears everything and stops the heartbeat.
 */
using System;

namespace SELRODEX.License.NlccClient.ApiClient.Dashboard
{
    internal class LicenseDashboard
    {
        private readonly object _SyncLockLicenseInfo = new object();
        private readonly object _SyncLockApiUrl = new object();
        private readonly object _SyncLockHeartbeat = new object();

        private LicenseInformation _LicenseInfo;
        private Uri _ApiBaseUrl;
        private HeartbeatExecutor _HeartbeatExecutor;

        public LicenseDashboard()
        {
            this.ResetLicenseInfo();
        }

        public Uri ApiBaseUrl
        {
            get
            {
                lock (this._SyncLockApiUrl) return this._ApiBaseUrl;
            }
            set
            {
                lock (this._SyncLockApiUrl) this._ApiBaseUrl = value;
            }
        }

        /// <summary>
        /// Returns a copy, so later updates from the heartbeat thread don't change what the caller
        /// holds.
        /// </summary>
        public LicenseInformation GetLicenseInfo()
        {
            lock (this._SyncLockLicenseInfo) return this._LicenseInfo.Clone();
        }

        public void ResetLicenseInfo()
        {
            lock (this._SyncLockLicenseInfo) this._LicenseInfo = new LicenseInformation();
            lock (this._SyncLockApiUrl) this._ApiBaseUrl = null;

            this.StopHeartbeat();
        }

        public void UpdateLicenseInfo(LicenseInformation newInfo)
        {
            // Replaces the stored info as a whole, including the session id, with a copy of
            // newInfo.
            lock (this._SyncLockLicenseInfo) this._LicenseInfo = newInfo.Clone();
        }

        /// <summary>
        /// Heartbeat callback: changes only the status and due time in place, and keeps the session
        /// id and seat count.
        /// </summary>
        public void UpdateLicenseInfo(LicenseStatus status, DateTime? dueDateTime)
        {
            lock (this._SyncLockLicenseInfo)
            {
                this._LicenseInfo.Status = status;
                this._LicenseInfo.KaluzaAnalysisLicenseDueDateTime = dueDateTime;
            }
        }

        public string SessionId
        {
            get
            {
                lock (this._SyncLockLicenseInfo) return this._LicenseInfo.SessionId;
            }
        }

        public void StopHeartbeat()
        {
            lock (this._SyncLockHeartbeat)
            {
                if (this._HeartbeatExecutor != null)
                {
                    this._HeartbeatExecutor.Stop();
                    this._HeartbeatExecutor = null;
                }
            }
        }

        public void StartHeartbeat()
        {
            // Both values are read under their own locks before the heartbeat lock is taken;
            // whatever they hold, including null, goes to the executor unchanged.
            Uri apiBaseUrl = this.ApiBaseUrl;
            string sessionId = this.SessionId;

            lock (this._SyncLockHeartbeat)
            {
                if (this._HeartbeatExecutor != null)
                {
                    // The old executor is only signalled to stop. Its thread ends at its next
                    // wake-up, independently of the new executor.
                    this._HeartbeatExecutor.Stop();
                }
                this._HeartbeatExecutor = new HeartbeatExecutor(this.UpdateLicenseInfo, apiBaseUrl, sessionId);
                this._HeartbeatExecutor.Start();
            }
        }
    }
}
