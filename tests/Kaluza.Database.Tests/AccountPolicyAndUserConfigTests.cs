/*
 * Checks, for each program mode and its temporary database, that an account-policy setting changed
 * through one repository instance is read back by a new one. It also checks that user
 * configurations are kept per user and config group, and that a later save with the same name
 * replaces the value. Each repository is disposed before the next one is created.
 */
namespace SELRODEX.Kaluza.Database.Tests
{
    using System.Collections.Generic;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Repositories;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
    using SELRODEX.Kaluza.Entities.UserConfigs;

    using Xunit;

    public class AccountPolicyAndUserConfigTests
    {
        [Theory]
        [InlineData(KaluzaModes.Analysis)]
        [InlineData(KaluzaModes.Clinical)]
        public void AChangedPolicySettingIsReadBack(KaluzaModes mode)
        {
            // Use only switches the mode. The first touch of TemporaryDatabases runs its static
            // constructor, which points both modes at files in the temporary folder.
            TemporaryDatabases.Use(mode);
            var ids = new List<AccountPolicySettingItemId>
            {
                AccountPolicySettingItemId.MaxLoginAttemptsTimes,
                AccountPolicySettingItemId.PasswordExpiredInDays,
            };
            using (var policy = RepositoryFactory.CreateAccountPolicyRepository())
            {
                // The preset password expiry of 90 days is expected before anything has been
                // changed.
                Assert.Equal("90", policy.GetSettings(ids)[AccountPolicySettingItemId.PasswordExpiredInDays]);
                policy.AddOrUpdateSettings(new List<AccountPolicySettingItem>
                {
                    new AccountPolicySettingItem(AccountPolicySettingItemId.MaxLoginAttemptsTimes, "7"),
                });
            }

            // A fresh repository instance shows that the 7 was stored in the database and not only
            // held by the first repository.
            using (var policy = RepositoryFactory.CreateAccountPolicyRepository())
            {
                var settings = policy.GetSettings(ids);
                // GetSettings returns one entry for each requested id, including the one left at
                // its preset value.
                Assert.Equal(2, settings.Count);
                Assert.Equal("7", settings[AccountPolicySettingItemId.MaxLoginAttemptsTimes]);
                // The temporary databases last for the whole run, so this sets the attempts back
                // to 3 instead of leaving 7 for a later test.
                policy.AddOrUpdateSettings(new List<AccountPolicySettingItem>
                {
                    new AccountPolicySettingItem(AccountPolicySettingItemId.MaxLoginAttemptsTimes, "3"),
                });
            }
        }

        [Theory]
        [InlineData(KaluzaModes.Analysis)]
        [InlineData(KaluzaModes.Clinical)]
        public void UserConfigurationsAreSavedAndReadBackPerUserAndGroup(KaluzaModes mode)
        {
            TemporaryDatabases.Use(mode);
            using (var configs = RepositoryFactory.CreateUserConfigRepository())
            {
                // The four rows cover two users and two groups, and "Color" repeats under
                // different groups and users, so a lookup has to match user, group and name
                // together.
                configs.SaveUserConfigurations(new List<UserConfiguration>
                {
                    new UserConfiguration { UserId = "U1", ConfigId = "Plots", ConfigName = "Color", ConfigValue = "Red" },
                    new UserConfiguration { UserId = "U1", ConfigId = "Plots", ConfigName = "Size", ConfigValue = "10" },
                    new UserConfiguration { UserId = "U1", ConfigId = "Sheets", ConfigName = "Color", ConfigValue = "Blue" },
                    new UserConfiguration { UserId = "U2", ConfigId = "Plots", ConfigName = "Color", ConfigValue = "Green" },
                });
            }

            using (var configs = RepositoryFactory.CreateUserConfigRepository())
            {
                // Saving a row with an existing user, group and name replaces its value: Color
                // goes from Red to Black while Size stays 10.
                configs.SaveUserConfigurations(new List<UserConfiguration>
                {
                    new UserConfiguration { UserId = "U1", ConfigId = "Plots", ConfigName = "Color", ConfigValue = "Black" },
                });

                // Sorting by name makes the comparison independent of storage order; U1's Sheets
                // row and U2's row must not appear.
                var read = configs.GetUserConfigurations("U1", "Plots").OrderBy(c => c.ConfigName).ToList();
                Assert.Equal(new[] { "Color=Black", "Size=10" }, read.Select(c => c.ConfigName + "=" + c.ConfigValue));
                // An unknown user gets an empty collection.
                Assert.Empty(configs.GetUserConfigurations("U3", "Plots"));
            }
        }
    }
}
