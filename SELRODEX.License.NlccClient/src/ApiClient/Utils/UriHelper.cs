/*
 * URL helpers: a scheme check that accepts only http and https addresses, and two builders that
 * join a base address with a relative route.
 */
using System;
using System.Globalization;

namespace SELRODEX.License.NlccClient.ApiClient.Utils
{
    internal static class UriHelper
    {
        public static bool IsValidHttpBaseUrl(string httpBaseUrl)
        {
            if (string.IsNullOrWhiteSpace(httpBaseUrl)) return false;

            string lowerUrl = httpBaseUrl.ToLower(CultureInfo.CurrentUICulture).Trim();
            return lowerUrl.StartsWith("http://") || lowerUrl.StartsWith("https://");
        }

        /// <summary>
        /// Returns null instead of throwing when the base string isn't an absolute URI.
        /// </summary>
        public static Uri BuildHttpUrl(string httpBaseUrl, string relativeUri)
        {
            Uri uri;
            try
            {
                Uri fullUri = new Uri(httpBaseUrl);
                uri = new Uri(fullUri, relativeUri);
            }
            catch
            {
                uri = null;
            }
            return uri;
        }

        /// <summary>
        /// Unlike the string overload, this one lets exceptions from the Uri constructor propagate.
        /// </summary>
        public static Uri BuildHttpUrl(Uri httpBaseUrl, string relativeUri)
        {
            return new Uri(httpBaseUrl, relativeUri);
        }
    }
}
