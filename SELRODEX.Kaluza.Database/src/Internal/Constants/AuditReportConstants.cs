/*
 * One internal constant: a log-record count of 1,000,000 for cleanup.
 */
namespace SELRODEX.Kaluza.Database.Internal.Constants {

    internal static class AuditReportConstants
    {
        public const long MaxLogCountToCleanup = 1 * 1000 * 1000; // 一百万條紀錄
    }
}
