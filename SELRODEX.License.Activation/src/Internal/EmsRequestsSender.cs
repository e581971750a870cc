/*
 * Sends the two HTTP POSTs of EMS activation: a form-encoded product-key login, and an XML
 * activation request addressed by product key and carrying the session as a JSESSIONID cookie.
 * Each call builds and disposes its own handler and HttpClient with the EMS Accept header and
 * blocks on the result; PostAsync buffers the body by default, so callers can still read it
 * afterwards. Exceptions become a LicenseException with code CannotAccessActivationServer, while
 * HTTP error statuses are returned for the caller to map.
 */
namespace SELRODEX.License.Activation.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Security;
    using System.Text;
    using SELRODEX.License.Licensing;
    using SELRODEX.License.Licensing.Properties;
    using SELRODEX.License.Licensing.XmlNodeExtension;

    internal class EmsRequestsSender
    {
        private const string EmsAcceptHeader = "application/vnd.ems.v73";
        private const string LoginByProdcutKeyUri = "ems/v21/ws/loginByProductKey.ws";
        /// <summary>
        /// {0} takes the trimmed product key inserted as is, so a key of " ABC " gives
        /// ems/v21/ws/productKey/ABC/activation.ws.
        /// </summary>
        private const string ActivateByProductKeyUriTemplate = "ems/v21/ws/productKey/{0}/activation.ws";

        private readonly string _EmsBaseUri;
        private readonly string _ProductKey;

        public EmsRequestsSender(string emsBaseUri, string productKey)
        {
            // The trailing slash makes relative paths extend the base: base .../svc becomes
            // .../svc/, so login resolves to .../svc/ems/v21/ws/loginByProductKey.ws instead of
            // replacing svc.
            this._EmsBaseUri = FormatEmsAddress(emsBaseUri);
            this._ProductKey = productKey.Trim();
        }

        public HttpResponseMessage Login()
        {
            try
            {
                using (var handler = new HttpClientHandler())
                using (var httpClient = new HttpClient(handler))
                {
                    httpClient.BaseAddress = new Uri(_EmsBaseUri);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(EmsAcceptHeader));

                    var parameters = new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("productKey", this._ProductKey) };
                    var content = new FormUrlEncodedContent(parameters);

                    // Blocking on Result wraps failures in an AggregateException, which the catch
                    // converts like any other exception.
                    return httpClient.PostAsync(LoginByProdcutKeyUri, content).Result;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed base address rejected by new Uri, becomes
                // the same cannot-access LicenseException with the original text in the
                // diagnostics log.
                throw ConvertNetworkExcepiton2LicenseExcepiton(ex);
            }
        }

        public HttpResponseMessage Activate(string loggedInSessionId, string c2vRequestBody)
        {
            try
            {
                using (var handler = new HttpClientHandler())
                using (var httpClient = new HttpClient(handler))
                {
                    httpClient.BaseAddress = new Uri(this._EmsBaseUri);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(EmsAcceptHeader));

                    // The cookie container must be set on the handler before its first request;
                    // the session cookie is scoped to the base address.
                    handler.CookieContainer = new CookieContainer();
                    handler.CookieContainer.Add(httpClient.BaseAddress, new Cookie("JSESSIONID", loggedInSessionId));

                    var url = string.Format(ActivateByProductKeyUriTemplate, this._ProductKey);
                    var content = new StringContentWithXmlContentType(c2vRequestBody);

                    return httpClient.PostAsync(url, content).Result;
                }
            }
            catch (Exception ex)
            {
                throw ConvertNetworkExcepiton2LicenseExcepiton(ex);
            }
        }

        private static string FormatEmsAddress(string emsBaseUri)
        {
            emsBaseUri = emsBaseUri.Trim();
            if (!emsBaseUri.EndsWith("/"))
            {
                emsBaseUri += '/';
            }

            return emsBaseUri;
        }

        private LicenseException ConvertNetworkExcepiton2LicenseExcepiton(Exception ex)
        {
            var msg = new LicenseMessage(LicenseResultCode.CannotAccessActivationServer, Resources.ActivationServer_ErrorMsg_CannotAccess);
            return new LicenseException(msg)
            {
                DiagnoticsLog = string.Format(CultureInfo.CurrentCulture, "Network exception: {0}", ex)
            };
        }

        /// <summary>
        /// Replaces the text/plain; charset=utf-8 type that StringContent sets with plain
        /// application/xml; the body stays UTF-8 but the header carries no charset parameter.
        /// </summary>
        private class StringContentWithXmlContentType : StringContent
        {
            public StringContentWithXmlContentType(string content)
                : base(content, Encoding.UTF8)
            {
                this.Headers.ContentType = new MediaTypeHeaderValue("application/xml");
            }
        }
    }
}
