namespace SELRODEX.Kaluza.Database.Repositories.Internal
{
    using System;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;

    /// <summary>
    /// Holds the context that a repository works on.
    /// </summary>
    internal abstract class RepositoryBase : IDisposable
    {
        protected RepositoryBase(AppDbContext dbContext)
        {
            this.DbContext = dbContext;
        }

        protected AppDbContext DbContext { get; private set; }

        /// <summary>
        /// A context of the repository's own goes with it; the shared contexts of
        /// DbContextInstance stay for the life of the process.
        /// </summary>
        public void Dispose()
        {
            if (this.DbContext != null
                && !ReferenceEquals(this.DbContext, DbContextInstance.DbContextForKaluzaA)
                && !ReferenceEquals(this.DbContext, DbContextInstance.DbContextForKaluzaC))
            {
                this.DbContext.Dispose();
            }

            this.DbContext = null;
        }
    }
}
