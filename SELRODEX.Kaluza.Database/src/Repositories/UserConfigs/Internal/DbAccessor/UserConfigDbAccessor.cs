/*
 * Reads and upserts a user's setting rows on the context it is given. Reads are untracked and
 * match UserId and ConfigId exactly; writes look each row up by its full key and then flush every
 * change with one SaveChanges. UserConfigRepository calls both under DbSyncLock.Locker.
 */
namespace SELRODEX.Kaluza.Database.Repositories.UserConfigs.Internal.DbAccessor
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Entities.UserConfigs;

    internal class UserConfigDbAccessor
    {
        private readonly AppDbContext _DbContext;

        public UserConfigDbAccessor(AppDbContext dbContext)
        {
            _DbContext = dbContext;
        }

        /// <summary>
        /// A group in which the user has no rows gives an empty list, not null.
        /// </summary>
        public IReadOnlyList<UserConfiguration> GetUserConfigurations(string userId, string configId)
        {
            return _DbContext.UserConfigurations.AsNoTracking()
                .Where(config => config.UserId == userId && config.ConfigId == configId)
                .ToList();
        }

        /// <summary>
        /// A setting that the user already has in that group gets the new value; any other is added.
        /// </summary>
        public void SaveUserConfigurations(IReadOnlyList<UserConfiguration> userConfigList)
        {
            foreach (var config in userConfigList)
            {
                var configInDb = _DbContext.UserConfigurations.Find(config.UserId, config.ConfigId, config.ConfigName);
                if (configInDb == null)
                {
                    // The caller's own object is added and from then on is tracked by the context.
                    _DbContext.UserConfigurations.Add(config);
                }
                else
                {
                    configInDb.ConfigValue = config.ConfigValue;
                }
            }

            _DbContext.SaveChanges();
        }
    }
}
