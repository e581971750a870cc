/*
 * Converts a license message into a Kaluza message, carrying over its error code and text and
 * translating its severity into a Kaluza message type.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.License.Licensing;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    internal static class LicenseMessageExtension
    {
        public static bool Try2KaluzaMessage(this LicenseMessage licenseMsg, out KaluzaMessage kaluzaMsg)
        {
            // License message types not listed in the switch keep this Information default.
            KaluzaMessageType messageType = KaluzaMessageType.Information;

            switch (licenseMsg.MessageType)
            {
                case LicenseMessageType.Information:
                    messageType = KaluzaMessageType.Information;
                    break;
                case LicenseMessageType.Warning:
                    messageType = KaluzaMessageType.Error;
                    break;
                case LicenseMessageType.Error:
                    messageType = KaluzaMessageType.Error;
                    break;
            }

            kaluzaMsg = new KaluzaMessage(messageType, licenseMsg.ErrorCode, licenseMsg.Message);
            // The conversion has no failing path, so the result is always true and kaluzaMsg is
            // always assigned.
            return true;
        }
    }
}
