/*
 * Tests the user repository against temporary databases: creating users, finding them by name,
 * checking and changing passwords, and logging in and out. It also covers the account lock and
 * password expiration rules, which are set through the account policy repository. Each test first
 * picks a database mode with TemporaryDatabases.Use and then takes repositories from
 * RepositoryFactory inside using blocks. A successful login is read back through the static
 * UserSession.CurrentLoginUser, which Logout clears.
 */
namespace SELRODEX.Kaluza.Database.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Repositories;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
    using SELRODEX.Kaluza.Database.Repositories.UserMgnt.Internal;
    using SELRODEX.Kaluza.Entities.UserMgnt;

    using Xunit;

    public class UserRepositoryTests
    {
        /// <summary>
        /// Builds an enabled user with one role and an Id of 32 upper-case hex digits taken from a
        /// new Guid. The password is not part of the user and is passed to CreateUser instead.
        /// </summary>
        internal static User NewUser(string userName, Role role)
        {
            var user = new User
            {
                Id = Guid.NewGuid().ToString("N").ToUpper(CultureInfo.InvariantCulture),
                Username = userName,
                FullName = "Full " + userName,
                Status = AccountStatus.Enabled,
            };
            user.Roles.Add(role);
            return user;
        }

        private static string UniqueName()
        {
            // Eight hex digits from a new Guid, such as user3f9a1c2b, keep each test's user apart
            // from users already in the database.
            return "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Theory]
        [InlineData(KaluzaModes.Analysis)]
        [InlineData(KaluzaModes.Clinical)]
        public void UserIsAddedFoundByNameAndChangesPassword(KaluzaModes mode)
        {
            TemporaryDatabases.Use(mode);
            var userName = UniqueName();
            using (var users = RepositoryFactory.CreateUserRepository())
            {
                // The last role in the list is the one asserted below to be named Operator.
                users.CreateUser(NewUser(userName, users.GetAllRoles().Last()), "first-password");

                // The name is looked up in upper case and is still found. The password checks
                // below tell first-password from First-password, so names match without regard to
                // case but passwords do not.
                var user = users.GetUserByUsername(userName.ToUpperInvariant());
                Assert.Equal(userName, user.Username);
                Assert.True(users.IsUsernameOccupied(userName));
                Assert.Equal("Operator", user.Roles.Single().Name);
                Assert.True(users.IsPasswordCorrect(user.Id, "first-password"));
                Assert.False(users.IsPasswordCorrect(user.Id, "First-password"));

                users.ChangePassword(user.Id, "second-password");

                Assert.False(users.IsPasswordCorrect(user.Id, "first-password"));
                Assert.True(users.IsPasswordCorrect(user.Id, "second-password"));
                // The old password is still recorded as used after the change, and that is what
                // IsPasswordUsed reports.
                Assert.True(users.IsPasswordUsed(user.Id, "first-password"));
                Assert.False(users.IsPasswordUsed(user.Id, "never-used"));
                Assert.False(users.HasUserSignedIn(user.Id));

                // Only a successful Login sets UserSession.CurrentLoginUser and makes
                // HasUserSignedIn true. Logout sets the session user back to null.
                Assert.Equal(LoginResult.Successful, users.Login(userName, "second-password"));
                Assert.Equal(user.Id, UserSession.CurrentLoginUser.Id);
                Assert.True(users.HasUserSignedIn(user.Id));
                users.Logout();
                Assert.Null(UserSession.CurrentLoginUser);
            }
        }

        [Fact]
        public void FailedLoginsLockTheAccountAsThePolicySays()
        {
            TemporaryDatabases.Use(KaluzaModes.Analysis);
            var userName = UniqueName();
            using (var policy = RepositoryFactory.CreateAccountPolicyRepository())
            using (var users = RepositoryFactory.CreateUserRepository())
            {
                // Policy values are passed as strings. With a limit of 3, the first two wrong
                // passwords report an invalid name or password, and the third already reports the
                // account as locked.
                policy.AddOrUpdateSettings(new List<AccountPolicySettingItem>
                {
                    new AccountPolicySettingItem(AccountPolicySettingItemId.EnableAccountLock, "True"),
                    new AccountPolicySettingItem(AccountPolicySettingItemId.MaxLoginAttemptsTimes, "3"),
                    new AccountPolicySettingItem(AccountPolicySettingItemId.LockoutDurationInMinutes, "15"),
                });
                users.CreateUser(NewUser(userName, users.GetAllRoles().Last()), "right-password");

                Assert.Equal(LoginResult.InvalidUsernameOrPassword, users.Login(userName, "wrong"));
                Assert.Equal(LoginResult.InvalidUsernameOrPassword, users.Login(userName, "wrong"));
                Assert.Equal(LoginResult.UserIsLocked, users.Login(userName, "wrong"));

                Assert.Equal(AccountStatus.Locked, users.GetUserByUsername(userName).Status);
                // Once the account is locked, even the right password is refused until it is
                // unlocked.
                Assert.Equal(LoginResult.UserIsLocked, users.Login(userName, "right-password"));
                // The 15-minute lockout has only just begun. The range admits 14 as well as 15, so
                // time spent by the test does not make it fail.
                Assert.InRange(users.GetRemainingLockedDurationInMinutes(userName), 14, 15);

                users.UnlockUser(users.GetUserByUsername(userName).Id);
                Assert.Equal(LoginResult.Successful, users.Login(userName, "right-password"));
                users.Logout();
            }
        }

        [Fact]
        public void DisabledUsersAndUnknownNamesCannotSignIn()
        {
            TemporaryDatabases.Use(KaluzaModes.Analysis);
            var userName = UniqueName();
            using (var users = RepositoryFactory.CreateUserRepository())
            {
                var user = NewUser(userName, users.GetAllRoles().Last());
                // A disabled account is refused with its own result even when the password is
                // right.
                user.Status = AccountStatus.Disabled;
                users.CreateUser(user, "right-password");

                Assert.Equal(LoginResult.UserIsDisabled, users.Login(userName, "right-password"));

                // Locked when created, so without a lock time.
                var locked = NewUser("locked-" + userName, users.GetAllRoles().Last());
                locked.Status = AccountStatus.Locked;
                users.CreateUser(locked, "right-password");
                Assert.Equal(LoginResult.UserIsLocked, users.Login(locked.Username, "right-password"));
                // An unknown name and an empty password both get the same result as a wrong
                // password. No refused login sets a session user.
                Assert.Equal(LoginResult.InvalidUsernameOrPassword, users.Login("nobody-" + userName, "right-password"));
                Assert.Equal(LoginResult.InvalidUsernameOrPassword, users.Login(userName, string.Empty));
                Assert.Null(UserSession.CurrentLoginUser);
            }
        }

        [Fact]
        public void PasswordExpiresAfterTheDaysThePolicySets()
        {
            TemporaryDatabases.Use(KaluzaModes.Clinical);
            var userName = UniqueName();
            using (var policy = RepositoryFactory.CreateAccountPolicyRepository())
            using (var users = RepositoryFactory.CreateUserRepository())
            {
                users.CreateUser(NewUser(userName, users.GetAllRoles().Last()), "right-password");
                var userId = users.GetUserByUsername(userName).Id;
                // After this change, the 90-day policy set below reports 90 days left.
                users.ChangePassword(userId, "new-password");
                int willExpireInDays;

                SetExpiration(policy, "True", "90", "7");
                Assert.False(users.IsPasswordExpired(userName));
                // With 90 days left and the reminder starting 7 days before expiry, no reminder is
                // due, yet the out value is still set to 90.
                Assert.False(users.ShouldShowPasswordExpireReminder(userName, out willExpireInDays));
                Assert.Equal(90, willExpireInDays);

                // A limit of 0 days makes the new password expired at once, and Login reports
                // PasswordExpired even for the right password.
                SetExpiration(policy, "True", "0", "0");
                Assert.True(users.IsPasswordExpired(userName));
                Assert.Equal(LoginResult.PasswordExpired, users.Login(userName, "new-password"));

                SetExpiration(policy, "False", "0", "0");
                Assert.False(users.IsPasswordExpired(userName));
                // Puts the policy back to 90 days with a 7-day reminder, so the database is not
                // left expiring every password.
                SetExpiration(policy, "True", "90", "7");
            }
        }

        [Fact]
        public void ADuplicateUserIsRefusedAsADatabaseAccessError()
        {
            // The program's shared context would keep the refused user as one to add; this
            // repository has a context of its own, which goes with it.
            TemporaryDatabases.Use(KaluzaModes.Analysis);
            using (var users = new UserRepositoryForKaluzaA())
            {
                var admin = users.GetUserByUsername("admin");
                var duplicate = NewUser(UniqueName(), users.GetAllRoles().Last());
                // Reusing the admin's Id makes the insert break a database constraint. The
                // repository reports this as a DatabaseAccessException whose message mentions a
                // constraint.
                duplicate.Id = admin.Id;

                var error = Assert.Throws<DatabaseAccessException>(() => users.CreateUser(duplicate, "password"));
                Assert.Contains("constraint", error.Message, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Writes the three password expiration settings in one call, all as strings: whether
        /// expiration is on, how many days a password lasts, and how many days before expiry the
        /// reminder starts.
        /// </summary>
        private static void SetExpiration(IAccountPolicyRepository policy, string enabled, string days, string reminderDays)
        {
            policy.AddOrUpdateSettings(new List<AccountPolicySettingItem>
            {
                new AccountPolicySettingItem(AccountPolicySettingItemId.EnablePasswordExpiration, enabled),
                new AccountPolicySettingItem(AccountPolicySettingItemId.PasswordExpiredInDays, days),
                new AccountPolicySettingItem(AccountPolicySettingItemId.PasswordExpiredReminderBeforeDays, reminderDays),
            });
        }
    }
}
