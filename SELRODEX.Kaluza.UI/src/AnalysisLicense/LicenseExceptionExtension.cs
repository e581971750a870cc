/*
 * Converts a licensing-library LicenseException into a KaluzaException by translating each of its
 * messages with Try2KaluzaMessage.
 */
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.AnalysisLicense
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.UI.AnalysisLicense.Internal;
    using SELRODEX.License.Licensing;

    using _Rex = SELRODEX.Kaluza.UI.Properties.Resources;

    public static class LicenseExceptionExtension
    {
        // convert the exception in licensing lib to the kaluza one
        public static KaluzaException ToKaluaException(this LicenseException licenseException)
        {
            List<KaluzaMessage> kaluzaMsgs = new List<KaluzaMessage>();
            foreach (var licenseMsg in licenseException.Messages)
            {
                KaluzaMessage kaluzaMsg;
                // Only messages that convert are kept, and the rest are dropped silently, so the
                // result can hold fewer messages than the source, or none.
                if (licenseMsg.Try2KaluzaMessage(out kaluzaMsg))
                    kaluzaMsgs.Add(kaluzaMsg);
            }
            var ex = new KaluzaException(kaluzaMsgs);

            return ex;
        }
    }
}
