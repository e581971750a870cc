/*
 * Applies process-wide TLS settings once: it enables the listed SSL/TLS protocol versions on
 * ServicePointManager and adds a certificate validation callback. The lock and flag make repeat
 * calls do nothing, so the callback is added only once.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SELRODEX.License.NlccClient.ApiClient.Models.Helpers
{
    internal static class AllowingUntrustedSslCertificatesConfig
    {
        private static readonly object _SyncLock = new object();
        private static bool _IsEnabled = false;

        public static void AllowUntrustedSslCertificates()
        {
            lock (_SyncLock)
            {
                if (_IsEnabled) return;
                _IsEnabled = true;

                // Replaces the process-wide protocol setting, which affects every connection made
                // through ServicePointManager in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                                                       | SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reported no policy errors.
        /// </summary>
        private static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
