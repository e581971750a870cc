using SELRODEX.Kaluza.Database.Internal.DbContexts;

namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal
{
    /// <summary>
    /// User Management Audit History Repository for Kaluza A
    /// </summary>
    internal class UserManagementAuditHistoryRepositoryForKaluzaA : UserManagementAuditHistoryRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditHistoryRepositoryForKaluzaA" /> class.
        /// </summary>
        public UserManagementAuditHistoryRepositoryForKaluzaA()
            : this(new AppDbContextForKaluzaA())
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditHistoryRepositoryForKaluzaA"/> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        internal UserManagementAuditHistoryRepositoryForKaluzaA(AppDbContext dbContext)
               : base(dbContext)
        {
        }
    }
}
