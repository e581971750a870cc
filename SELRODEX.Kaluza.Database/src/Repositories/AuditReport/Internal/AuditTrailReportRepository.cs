/*
 * Runs audit trail searches through two accessors, one for the user-management audit table and one
 * for the protocol audit tables, both built on the repository's context. Every search goes through
 * Search, which holds DbSyncLock.Locker for the whole query and turns any failure into a
 * DatabaseAccessException. The Async methods run that same path on a thread-pool thread through
 * Task.Run, so a failure shows up as a faulted task, while the Before methods and
 * GetMinYearOfProtocolAuditReports block their caller.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AuditReport.Internal
{
    using System;
    using System.Threading.Tasks;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.Utils;
    using SELRODEX.Kaluza.Database.Repositories.AuditReport.Internal.DbAccessor;
    using SELRODEX.Kaluza.Database.Repositories.Internal;

    internal class AuditTrailReportRepository : RepositoryBase, IAuditTrailReportRepository
    {
        private readonly UserManagementAuditSearchDbAccessor _UserManagementDbAccessor;

        private readonly ProtocolAuditSearchDbAccessor _ProtocolDbAccessor;

        public AuditTrailReportRepository(AppDbContext dbContext)
            : base(dbContext)
        {
            // Both accessors share one context; the lock in Search keeps a thread-pool search from
            // using it while another call does.
            this._UserManagementDbAccessor = new UserManagementAuditSearchDbAccessor(dbContext);
            this._ProtocolDbAccessor = new ProtocolAuditSearchDbAccessor(dbContext);
        }

        public Task<AuditReportSearchResult> SearchUserManagementAuditReportAsync(UserManagementAuditReportSearchCriteria criteria)
        {
            return Task.Run(() => Search(() => this._UserManagementDbAccessor.SearchUserManagementTrailReport(criteria)));
        }

        public Task<AuditReportSearchResult> SearchProtocolAuditReportAsync(ProtocolAuditReportSearchCriteria criteria)
        {
            return Task.Run(() => Search(() => this._ProtocolDbAccessor.SearchProtocolAuditReport(criteria)));
        }

        /// <summary>
        /// Synchronous; the end time and the counter go to the accessor unchanged.
        /// </summary>
        public AuditReportSearchResult SearchUserManagementAuditReportBefore(DateTime searchEndTimeInUtc, int queryCounter1Based)
        {
            return Search(() => this._UserManagementDbAccessor.SearchUserManagementAuditReportBefore(searchEndTimeInUtc, queryCounter1Based));
        }

        public AuditReportSearchResult SearchProtocolAuditReportBefore(DateTime searchEndTimeInUtc, int yearToQuery)
        {
            return Search(() => this._ProtocolDbAccessor.SearchProtocolAuditReportBefore(searchEndTimeInUtc, yearToQuery));
        }

        /// <summary>
        /// Goes through Search like the searches, so it also waits for the lock.
        /// </summary>
        public int? GetMinYearOfProtocolAuditReports()
        {
            return Search(() => this._ProtocolDbAccessor.GetMinYearOfProtocolAuditReports());
        }

        /// <summary>
        /// Runs a search under the shared lock, with any failure converted.
        /// </summary>
        private static T Search<T>(Func<T> search)
        {
            // Arguments are not checked here; any exception the accessor throws, even one caused
            // by a bad argument, comes out converted.
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return search();
                }
            }
            catch (Exception ex)
            {
                throw ex.ToDatabaseAccessException();
            }
        }
    }

    internal class AuditTrailReportRepositoryForKaluzaA : AuditTrailReportRepository
    {
        /// <summary>
        /// Creates a context of its own, which Dispose then disposes; the internal constructor can
        /// take a shared context, which Dispose leaves open.
        /// </summary>
        public AuditTrailReportRepositoryForKaluzaA()
            : this(new AppDbContextForKaluzaA())
        {
        }

        internal AuditTrailReportRepositoryForKaluzaA(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }

    internal class AuditTrailReportRepositoryForKaluzaC : AuditTrailReportRepository
    {
        public AuditTrailReportRepositoryForKaluzaC()
            : this(new AppDbContextForKaluzaC())
        {
        }

        internal AuditTrailReportRepositoryForKaluzaC(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }
}
