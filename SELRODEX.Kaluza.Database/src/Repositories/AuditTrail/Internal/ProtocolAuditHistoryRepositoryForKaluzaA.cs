namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail.Internal
{
    using SELRODEX.Kaluza.Database.Internal.DbContexts;

    /// <summary>
    /// Protocol Audit History Repository for Kaluza A
    /// </summary>
    internal class ProtocolAuditHistoryRepositoryForKaluzaA : ProtocolAuditHistoryRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditHistoryRepositoryForKaluzaA" /> class.
        /// </summary>
        public ProtocolAuditHistoryRepositoryForKaluzaA()
            : this(new AppDbContextForKaluzaA())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditHistoryRepositoryForKaluzaA" /> class.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        public ProtocolAuditHistoryRepositoryForKaluzaA(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }
}
