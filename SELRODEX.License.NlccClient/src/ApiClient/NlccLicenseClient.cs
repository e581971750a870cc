/*
 * Implements the public license client on top of the dashboard. Login checks the address and
 * credentials, logs out of any online session, posts the request, then stores new license
 * information built from the reply, and starts the heartbeat only if the status is Online.
 * Failures are recorded as a status rather than thrown, so callers read LicenseInfo afterwards.
 * Logout stops the heartbeat, sends a logout with the stored session token while ignoring its
 * outcome, and always resets the dashboard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;

using SELRODEX.License.NlccClient.ApiClient.Dashboard;
using SELRODEX.License.NlccClient.ApiClient.Models;
using SELRODEX.License.NlccClient.ApiClient.Utils;

namespace SELRODEX.License.NlccClient.ApiClient
{
    internal class NlccLicenseClient : INlccLicenseClient
    {
        #region Properties

        private LicenseDashboard Dashboard { get; set; }

        #endregion

        #region Interface Implemented

        public NlccLicenseClient()
        {
            this.Dashboard = new LicenseDashboard();
        }

        public void Login(string nlccBaseUrl, string usernameOrEmail, string password, bool forceLogin, IEnumerable<int> featureIds)
        {
            // Only the http or https prefix is checked here; a malformed address past the prefix
            // makes LoginCore return null.
            if (!UriHelper.IsValidHttpBaseUrl(nlccBaseUrl))
            {
                // Replaces the stored info as a whole, so the session id and due time are cleared;
                // the address and any heartbeat are left as they were.
                this.Dashboard.UpdateLicenseInfo(new LicenseInformation() { Status = LicenseStatus.InvalidNlccSrvUrl });
                return;
            }

            if (string.IsNullOrWhiteSpace(usernameOrEmail) || string.IsNullOrEmpty(password))
            {
                this.Dashboard.UpdateLicenseInfo(new LicenseInformation() { Status = LicenseStatus.InvalidAccount });
                return;
            }

            var licenseInfo = this.Dashboard.GetLicenseInfo();
            // An existing online session is logged out first, which also stops its heartbeat and
            // clears the stored address.
            if (licenseInfo.Status == LicenseStatus.Online)
            {
                this.Logout();
            }

            var response = this.LoginCore(nlccBaseUrl, usernameOrEmail, password, forceLogin, featureIds);

            // login result
            if (response == null)
            {
                // A null reply covers both exceptions and any non-200 status; all of these are
                // reported as CannotConnectToServer.
                this.Dashboard.UpdateLicenseInfo(new LicenseInformation() { Status = LicenseStatus.CannotConnectToServer });
                return;
            }

            LicenseInformation newStatusInfo = new LicenseInformation()
            {
                Status = response.Status(),
                SessionId = response.SessionId,
                SeatsCount = response.SeatsCount,
            };
            // validate license and update status.
            if (response.Licenses != null && response.Licenses.Any())
            {
                // Only the first license is used; LoginCore has already converted it to local
                // time.
                newStatusInfo.KaluzaAnalysisLicenseDueDateTime = response.Licenses.ElementAt(0).DueDateTime;
            }
            else
            {
                // DateTime.MinValue is stored when the reply has no licenses.
                newStatusInfo.KaluzaAnalysisLicenseDueDateTime = DateTime.MinValue;
            }
            this.Dashboard.UpdateLicenseInfo(newStatusInfo);

            if (newStatusInfo.Status == LicenseStatus.Online)
            {
                // LoginCore stored ApiBaseUrl when it got the 200 reply, so the heartbeat gets
                // that address and the new session id.
                this.Dashboard.StartHeartbeat();
            }
        }

        public void Logout()
        {
            // The heartbeat is signalled to stop before the session is ended.
            this.Dashboard.StopHeartbeat();

            string sessionId = this.Dashboard.SessionId;
            Uri userUrl = this.Dashboard.ApiBaseUrl;
            // Without a session id or address nothing is sent, but the state is still reset below.
            if (!string.IsNullOrEmpty(sessionId) && userUrl != null)
            {
                try
                {
                    HttpClient client = new HttpClient();
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, UriHelper.BuildHttpUrl(userUrl, Constants.LogoutApiUri));
                    request.Headers.Add(Constants.HttpNlccAccessTokenHeader, sessionId);
                    request.Headers.Accept.Add(Constants.AcceptJsonHeader);

                    // Logout result is ignored!
                    HttpResponseMessage returnMessage = client.SendAsync(request).Result;
                    Trace.TraceInformation("NlccLicenseClient.Logout. OK: {0}", returnMessage);
                }
                catch (Exception)
                {
                    // ignore the exceptions.
                }
            }

            // Runs whether or not the request succeeded, leaving the client in the NotLoggedIn
            // state.
            this.Dashboard.ResetLicenseInfo();
        }

        public LicenseInformation LicenseInfo
        {
            get
            {
                return this.Dashboard.GetLicenseInfo();
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                LicenseInformation license = this.LicenseInfo;
                // Only Online counts as logged in.
                return license != null && license.Status == LicenseStatus.Online;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Posts the request as JSON and returns the parsed reply only for 200 OK; any other status
        /// leaves null. Exceptions from sending or reading also give null.
        /// </summary>
        private LoginResponse LoginCore(string nlccBaseUrl, string usernameOrEmail, string password, bool forceLogin, IEnumerable<int> featureIds)
        {
            // Null when the address can't be parsed; sending to it then throws and lands in the
            // catch.
            Uri route = UriHelper.BuildHttpUrl(nlccBaseUrl, Constants.LoginApiUri);
            LoginResponse response = null;
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(Constants.AcceptJsonHeader);

            LoginRequest request = new LoginRequest(usernameOrEmail, password, forceLogin, featureIds);
            try
            {
                HttpResponseMessage returnMessage = client.PostAsJsonAsync(route, request).Result;
                if (returnMessage.StatusCode == HttpStatusCode.OK)
                {
                    // The address is stored only after the server answered 200, so Logout and the
                    // heartbeat use an address that has responded.
                    this.Dashboard.ApiBaseUrl = new Uri(nlccBaseUrl);
                    response = returnMessage.Content.ReadAsAsync<LoginResponse>().Result;
                    if (response != null && response.Licenses != null)
                    {
                        foreach (var lic in response.Licenses)
                        {
                            // Due times are converted to local time here, before Login reads them.
                            lic.ConvertDueDateTimeFormUtcToLocal();
                        }
                    }
                }
            }
            catch (Exception) // cannot connect to server or something error. simplely return null.
            {
                response = null;
            }

            return response;
        }

        #endregion
    }
}
