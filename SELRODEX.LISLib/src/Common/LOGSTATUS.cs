using SELRODEX.LISLib.Common;
// Alias Resources.Designer with Resources to access the string resource
using Resources = SELRODEX.LISLib.Properties.Resources;

namespace SELRODEX.LISLib.Common
{
    /// <summary>
    /// Enumeration of the logging of a message.
    /// </summary>
    public enum LOGSTATUS
    {
        /// <summary>
        /// SUCCESS is 0 and FAILED is 1; these values may be written to the log's status column, so
        /// the order matters.
        /// </summary>
        SUCCESS,
        FAILED
    }
}
