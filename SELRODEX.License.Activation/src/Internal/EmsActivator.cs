/*
 * Performs online activation against an EMS server: log in with the product key, collect a C2V
 * fingerprint, exchange it for a V2C and apply that V2C with Hasp.Update. The order is fixed
 * because the V2C request needs both the login's session id and the fingerprint. Each non-OK
 * HaspStatus, from fingerprinting or from the update, becomes a LicenseException built from that
 * status.
 */
namespace SELRODEX.License.Activation.Internal
{
    using System;
    using System.Globalization;
    using Aladdin.HASP;
    using SELRODEX.License.Licensing;
    using SELRODEX.License.Licensing.Properties;
    using SELRODEX.License.Licensing.XmlNodeExtension;

    internal class EmsActivator : IActivator
    {
        /// <summary>
        /// Activate by calling Enterprise Management Server
        /// </summary>
        /// <param name="info">ActivationInformation</param>
        /// <returns>The tuple contains the protectionKeyId in Item1 and the V2C in Item2</returns>
        public Tuple<string, string> Activate(ActivationInformation info)
        {
            // LoginByProductKey returns only a login whose session id is non-empty and whose
            // status is ok and throws otherwise, so the steps below always run with a usable
            // session id.
            var loginStatus = EmsClient.LoginByProductKey(info.ActivationServerAddress, info.ProductKey);

            string c2v = GenerateFingerprint(info);
            var v2c = EmsClient.GenerateActivationV2C(info.ActivationServerAddress, info.ProductKey, loginStatus.SessionId, c2v);
            // Item2, the activation string, is applied locally before returning, so callers get
            // the tuple only when Hasp.Update succeeds; Item1 is the protection key id.
            this.ActivateWithV2C(v2c.Item2);

            return v2c;
        }

        public string GenerateFingerprint(ActivationInformation info)
        {
            string fingerprint;
            HaspStatus haspStatus;
            // A custom collector replaces the local-computer fingerprint and supplies both the
            // status and the C2V text.
            if (info.C2VCollector == null)
            {  
                haspStatus = EmsClient.GetFingerprintXml(info.SentinelVendorCode, out fingerprint);
            }
            else
            {
                var collectorResult = info.C2VCollector();
                haspStatus = collectorResult.Item1;
                fingerprint = collectorResult.Item2;
            }

            // Both paths report failure only through the status; on anything but StatusOk the
            // fingerprint text is discarded.
            if (haspStatus != HaspStatus.StatusOk)
            {
                var keyInfo = new KeyErrorInfo(haspStatus, ProtectionKeyType.LocalSoftwareKey, null, null, null);
                throw new LicenseException(LicenseMessageBuilder.BuildLicenseMessage(keyInfo))
                {
                    DiagnoticsLog = string.Format(CultureInfo.CurrentCulture, "HaspStatus: {0}", haspStatus),
                };
            }

            return fingerprint;
        }

        public void ActivateWithV2C(string v2cXml)
        {
            string updateResult = string.Empty;
            HaspStatus haspStatus = Hasp.Update(v2cXml, ref updateResult);

            if (haspStatus != HaspStatus.StatusOk)
            {
                var keyInfo = new KeyErrorInfo(haspStatus, ProtectionKeyType.LocalSoftwareKey, null, null, null);
                throw new LicenseException(LicenseMessageBuilder.BuildLicenseMessage(keyInfo))
                {
                    DiagnoticsLog = string.Format(CultureInfo.CurrentCulture, "HaspStatus: {0}", haspStatus)
                };
            }
        }
    }
}
