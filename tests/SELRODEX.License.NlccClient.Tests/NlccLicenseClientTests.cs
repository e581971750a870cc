/*
 * Tests the online licence client against RefusingLicenceService, which is given an HTTP status
 * and body and lists the requests it received. Refusal builds a login reply with no session, so
 * every login ends not logged in. The tests check how each refusal code, HTTP error or absent
 * listener becomes a LicenseStatus, what the login request carries, and which bad URLs or accounts
 * are rejected before any request is sent.
 */
using System;
using Newtonsoft.Json.Linq;
using SELRODEX.Web.Common.Security;
using Xunit;

namespace SELRODEX.License.NlccClient.Tests
{
    public class NlccLicenseClientTests
    {
        /// <summary>
        /// SessionId is null in every reply, so no login can succeed; licenses is JSON text
        /// inserted as is and defaults to the literal null.
        /// </summary>
        private static string Refusal(int statusCode, string licenses = "null", int seats = 0)
        {
            return "{\"SessionId\":null,\"StatusCode\":" + statusCode + ",\"StatusDescription\":\"refused\",\"Licenses\":" + licenses
                + ",\"SeatsCount\":" + seats + "}";
        }

        /// <summary>
        /// Logs in without forcing, requires the client to end not logged in, and returns the
        /// resulting information.
        /// </summary>
        private static LicenseInformation LoginTo(string baseUrl, string user = "analyst", string password = "secret")
        {
            INlccLicenseClient client = LibFactory.CreateNlccClient();
            client.Login(baseUrl, user, password, false, new[] { 1000 });
            Assert.False(client.IsLoggedIn);
            return client.LicenseInfo;
        }

        [Fact]
        public void LoginRefusedByTheServiceIsReportedAndLogoutResetsIt()
        {
            using (var service = new RefusingLicenceService(200, Refusal(101)))
            {
                INlccLicenseClient client = LibFactory.CreateNlccClient();
                // The fourth argument appears in the request body as ForceLogin.
                client.Login(service.BaseUrl, "analyst", "secret", true, new[] { 1000 });

                LicenseInformation info = client.LicenseInfo;
                // Code 101 maps to NoKaluzaLicensePermission, and the due date stays at
                // DateTime.MinValue because the reply lists no licences.
                Assert.Equal(LicenseStatus.NoKaluzaLicensePermission, info.Status);
                Assert.False(client.IsLoggedIn);
                Assert.Null(info.SessionId);
                Assert.Equal(DateTime.MinValue, info.KaluzaAnalysisLicenseDueDateTime);

                var request = Assert.Single(service.Requests);
                Assert.Equal("POST", request.Method);
                Assert.Equal("/nlcc/api/license/login", request.Path);
                Assert.Contains("application/json", request.Accept);
                JObject body = JObject.Parse(request.Body);
                Assert.Equal(new[] { 1000 }, body["FeatureIds"].ToObject<int[]>());
                Assert.True((bool)body["ForceLogin"]);
                // The password never appears as plain text in the body.
                Assert.DoesNotContain("secret", request.Body);
                // ClientId is a GUID in N format, and a key built from it decrypts Credential to
                // the user name and password joined by a U+0004 character.
                using (var key = new EncryptionDynamicKey(Guid.ParseExact((string)body["ClientId"], "N")))
                {
                    Assert.Equal("analyst\u0004secret", key.Decrypt((string)body["Credential"]));
                }

                // Without a session nothing is sent to the service; the information is reset.
                client.Logout();
                Assert.Equal(LicenseStatus.NotLoggedIn, client.LicenseInfo.Status);
                Assert.Single(service.Requests);
            }
        }

        /// <summary>
        /// Codes 100 to 104 each map to their own status; codes outside that range, here 0 and 7,
        /// fall back to ImplemenationErrorInClientOrServer.
        /// </summary>
        [Theory]
        [InlineData(100, LicenseStatus.InvalidAccount)]
        [InlineData(102, LicenseStatus.NoEmptySeat)]
        [InlineData(103, LicenseStatus.NotSupportedFeatureId)]
        [InlineData(104, LicenseStatus.HasLoggedInFromAnother)]
        [InlineData(0, LicenseStatus.ImplemenationErrorInClientOrServer)]
        [InlineData(7, LicenseStatus.ImplemenationErrorInClientOrServer)]
        public void EachRefusalCodeOfTheServiceIsReportedAsItsStatus(int statusCode, LicenseStatus expected)
        {
            using (var service = new RefusingLicenceService(200, Refusal(statusCode)))
            {
                Assert.Equal(expected, LoginTo(service.BaseUrl).Status);
            }
        }

        [Fact]
        public void RefusalListingLicencesReportsTheFirstDueDateAsLocalTimeAndTheSeats()
        {
            // Only the first listed entry, which is also feature 1000, supplies the reported due
            // date, converted from UTC to local time; the second entry's later date is ignored.
            string licenses = "[{\"FeatureId\":1000,\"DueDateTime\":\"2031-03-04T05:06:07Z\"},{\"FeatureId\":1001,\"DueDateTime\":\"2040-01-01T00:00:00Z\"}]";
            using (var service = new RefusingLicenceService(200, Refusal(102, licenses, 5)))
            {
                LicenseInformation info = LoginTo(service.BaseUrl);

                Assert.Equal(LicenseStatus.NoEmptySeat, info.Status);
                // SeatsCount is copied from the reply even though the login was refused.
                Assert.Equal(5, info.SeatsCount);
                var dueUtc = new DateTime(2031, 3, 4, 5, 6, 7, DateTimeKind.Utc);
                Assert.Equal(TimeZoneInfo.ConvertTimeFromUtc(dueUtc, TimeZoneInfo.Local), info.KaluzaAnalysisLicenseDueDateTime);
            }
        }

        [Theory]
        [InlineData(" ", "analyst", "secret", LicenseStatus.InvalidNlccSrvUrl)]
        [InlineData("ftp://127.0.0.1/nlcc/", "analyst", "secret", LicenseStatus.InvalidNlccSrvUrl)]
        [InlineData(null, " ", "secret", LicenseStatus.InvalidAccount)]
        [InlineData(null, "analyst", "", LicenseStatus.InvalidAccount)]
        public void BadUrlOrAccountIsReportedWithoutAskingTheService(string baseUrl, string user, string password, LicenseStatus expected)
        {
            using (var service = new RefusingLicenceService(200, Refusal(100)))
            {
                Assert.Equal(expected, LoginTo(baseUrl ?? service.BaseUrl, user, password).Status);
                // None of these inputs sends a request to the service.
                Assert.Empty(service.Requests);
            }
        }

        [Fact]
        public void HttpErrorOrNoServiceListeningIsReportedAsCannotConnect()
        {
            using (var service = new RefusingLicenceService(403, "{}"))
            {
                // An HTTP 403 reply counts as a connection failure, and the single request shows
                // there is no second attempt.
                Assert.Equal(LicenseStatus.CannotConnectToServer, LoginTo(service.BaseUrl).Status);
                Assert.Single(service.Requests);
            }

            // A freshly freed port has nothing listening, which gives the same status as the HTTP
            // error.
            string nothingListening = "http://127.0.0.1:" + RefusingLicenceService.FreePort() + "/nlcc/";
            Assert.Equal(LicenseStatus.CannotConnectToServer, LoginTo(nothingListening).Status);
        }
    }
}
