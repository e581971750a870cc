namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal
{
    using SELRODEX.Kaluza.Database.Internal.DbContexts;

    /// <summary>
    /// Protocol Audit History Repository for Kaluza C
    /// </summary>
    internal class ProtocolAuditHistoryRepositoryForKaluzaC : ProtocolAuditHistoryRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditHistoryRepositoryForKaluzaC" /> class.
        /// </summary>
        public ProtocolAuditHistoryRepositoryForKaluzaC()
            : this(new AppDbContextForKaluzaC())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditHistoryRepositoryForKaluzaC" /> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public ProtocolAuditHistoryRepositoryForKaluzaC(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }
}
