/*
 * Declares a disposable maintenance contract that deletes log records up to a UTC end time.
 */
namespace SELRODEX.Kaluza.Database.Maintenance {
    using System;

    public interface IDbMaintenance : IDisposable
    {
        void DeleteOldLogRecords(DateTime deleteUp2EndTimUtc);
    }
}
