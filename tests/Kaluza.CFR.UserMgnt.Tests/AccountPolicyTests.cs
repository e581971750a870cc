/*
 * Checks AccountPoliciesViewModel, built with no view, against the policy stored in the shared
 * database. It covers the values the view model loads and the Error text it gives when one value
 * breaks a rule.
 */
using SELRODEX.Kaluza.CFR.UserMgnt.Properties;
using SELRODEX.Kaluza.CFR.UserMgnt.ViewModels;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    /// <summary>
    /// Saving goes through Submit, whose warning box names WPF types, so Mono cannot compile it:
    /// saving is checked by the build alone.
    /// </summary>
    [Collection("database")]
    public class AccountPolicyTests
    {
        [Fact]
        public void PoliciesAreReadFromTheDatabase()
        {
            // An empty Error means the values loaded from the database pass every check.
            using (var policies = new AccountPoliciesViewModel(null))
            {
                Assert.True(policies.EnablePasswordExpired);
                Assert.Equal(90, policies.PasswordExpiredDays);
                Assert.Equal(7, policies.PasswordExpiredReminderDays);
                Assert.True(policies.EnableAccountLock);
                Assert.Equal(3, policies.MaxLoginAttemptsTimes);
                Assert.Equal(15, policies.LockOutTime);
                Assert.Equal(string.Empty, policies.Error);
            }
        }

        /// <summary>
        /// Each row breaks one rule and keeps the others valid. For example, a reminder of 91
        /// against an expiry of 30 breaks both its 1 to 90 range and the not-longer-than-expiry
        /// rule, yet the range message is expected, so that check comes first.
        /// </summary>
        [Theory]
        [InlineData(0, 7, 3, 15, nameof(Resources.ValueShouldBeGreaterThanZero), null, null)]
        [InlineData(30, 91, 3, 15, nameof(Resources.ValueShouldBeBetweenValue1AndValue2), 1, 90)]
        [InlineData(30, 31, 3, 15, nameof(Resources.DaysNotifyNotMoreThanExpire), null, null)]
        [InlineData(30, 30, 11, 15, nameof(Resources.ValueShouldBeBetweenValue1AndValue2), 3, 10)]
        [InlineData(30, 30, 10, 1441, nameof(Resources.ValueShouldBeBetweenValue1AndValue2), 15, 1440)]
        public void PolicyOutsideItsRulesIsReported(int expireDays, int reminderDays, int attempts, int lockMinutes, string message, object low, object high)
        {
            using (var policies = new AccountPoliciesViewModel(null))
            {
                policies.PasswordExpiredDays = expireDays;
                policies.PasswordExpiredReminderDays = reminderDays;
                policies.MaxLoginAttemptsTimes = attempts;
                policies.LockOutTime = lockMinutes;

                // The expected text is the resource format filled with low and high; for messages
                // with no placeholders the null arguments are simply unused.
                Assert.Equal(string.Format(Resources.ResourceManager.GetString(message), low, high), policies.Error);
            }
        }
    }
}
