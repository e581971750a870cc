/*
 * Names the account-policy settings for password expiry and account lockout by id, and declares a
 * disposable store that writes settings in bulk and reads them back as id-to-string values.
 */
namespace SELRODEX.Kaluza.Database.Repositories.AccountPolicy {
    using System;
    using System.Collections.Generic;

    public enum AccountPolicySettingItemId
    {
        EnablePasswordExpiration = 0,
        /// <summary>
        /// Values after the first count up implicitly, so PasswordExpiredInDays is 1 and
        /// LockoutDurationInMinutes is 5.
        /// </summary>
        PasswordExpiredInDays,
        PasswordExpiredReminderBeforeDays,

        EnableAccountLock,
        MaxLoginAttemptsTimes,
        LockoutDurationInMinutes,
    }

    public interface IAccountPolicyRepository : IDisposable
    {
        void AddOrUpdateSettings(IReadOnlyCollection<AccountPolicySettingItem> settingItems);
        Dictionary<AccountPolicySettingItemId, string> GetSettings(IReadOnlyCollection<AccountPolicySettingItemId> settingIds);
    }

}
