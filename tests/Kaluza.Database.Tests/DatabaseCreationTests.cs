/*
 * For each mode, checks that initialization creates the mode's database file with preset users,
 * roles and policy settings. It also checks that a user added afterwards survives reopening the
 * database, which runs the initializer again.
 */
namespace SELRODEX.Kaluza.Database.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Repositories;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
    using SELRODEX.Kaluza.Entities.UserMgnt;

    using Xunit;

    public class DatabaseCreationTests
    {
        [Theory]
        [InlineData(KaluzaModes.Analysis, "KaluzaA.db")]
        [InlineData(KaluzaModes.Clinical, "KaluzaC.db")]
        public void DatabaseIsCreatedWithPresetDataAndKeptWhenOpenedAgain(KaluzaModes mode, string fileName)
        {
            TemporaryDatabases.Use(mode);
            // The wait comes before the file check, so the check sees initialization after it has
            // finished.
            DbContextInstance.InitializeDbContext();
            DbContextInstance.WaitForKaluzaDatabaseInitialized();
            Assert.True(File.Exists(Path.Combine(TemporaryDatabases.Folder, fileName)));

            var userName = "keep" + mode;
            using (var users = RepositoryFactory.CreateUserRepository())
            {
                var admin = users.GetUserByUsername("admin");
                Assert.True(admin.IsBuiltin);
                // The built-in admin is expected to hold the permission with this id.
                Assert.True(users.HasPermission(admin.Id, "A3596C60F4B946189D4F7C0C6C6E7508"));
                Assert.Equal(new[] { "Administrator", "Operator" }, users.GetAllRoles().Select(r => r.Name).OrderBy(n => n));
                // The database lasts for the whole run, so the user is created only when its name
                // is still free.
                if (!users.IsUsernameOccupied(userName))
                {
                    // The new user gets the last role that GetAllRoles returns.
                    users.CreateUser(UserRepositoryTests.NewUser(userName, users.GetAllRoles().Last()), "secret1");
                }
            }

            // Reopening runs the initializer on the existing file; the checks after it show that
            // the added user is kept and that roles are not added a second time, since the count
            // is still 2.
            TemporaryDatabases.Reopen(mode);

            using (var users = RepositoryFactory.CreateUserRepository())
            {
                Assert.NotNull(users.GetUserByUsername(userName));
                Assert.Equal(2, users.GetAllRoles().Count);
            }

            using (var policy = RepositoryFactory.CreateAccountPolicyRepository())
            {
                var settings = policy.GetSettings(new List<AccountPolicySettingItemId>
                {
                    AccountPolicySettingItemId.EnableAccountLock,
                    AccountPolicySettingItemId.LockoutDurationInMinutes,
                });
                // The preset policy enables account lock and sets a lockout of 15 minutes.
                Assert.Equal("True", settings[AccountPolicySettingItemId.EnableAccountLock]);
                Assert.Equal("15", settings[AccountPolicySettingItemId.LockoutDurationInMinutes]);
            }
        }
    }
}
