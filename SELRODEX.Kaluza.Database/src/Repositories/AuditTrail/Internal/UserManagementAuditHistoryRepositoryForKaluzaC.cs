namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal
{
    using SELRODEX.Kaluza.Database.Internal.DbContexts;

    /// <summary>
    /// User Management Audit History Repository for Kaluza C
    /// </summary>
    internal class UserManagementAuditHistoryRepositoryForKaluzaC : UserManagementAuditHistoryRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditHistoryRepositoryForKaluzaC" /> class.
        /// </summary>
        public UserManagementAuditHistoryRepositoryForKaluzaC()
            : this(new AppDbContextForKaluzaC())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditHistoryRepositoryForKaluzaC"/> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        internal UserManagementAuditHistoryRepositoryForKaluzaC(AppDbContext dbContext)
               : base(dbContext)
        {
        }
    }
}
