/*
 * Exercises FeatureLicense, LicenseFinder, the message builders and the key XML parser on a
 * machine with no protection key present. The License helper builds a licence for feature 1000
 * whose key configuration each test varies. ConnectToLicense and QueryStatus are expected to fail
 * with specific message codes and events, and parsed key statuses are checked field by field and
 * by their sort order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aladdin.HASP;
using SELRODEX.License.Licensing;
using SELRODEX.License.Licensing.HaspWrapper;
using SELRODEX.License.Licensing.Nlcc;
using SELRODEX.License.Licensing.Properties;
using Xunit;

namespace SELRODEX.License.Licensing.Tests
{
    public class FeatureLicenseTests
    {
        private const string VendorCode = "vendor-code";

        /// <summary>
        /// Only the key type and key id vary between tests; the network server address is localhost
        /// in every case.
        /// </summary>
        private static FeatureLicense License(ProtectionKeyType keyType, string haspKeyId = "")
        {
            var license = new FeatureLicense(VendorCode, 1000, "Analysis");
            license.KeyConfig.KeyType = keyType;
            license.KeyConfig.HaspKeyId = haspKeyId;
            license.KeyConfig.NetworkKeySrvAddress = "localhost";
            return license;
        }

        [Theory]
        [InlineData(ProtectionKeyType.LocalHardwareKey, nameof(Resources.HaspStatus_HaspNotFound_LocalHardwareKey))]
        [InlineData(ProtectionKeyType.NetworkConcurrentKey, nameof(Resources.HaspStatus_HaspNotFound_NetworkConcurrentKey))]
        [InlineData(ProtectionKeyType.LocalSoftwareKey, nameof(Resources.HaspStatus_HaspNotFound_LocalSoftwareKey_Common))]
        public void NoKeyMeansNotLicensedWithTheKeyTypesMessage(ProtectionKeyType keyType, string resourceName)
        {
            using (var license = License(keyType))
            {
                // No key of the given type is reachable, so the connection is expected to fail.
                var exception = Assert.Throws<LicenseException>(() => license.ConnectToLicense());

                var message = Assert.Single(exception.Messages);
                // Offset 13 from MessageBase is the code for all three key types; only the message
                // text depends on the type.
                Assert.Equal(HaspCommonMessages.MessageBase + 13, message.ErrorCode);
                Assert.Equal(LicenseMessageType.Error, message.MessageType);
                // The type's resource is formatted with an empty string, so no key details appear
                // in the text.
                Assert.Equal(string.Format(Resources.ResourceManager.GetString(resourceName), string.Empty), message.Message);
                Assert.False(exception.IsFatalError);
                // A failed connection leaves no last successful status.
                Assert.Null(license.LastSuccessStatus);
            }
        }

        [Fact]
        public void FailedQueryRaisesTheErrorEventUntilNoRetryIsAsked()
        {
            using (var license = License(ProtectionKeyType.LocalHardwareKey))
            {
                var raised = new List<LicenseErrorEventArgs>();
                license.QueryStatusErrorOccured += (sender, e) =>
                {
                    Assert.Same(license, sender);
                    raised.Add(e);
                    // Retry is true for the first raise and false for the second, so the failing
                    // query stops after two raises.
                    e.Retry = raised.Count < 2;
                };
                Assert.Throws<LicenseException>(() => license.ConnectToLicense());

                // QueryStatus returns null instead of throwing when the query fails.
                Assert.Null(license.QueryStatus());
                Assert.Equal(2, raised.Count);
                Assert.All(raised, e => Assert.Equal(HaspCommonMessages.MessageBase + 13, e.Exception.Messages[0].ErrorCode));

                // With raising turned off the query still fails, but the handler is not called
                // again.
                Assert.Null(license.QueryStatus(allowRaiseQueryStatusErrorOccured: false));
                Assert.Equal(2, raised.Count);
            }
        }

        [Fact]
        public void LicenseFinderFindsNoLocalKeyAndNeedsTheVendorCode()
        {
            // VendorCode is static, so the value set here stays in place for any later code in the
            // same process.
            LicenseFinder.VendorCode = null;
            // Without a vendor code the search throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => LicenseFinder.FindLocalMostUsableKeyCfg(1000));

            LicenseFinder.VendorCode = VendorCode;
            // With a vendor code but no key, each of the three lookups returns null.
            Assert.Null(LicenseFinder.FindLocalMostUsableKeyCfg(1000));
            Assert.Null(LicenseFinder.FindLocalMostUsableTrailKeyCfg(1000));
            Assert.Null(LicenseFinder.FindLocalKey(1000, "12345"));
        }

        [Fact]
        public void MessagesCarryKeyInformationAndUnmappedStatusesFallBackToUnknown()
        {
            // The status, key type, serial number and licence type are passed in; the last
            // argument is empty.
            var keyInfo = new KeyErrorInfo(HaspStatus.FeatureExpired, ProtectionKeyType.LocalHardwareKey, "12345", "Perpetual", string.Empty);
            var expired = LicenseMessageBuilder.BuildLicenseMessage(keyInfo);
            Assert.Equal(HaspCommonMessages.MessageBase + 9, expired.ErrorCode);
            Assert.Equal(string.Format(Resources.HaspStatus_FeatureExpired, keyInfo.KeyInformation), expired.Message);
            // KeyInformation is two labelled lines, serial number then licence type, each ending
            // in a newline; the empty last argument adds nothing.
            Assert.Equal(Resources.Hasp_SerialNumber + "12345" + Environment.NewLine + Resources.Hasp_LicenseType + "Perpetual" + Environment.NewLine,
                keyInfo.KeyInformation);

            var unknown = LicenseMessageBuilder.BuildLicenseMessage(
                new KeyErrorInfo(HaspStatus.AlreadyLoggedOut, ProtectionKeyType.TrialKey, string.Empty, string.Empty, string.Empty));
            // AlreadyLoggedOut has no message of its own, so it maps to offset 30 and the
            // unknown-error text, which names the status, the key type's description and the empty
            // key information.
            Assert.Equal(HaspCommonMessages.MessageBase + 30, unknown.ErrorCode);
            Assert.Equal(string.Format(Resources.HaspStatus_UnknownError, "AlreadyLoggedOut", ProtectionKeyTypeDescription.GetDescription(ProtectionKeyType.TrialKey), string.Empty),
                unknown.Message);

            var exception = new LicenseException(new[] { expired, unknown });
            // MessageBoxMessage formats Common_ErrorCode once per message, in order, with the
            // message plus a newline and its code, and joins the results with nothing between
            // them.
            Assert.Equal(
                string.Format(Resources.Common_ErrorCode, expired.Message + Environment.NewLine, expired.ErrorCode) +
                string.Format(Resources.Common_ErrorCode, unknown.Message + Environment.NewLine, unknown.ErrorCode),
                exception.MessageBoxMessage);
        }

        [Fact]
        public void OnlineAccountWithoutAValidServerIsNotLicensed()
        {
            using (var license = License(ProtectionKeyType.NlccAccountKey))
            {
                // A value that is not a server address makes the online account login fail before
                // the licence can be used.
                license.KeyConfig.NlccServerUrl = "not a server address";
                license.KeyConfig.NlccAccountNameOrEmail = "user";
                license.KeyConfig.NlccAccountPassword = "password";

                var exception = Assert.Throws<LicenseException>(() => license.ConnectToLicense());

                // Besides its single message, the exception marks the online account login as
                // failed and carries the specific status.
                Assert.True(exception.IsNlccKeyLoggedInFailed);
                Assert.Equal(NlccLicenseStatusCode.InvalidNlccSrvUrl, exception.NlccLicenseStatus);
                var message = Assert.Single(exception.Messages);
                Assert.Equal(HaspCommonMessages.License_NLccAccount_Unusable, message.ErrorCode);
                Assert.Equal(Resources.Nlcc_Status_InvalidNlccSrvURL, message.Message);
            }
        }

        [Fact]
        public void KeyXmlIsParsedIntoStatusesOrderedByUsefulness()
        {
            const string xml =
                "<hasp_info>" +
                "<hasp id=\"111\" type=\"HASP-HL\" detachable=\"false\"><license_manager hostname=\"host1\"/>" +
                "<feature id=\"1000\" name=\"Analysis\" license_type=\"perpetual\" usable=\"true\" expired=\"false\" seats=\"unlimited\" export=\"network\"/>" +
                "<feature id=\"1000\" name=\"Analysis\" license_type=\"trial\" total_time=\"5000000\" time_start=\"0\" usable=\"true\" expired=\"false\"/>" +
                "</hasp>" +
                "<hasp id=\"222\" type=\"HASP-SL\" attached=\"true\" recipient=\"true\">" +
                "<feature id=\"1000\" name=\"Analysis\" license_type=\"trial\" exp_date=\"86400\" usable=\"false\" expired=\"true\"/>" +
                "</hasp>" +
                "</hasp_info>";

            // Each feature element gives one status, in document order: two from the first key and
            // one from the second.
            var statuses = HaspOutputXmlParser.ParseToKeyStatus(xml);

            Assert.Equal(3, statuses.Count);
            var perpetual = statuses[0];
            Assert.Equal(ProtectionKeyCategory.HASP_HL, perpetual.Key.KeyCategory);
            Assert.Equal("host1", perpetual.Key.KeyHostName);
            Assert.True(perpetual.IsNetworkKey);
            // Unlimited seats read as -1, and a perpetual licence expires at DateTime.MaxValue.
            Assert.Equal(-1, perpetual.Seats);
            Assert.Equal(DateTime.MaxValue, perpetual.ExpirationDate);
            // A network-exported feature on a HASP-HL key maps to NetworkConcurrentKey.
            Assert.Equal(ProtectionKeyType.NetworkConcurrentKey, LicenseTypeToProtectionKeyTypeConverter.GetKeyTypeFrom(perpetual));

            var longTrial = statuses[1];
            Assert.Equal(LicenseType.Time, longTrial.LicenseType);
            // With time_start 0 and total_time 5000000, the expiry is the epoch taken as local
            // time plus 5,000,000 seconds, about 57.9 days.
            Assert.Equal(new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(5000000), longTrial.ExpirationDate);
            // The trial feature on the same key has no export attribute and maps to
            // LocalHardwareKey.
            Assert.Equal(ProtectionKeyType.LocalHardwareKey, LicenseTypeToProtectionKeyTypeConverter.GetKeyTypeFrom(longTrial));

            var detached = statuses[2];
            // An attached HASP-SL key marked as recipient is read as a detached licence.
            Assert.Equal(LicenseType.Detached, detached.LicenseType);
            Assert.True(detached.Key.IsDetached);
            Assert.Equal(ProtectionKeyType.SiteDetachedKey, LicenseTypeToProtectionKeyTypeConverter.GetKeyTypeFrom(detached));

            var sorted = statuses.OrderBy(status => status).ToList();
            // Ascending order puts the expired detached licence first and the perpetual network
            // licence last, so the most useful status sorts last.
            Assert.Equal(new[] { detached, longTrial, perpetual }, sorted);

            // Unclosed XML yields an empty list instead of an exception.
            Assert.Empty(HaspOutputXmlParser.ParseToKeyStatus("<hasp_info><hasp"));
        }
    }
}
