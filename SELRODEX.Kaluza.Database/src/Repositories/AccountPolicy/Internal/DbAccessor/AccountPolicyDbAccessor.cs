/*
 * Writes account policy items as name and value rows and reads them back into a dictionary keyed
 * by AccountPolicySettingItemId. Writes are tracked and flushed by one SaveChanges at the end;
 * reads are untracked.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AccountPolicy.Internal.DbAccessor
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Entities.UserMgnt;

    /// <summary>
    /// The settings are stored under the names of their AccountPolicySettingItemId values.
    /// </summary>
    internal class AccountPolicyDbAccessor
    {
        private readonly AppDbContext _DbContext;

        public AccountPolicyDbAccessor(AppDbContext dbContext)
        {
            _DbContext = dbContext;
        }

        public void AddOrUpdateSettings(IReadOnlyCollection<AccountPolicySettingItem> settingItems)
        {
            foreach (var item in settingItems)
            {
                var propertyName = item.Id.ToString();
                // Find looks first among the context's tracked entities, including ones added
                // earlier in this loop, so an id given twice updates the row just added and the
                // last value wins.
                var setting = _DbContext.AccountPolicySettings.Find(propertyName);
                if (setting == null)
                {
                    _DbContext.AccountPolicySettings.Add(
                        new AccountPolicySetting { PropertyName = propertyName, PropertyValue = item.Value });
                }
                else
                {
                    setting.PropertyValue = item.Value;
                }
            }

            // Nothing reaches the database before this call; the inserts and updates of the whole
            // batch go together.
            _DbContext.SaveChanges();
        }

        public Dictionary<AccountPolicySettingItemId, string> GetSettings(IReadOnlyCollection<AccountPolicySettingItemId> settingIds)
        {
            // Read untracked, so a value that another context changed is seen at once.
            var propertyNames = settingIds.Select(id => id.ToString()).ToList();
            var settings = _DbContext.AccountPolicySettings.AsNoTracking()
                .Where(setting => propertyNames.Contains(setting.PropertyName))
                .ToList();

            // Only names built from the requested ids are selected, so each parses back to an id;
            // asking for two ids of which one is stored gives a one-entry dictionary.
            return settings.ToDictionary(
                setting => (AccountPolicySettingItemId)Enum.Parse(typeof(AccountPolicySettingItemId), setting.PropertyName),
                setting => setting.PropertyValue);
        }
    }
}
