/*
 * Public entry point that creates license clients. Its static constructor applies the process-wide
 * TLS settings once, before the first client is created.
 */
using SELRODEX.License.NlccClient.ApiClient;
using SELRODEX.License.NlccClient.ApiClient.Models.Helpers;
using SELRODEX.License.NlccClient.ApiClient.Utils;

namespace SELRODEX.License.NlccClient
{
    public sealed class LibFactory
    {
        static LibFactory()
        {
            AllowingUntrustedSslCertificatesConfig.AllowUntrustedSslCertificates();
        }

        public static INlccLicenseClient CreateNlccClient()
        {
            return new NlccLicenseClient();
        }
    }
}
