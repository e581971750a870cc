/*
 * Shared date-time format strings: one for file names, one for displayed timestamps.
 */
namespace SELRODEX.Kaluza.CFR.DataMaintenance.Constants
{
    public class DateTimeConstants
    {
        public const string FileNameDisplayFormat = "yyyyMMdd-HHmmss";

        public const string DateTimeDisplayFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
