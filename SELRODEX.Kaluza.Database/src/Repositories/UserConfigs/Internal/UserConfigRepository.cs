/*
 * Exposes a user's settings through a UserConfigDbAccessor on the repository's context. Each call
 * runs the accessor under DbSyncLock.Locker and turns any failure into a DatabaseAccessException;
 * SaveUserConfigurations also rejects a null list before the try, so that ArgumentNullException is
 * not converted. The KaluzaA and KaluzaC subclasses differ only in the context they create.
 */
namespace SELRODEX.Kaluza.Database.Repositories.UserConfigs.Internal
{
    using System;
    using System.Collections.Generic;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Internal.Utils;
    using SELRODEX.Kaluza.Database.Repositories.Internal;
    using SELRODEX.Kaluza.Database.Repositories.UserConfigs.Internal.DbAccessor;
    using SELRODEX.Kaluza.Entities.UserConfigs;

    internal class UserConfigRepository : RepositoryBase, IUserConfigRepository
    {
        private readonly UserConfigDbAccessor _DbAccessor;

        public UserConfigRepository(AppDbContext dbContext)
            : base(dbContext)
        {
            this._DbAccessor = new UserConfigDbAccessor(dbContext);
        }

        /// <summary>
        /// Neither id is checked here; both go into the accessor's query as given.
        /// </summary>
        public IReadOnlyList<UserConfiguration> GetUserConfigurations(string userId, string configId)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return this._DbAccessor.GetUserConfigurations(userId, configId);
                }
            }
            catch (Exception ex)
            {
                throw ex.ToDatabaseAccessException();
            }
        }

        /// <summary>
        /// An empty list writes nothing; entries whose key already exists change only their
        /// ConfigValue.
        /// </summary>
        public void SaveUserConfigurations(IReadOnlyList<UserConfiguration> userConfigList)
        {
            if (userConfigList == null)
            {
                throw new ArgumentNullException("userConfigList");
            }

            try
            {
                lock (DbSyncLock.Locker)
                {
                    this._DbAccessor.SaveUserConfigurations(userConfigList);
                }
            }
            catch (Exception ex)
            {
                throw ex.ToDatabaseAccessException();
            }
        }
    }

    internal class UserConfigRepositoryForKaluzaA : UserConfigRepository
    {
        /// <summary>
        /// Creates a context of its own, which Dispose disposes; the internal constructor can take
        /// a shared DbContextInstance context that Dispose leaves open.
        /// </summary>
        public UserConfigRepositoryForKaluzaA()
            : this(new AppDbContextForKaluzaA())
        {
        }

        internal UserConfigRepositoryForKaluzaA(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }

    internal class UserConfigRepositoryForKaluzaC : UserConfigRepository
    {
        public UserConfigRepositoryForKaluzaC()
            : this(new AppDbContextForKaluzaC())
        {
        }

        internal UserConfigRepositoryForKaluzaC(AppDbContext dbContext)
            : base(dbContext)
        {
        }
    }
}
