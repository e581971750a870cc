/*
 * Stores and reads account policy values through an AccountPolicyDbAccessor built on the same
 * context as the repository. Each call checks its argument for null before the try, so that
 * ArgumentNullException reaches the caller unconverted, then runs the accessor under
 * DbSyncLock.Locker and turns any other failure into a DatabaseAccessException. The KaluzaA and
 * KaluzaC subclasses differ only in the context they create.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AccountPolicy.Internal
{
    using System;
    using System.Collections.Generic;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.Utils;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy.Internal.DbAccessor;
    using SELRODEX.Kaluza.Database.Repositories.Internal;

    internal class AccountPolicyRepository : RepositoryBase, IAccountPolicyRepository
    {
        private readonly AccountPolicyDbAccessor _DbAccessor;

        public AccountPolicyRepository(AppDbContext dbContext)
            : base(dbContext)
        {
            this._DbAccessor = new AccountPolicyDbAccessor(dbContext);
        }

        /// <summary>
        /// All items are written by the accessor's single SaveChanges; an empty collection writes
        /// nothing.
        /// </summary>
        public void AddOrUpdateSettings(IReadOnlyCollection<AccountPolicySettingItem> settingItems)
        {
            if (settingItems == null)
            {
                throw new ArgumentNullException("settingItems");
            }

            try
            {
                lock (DbSyncLock.Locker)
                {
                    this._DbAccessor.AddOrUpdateSettings(settingItems);
                }
            }
            catch (Exception ex)
            {
                throw ex.ToDatabaseAccessException();
            }
        }

        /// <summary>
        /// Ids that have no stored row are left out of the returned dictionary rather than mapped
        /// to null.
        /// </summary>
        public Dictionary<AccountPolicySettingItemId, string> GetSettings(IReadOnlyCollection<AccountPolicySettingItemId> settingIds)
        {
            if (settingIds == null)
            {
                throw new ArgumentNullException("settingIds");
            }

            try
            {
                lock (DbSyncLock.Locker)
                {
                    return this._DbAccessor.GetSettings(settingIds);
                }
            }
            catch (Exception ex)
            {
                throw ex.ToDatabaseAccessException();
            }
        }
    }

    internal class AccountPolicyRepositoryForKaluzaA : AccountPolicyRepository
    {
        /// <summary>
        /// The parameterless constructor creates a context of its own, which Dispose then disposes;
        /// the internal one can take a shared DbContextInstance context, which Dispose leaves open.
        /// </summary>
        public AccountPolicyRepositoryForKaluzaA()
            : this(new AppDbContextForKaluzaA())
        {
        }

        internal AccountPolicyRepositoryForKaluzaA(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }

    internal class AccountPolicyRepositoryForKaluzaC : AccountPolicyRepository
    {
        public AccountPolicyRepositoryForKaluzaC()
            : this(new AppDbContextForKaluzaC())
        {
        }

        internal AccountPolicyRepositoryForKaluzaC(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }
}
