/*
 * Checks the license manager admin layer without a running license manager. Three admin entry
 * points must turn the not-found status into a LicenseException, invalid settings must fail first
 * with ArgumentException, and a status without a table entry must convert to an unknown-status
 * exception. The remaining tests compose access restrictions and session ids into request XML and
 * parse restriction and session lists back from answer XML, including malformed and unusual
 * entries.
 */
using System;
using System.Collections.Generic;
using SELRODEX.License.Admin;
using SELRODEX.License.Admin.Internal;
using SELRODEX.License.Licensing;
using Xunit;

namespace SELRODEX.License.Admin.Tests
{
    public class LicenseManagerAdminTests
    {
        /// <summary>
        /// Valid settings for the local host on the default port; the first test depends on no
        /// license manager answering there.
        /// </summary>
        private static SentinelLmsConfig Config()
        {
            return new SentinelLmsConfig
            {
                VendorCode = "vendor-code",
                VendorId = 37515,
                HostName = SentinelLmsConfig.LocalHostName,
                Port = SentinelLmsConfig.DefaultPort,
                Password = SentinelLmsConfig.DefaulPassword,
            };
        }

        [Fact]
        public void RefusingLicenseManagerComesBackAsLicenseException()
        {
            var exceptions = new List<LicenseException>
            {
                Assert.Throws<LicenseException>(() => new AccessRestrictionAdmin(Config())),
                Assert.Throws<LicenseException>(() => new WorkstationSessionAdmin(Config())),
            };
            string reply = string.Empty;
            // AddAndScanRemoteServer is static and takes its reply by reference; it is expected to
            // fail the same way as the two constructors.
            exceptions.Add(Assert.Throws<LicenseException>(() => ServerAddressAdmin.AddAndScanRemoteServer("srv1", ref reply)));

            foreach (var exception in exceptions)
            {
                var message = Assert.Single(exception.Messages);
                Assert.Equal(LicenseMessageType.Alert, message.MessageType);
                Assert.Equal(HaspCommonMessages.License_Admin_Error, message.ErrorCode);
                Assert.Equal("License manager not found.", message.Message);
                // Only the start of the diagnostics is fixed, so further detail may follow the
                // status name and its description.
                Assert.StartsWith("AdminStatus: \"API_STATUS_LM_NOT_FOUND\", LDK Description: \"The specified License Manager could not be found.\"", exception.DiagnoticsLog);
            }

            // A failed add leaves no remote server in the list.
            Assert.Empty(ServerAddressAdmin.GetRemoteServers());
        }

        [Fact]
        public void InvalidConfigIsRejectedBeforeConnecting()
        {
            var config = Config();
            // A vendor id of 0 is enough for both constructors to reject the settings with
            // ArgumentException, not with the LicenseException that a failed connection gives.
            config.VendorId = 0;
            Assert.Throws<ArgumentException>(() => new AccessRestrictionAdmin(config));
            Assert.Throws<ArgumentException>(() => new WorkstationSessionAdmin(config));
        }

        [Fact]
        public void StatusWithoutTableEntryIsReportedAsUnknown()
        {
            // NoApiDylib has no entry in the converter's table, so the result is a Terminal
            // message whose diagnostics names the status.
            var exception = AdminStatus2LicenseExceptionConverter.ToException(SafeNet.Sentinel.AdminStatus.NoApiDylib);
            Assert.Equal(LicenseMessageType.Terminal, exception.Messages[0].MessageType);
            Assert.Equal("Unknown status.", exception.Messages[0].Message);
            Assert.Equal("The status: NoApiDylib is not implemented. This may be caused by the LMS updates.", exception.DiagnoticsLog);
        }

        [Fact]
        public void RestrictionsAreWrittenAsRequestAndReadBackFromAnswer()
        {
            var restrictions = new List<AccessRestriction>
            {
                new AccessRestriction { ComputerNameOrAddress = " 192.168.1.5 ", IsAllowed = true },
                new AccessRestriction { ComputerNameOrAddress = "lab&pc", IsAllowed = false },
                AccessRestriction.CreateAllRestriction(false),
            };

            // Each restriction becomes one element followed by a newline: IsAllowed picks allow or
            // deny, the address is trimmed, the ampersand is escaped, and
            // CreateAllRestriction(false) writes deny=all.
            string composed = XmlComposer.ComposeXmlFrom(restrictions);
            Assert.Equal(
                "<access_restriction>allow=192.168.1.5</access_restriction>" + Environment.NewLine +
                "<access_restriction>deny=lab&amp;pc</access_restriction>" + Environment.NewLine +
                "<access_restriction>deny=all</access_restriction>" + Environment.NewLine,
                composed);

            // Parsing the composed text plus three extra entries shows the reading rules: the
            // unknown word block is dropped, a value with a second equals sign is dropped, and
            // spaces around a capitalised Allow are tolerated.
            var parsed = XmlParse2Restrictions.Parse("<admin><config>" + composed +
                "<access_restriction>block=pc9</access_restriction>" +
                "<access_restriction>allow=a=b</access_restriction>" +
                "<access_restriction> Allow =pc7</access_restriction>" +
                "</config></admin>");
            // The result keeps document order and the unescaped ampersand: the three composed
            // entries, then pc7 as the only extra entry that survives.
            Assert.Equal(new[] { "allow=192.168.1.5", "deny=lab&pc", "deny=all", "allow=pc7" }, parsed.ConvertAll(r => r.ToString()));

            // Unclosed XML yields an empty list instead of an exception.
            Assert.Empty(XmlParse2Restrictions.Parse("<admin><config><access_restriction>allow=pc1"));
        }

        [Fact]
        public void SessionsAreReadFromAnswerAndWrittenAsDeleteRequest()
        {
            // The second session holds only an escaped id and a disable_disconnect flag, so it
            // shows the defaults for absent fields.
            var sessions = XmlParse2Sessions.Parse(
                "<admin_response>" +
                "<session><sessionid>17</sessionid><vendorid>37515</vendorid><haspid>123456</haspid><productid>1</productid>" +
                "<productname>Analysis</productname><featureid>10</featureid><featurename>Core</featurename><client>10.0.0.2</client>" +
                "<machine>LAB-PC</machine><user>anna</user><processid>4242</processid><logintime>Mon 10:00</logintime>" +
                "<remainingtimetext>Unlimited</remainingtimetext></session>" +
                "<session><sessionid>18&lt;</sessionid><disable_disconnect>1</disable_disconnect></session>" +
                "</admin_response>");

            Assert.Equal(2, sessions.Count);
            Assert.Equal("17", sessions[0].SessionId);
            Assert.Equal("Analysis", sessions[0].ProductDescription);
            Assert.Equal("Core", sessions[0].FeatureDescription);
            Assert.Equal("10.0.0.2", sessions[0].WorkstationLocation);
            Assert.Equal("LAB-PC", sessions[0].WorkstationMachineName);
            Assert.Equal("anna", sessions[0].WorkstationUsername);
            Assert.Equal("4242", sessions[0].WorkstationLicenseUsingProcessId);
            Assert.Equal("Unlimited", sessions[0].WorkstationRemainingTime);
            // Without disable_disconnect a session can be disconnected; a value of 1 turns that
            // off.
            Assert.True(sessions[0].CanbeDisconnect);
            Assert.False(sessions[1].CanbeDisconnect);
            // An absent haspid reads as an empty string, not null.
            Assert.Equal(string.Empty, sessions[1].HaspId);

            // The delete request carries only the session ids, one element per line, and the
            // escaped character comes back escaped.
            Assert.Equal(
                "<sessionid>17</sessionid>" + Environment.NewLine + "<sessionid>18&lt;</sessionid>" + Environment.NewLine,
                XmlComposer.ComposeXmlFrom(sessions));
        }
    }
}
