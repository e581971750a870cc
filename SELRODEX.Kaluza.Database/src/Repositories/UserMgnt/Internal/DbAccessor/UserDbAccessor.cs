namespace SELRODEX.Kaluza.Database.Repositories.UserMgnt.Internal.DbAccessor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Data.Entity;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Core.Utilities;
    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
    using SELRODEX.Kaluza.Entities.UserMgnt;
    using SELRODEX.Kaluza.Entities.UserMgnt.Utilities;

    using SQLite.CodeFirst;
    using System.Data.SQLite;

    internal class UserDbAccessor
    {
        private readonly AppDbContext _DbContext;

        public UserDbAccessor(AppDbContext dbContext)
        {
            this._DbContext = dbContext;
        }

        /// <summary>
        /// Create a new user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        public void CreateUser(User user, string password)
        {
            // Always use these values instead given them from outside.
            user.CreationTimeInUtc = DateTime.UtcNow;
            user.IsBuiltin = false;
            user.LastLoginTimeInUtc = null;
            user.LastPasswordChangedTimeInUtc = null;
            user.LockedTimeInUtc = null;

            // Set password
            byte[] salt = SaltedHash.NewSalt();
            byte[] saltedHash = SaltedHash.SaltedHash256(password, salt);
            user.Salt = salt;
            user.SaltedHash = saltedHash;

            // Save to database
            this._DbContext.Users.Add(user);
            this._DbContext.SaveChanges();
        }

        /// <summary>
        /// Modify user.
        /// </summary>
        /// <param name="user">The modified user information.</param>
        public void ModifyUser(User user)
        {
            // First throws if no user has this id. Only these fields and the roles are copied; the
            // password, lock time and timestamps stay as they are in the database.
            User userInDb = this._DbContext.Users.First(x => x.Id == user.Id);
            userInDb.Username = user.Username;
            userInDb.FullName = user.FullName;
            userInDb.Status = user.Status;
            userInDb.Avatar = user.Avatar;

            ICollection<Role> rolesInDB = userInDb.Roles;
            ICollection<Role> rolesInCurrentUser = user.Roles;

            // Role differences are found with RoleComparer rather than by reference, so roles from
            // a different context instance can still match. The Except results are turned into
            // lists before Remove and Add, so the collection is not changed while it is being
            // enumerated.
            IEqualityComparer<Role> comparer = new RoleComparer();
            var rolesToRemove = rolesInDB.Except(rolesInCurrentUser, comparer);
            var rolesToAdd = rolesInCurrentUser.Except(rolesInDB, comparer);
            rolesToRemove.ToList().ForEach(role => userInDb.Roles.Remove(role));
            rolesToAdd.ToList().ForEach(role => userInDb.Roles.Add(role));

            this._DbContext.ChangeTracker.DetectChanges();
            this._DbContext.SaveChanges();
        }

        /// <summary>
        /// Delete the user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        public void DeleteUser(string userId)
        {
            // This runs raw SQL directly against the database, so any User entity the context is
            // already tracking is not updated.
            string sql = "DELETE FROM [User] WHERE [Id] = @userId;";
            this._DbContext.Database.ExecuteSqlCommand(sql, new SQLiteParameter("@userId") { Value = userId });
        }

        /// <summary>
        /// Get specific user by user id.
        /// </summary>
        /// <param name="userId">The id of the user.</param>
        /// <returns>
        /// The user.
        /// </returns>
        public User GetUserById(string userId)
        {
            return this.SearchUserById(userId);
        }

        /// <summary>
        /// Search for the user whose username is the same as the provided username
        /// Not case sensitive.
        /// </summary>
        /// <param name="userName">The username to search for.</param>
        /// <returns>
        /// The user if found, null if not.
        /// </returns>
        public User SearchUserByUsername(string userName)
        {
            // Matching is done in SQL with COLLATE NOCASE, so "Admin" and "admin" find the same
            // user. If several rows match, the first one returned is used.
            const string Sql = "SELECT [Id] FROM [User] WHERE [Username] = @userName COLLATE NOCASE;";
            var searchResult = this._DbContext.Database.SqlQuery<string>(
                Sql, 
                new SQLiteParameter("@userName") { Value = userName }).ToList();
            string userId = searchResult.Any() ? searchResult[0] : null;
            if (userId != null)
            {
                return this._DbContext.Users.FirstOrDefault(x => x.Id == userId);
            }

            return null;
        }

        /// <summary>
        /// Retrieves all users.
        /// </summary>
        /// <returns>
        /// The list of all users.
        /// </returns>
        public IReadOnlyList<User> GetAllUsers()
        {
            return this._DbContext.Users.AsNoTracking().ToList();
        }

        /// <summary>
        /// Determines whether the username is occupied.
        /// Not case sensitive.
        /// </summary>
        /// <param name="userNameToBeChecked">The username to be checked.</param>
        /// <returns>
        /// True if the username is occupied, false if not.
        /// </returns>
        public bool IsUsernameOccupied(string userNameToBeChecked)
        {
            string sql = "SELECT COUNT(Id) FROM [User] WHERE [Username] = @userName COLLATE NOCASE;";
            var query = this._DbContext.Database.SqlQuery<long>(
                sql,
                new SQLiteParameter("@userName") { Value = userNameToBeChecked ?? string.Empty });
            long count = query.First();
            return count > 0;
        }

        /// <summary>
        /// Gets the full name (display name) of the user
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// The full name (display name) of the user
        /// </returns>
        public string GetUserFullName(string userName)
        {
            User user = this.SearchUserByUsername(userName);
            return user?.FullName;
        }

        /// <summary>
        /// The get current login user.
        /// </summary>
        /// <returns>
        /// The <see cref="User"/>.
        /// </returns>
        public User GetCurrentLoginUser()
        {
            return UserSession.CurrentLoginUser;
        }

        /// <summary>
        /// Gets the remaining locked duration of the specific user in minutes.
        /// </summary>
        /// <param name="username">The username to be queried.</param>
        /// <param name="accountPolicyRepo">The account policy repo.</param>
        /// <returns>
        /// The the remaining locked duration user in minutes.
        /// </returns>
        public int GetRemainingLockedDurationInMinutes(string username, IAccountPolicyRepository accountPolicyRepo)
        {
            User user = this.SearchUserByUsername(username);
            if (user == null || user.LockedTimeInUtc == null)
            {
                return 0;
            }

            var requiredSettingsItems =
                new List<AccountPolicySettingItemId>
                    {
                        AccountPolicySettingItemId.EnableAccountLock, 
                        AccountPolicySettingItemId.LockoutDurationInMinutes
                    };
            var settingsList = accountPolicyRepo.GetSettings(requiredSettingsItems);

            bool isAccountLockEnabled =
                bool.Parse(settingsList[AccountPolicySettingItemId.EnableAccountLock]);
            int lockoutDurationInMinutesFromDb =
                int.Parse(settingsList[AccountPolicySettingItemId.LockoutDurationInMinutes]);

            // The settings are parsed before this check, so a missing or malformed value throws
            // even when locking is disabled. A lock time left on a user reports 0 here once
            // locking is turned off.
            if (!isAccountLockEnabled)
            {
                return 0;
            }

            DateTime lockTime = user.LockedTimeInUtc.Value;
            TimeSpan lockDuration = DateTime.UtcNow - lockTime;

            // The elapsed minutes are truncated before subtracting, so the result rounds up. With
            // a 15-minute policy and 3.7 minutes elapsed this returns 15 - 3 = 12. The result is
            // clamped so it never goes below zero.
            return Math.Max(lockoutDurationInMinutesFromDb - (int)lockDuration.TotalMinutes, 0);
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="newPassword">The new password.</param>
        public void ChangePassword(string userId, string newPassword)
        {
            byte[] newSalt = SaltedHash.NewSalt();
            byte[] newSaltedHash = SaltedHash.SaltedHash256(newPassword, newSalt);
            // If no user has this id, the user.Salt lines below throw.
            User user = this.SearchUserById(userId);

            // The current salt and hash are archived before being replaced, so IsPasswordUsed can
            // reject reusing this password. The archive row is written straight to the database,
            // before SaveChanges, so it is stored even if the later save fails.
            const string InsertPasswordHistorySql =
                @"INSERT INTO [PasswordHistory] ([Salt], [SaltedHash], [UserId], [CreationTimeInUtc])
                        VALUES (@Salt, @SaltedHash, @UserId, @CurrentTimeInUtc); ";

            DateTime currentTime = DateTime.UtcNow;
            SQLiteParameter[] parameters =
                {
                    new SQLiteParameter("@Salt") { Value = user.Salt }, 
                    new SQLiteParameter("@SaltedHash") { Value = user.SaltedHash }, 
                    new SQLiteParameter("@UserId") { Value = userId }, 
                    new SQLiteParameter("@CurrentTimeInUtc") { Value = currentTime }
                };
            this._DbContext.Database.ExecuteSqlCommand(InsertPasswordHistorySql, parameters.ToArray());

            user.Salt = newSalt;
            user.SaltedHash = newSaltedHash;
            // Setting the change time starts the expiry clock in CheckPasswordExpiration. A user
            // who has never changed the password has no value here and never expires.
            user.LastPasswordChangedTimeInUtc = currentTime;
            this._DbContext.Entry(user).State = EntityState.Modified;

            this._DbContext.SaveChanges();
        }

        /// <summary>
        /// Determines whether the specified password was used before in history
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="password">The password.</param>
        /// <returns>True if the password was used before, false if not.</returns>
        public bool IsPasswordUsed(string userId, string password)
        {
            // The current password counts as used, as well as every archived one.
            bool sameAsCurrent = this.IsPasswordCorrect(userId, password);
            if (sameAsCurrent)
            {
                return true;
            }

            const string Sql = "SELECT * FROM [PasswordHistory] WHERE [UserId]=@UserId;";
            SQLiteParameter parameter = new SQLiteParameter("@UserId") { Value = userId };

            // Read password history from database and compare
            List<PasswordHistory> pwdHistoryList =
                this._DbContext.Database.SqlQuery<PasswordHistory>(Sql, parameter).ToList();
            foreach (PasswordHistory passwordHistory in pwdHistoryList)
            {
                // Each history row is hashed with its own stored salt, because each row has a
                // different salt.
                byte[] saltedHashFromStr = SaltedHash.SaltedHash256(password, passwordHistory.Salt);
                if (saltedHashFromStr.SequenceEqual(passwordHistory.SaltedHash))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the provided password is the correct password of user.
        /// </summary>
        /// <param name="userId">The id of the user.</param>
        /// <param name="password">The password to verify.</param>
        /// <returns>
        /// True if the password verification passed, false if not.
        /// </returns>
        public bool IsPasswordCorrect(string userId, string password)
        {
            User user = this.SearchUserById(userId);
            if (user == null)
            {
                return false;
            }

            byte[] saltedHashBeenComputed = SaltedHash.SaltedHash256(password, user.Salt);
            bool passwordIsCorrect = saltedHashBeenComputed.SequenceEqual(user.SaltedHash);

            return passwordIsCorrect;
        }

        /// <summary>
        /// Determines whether the password of the user is expired.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="accountPolicyRepo">The account policy repo.</param>
        /// <returns>
        /// True if the password is expired, false if not.
        /// </returns>
        public bool IsPasswordExpired(string userName, IAccountPolicyRepository accountPolicyRepo)
        {
            bool isPasswordExpired;
            bool shallShowReminder;
            int willExpireInDays;

            this.CheckPasswordExpiration(userName, accountPolicyRepo, out isPasswordExpired, out shallShowReminder, out willExpireInDays);
            return isPasswordExpired;
        }

        /// <summary>
        /// Determines whether the password expire reminder should be shown to user
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="willExpireInDays">The will expire in days.</param>
        /// <param name="accountPolicyRepo">The account policy repo.</param>
        /// <returns>True if the reminder should be shown, false if not.</returns>
        public bool ShouldShowPasswordExpireReminder(string userName, out int willExpireInDays, IAccountPolicyRepository accountPolicyRepo)
        {
            bool isPasswordExpired;
            bool shallShowReminder;

            this.CheckPasswordExpiration(userName, accountPolicyRepo, out isPasswordExpired, out shallShowReminder, out willExpireInDays);
            return shallShowReminder;
        }

        /// <summary>
        /// Determines whether the user has signed in the application.
        /// </summary>
        /// <param name="userId">The id of the user to be checked.</param>
        /// <returns>
        /// True if the user has signed in, false if not.
        /// </returns>
        public bool HasUserSignedIn(string userId)
        {
            // A user counts as signed in once a last login time has been stored, which Login sets
            // on every successful sign-in.
            const string Sql = "SELECT COUNT([Id]) FROM [User] WHERE ([Id] = @userId) AND [LastLoginTimeInUtc] NOT NULL;";
            SQLiteParameter param = new SQLiteParameter("@userId") { Value = userId };
            long count = this._DbContext.Database.SqlQuery<long>(Sql, param).First();
            return count > 0;
        }

        /// <summary>
        /// Validates the provided username and password for login.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="accountPolicyRepo">Repository object containing account policy settings</param>
        /// <returns>The result of the login.</returns>
        public LoginResult Login(string username, string password, IAccountPolicyRepository accountPolicyRepo)
        {
            // Validate whether the username/password is empty string or null.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return LoginResult.InvalidUsernameOrPassword;
            }

            // Search for the user with the provided username.
            User loginUser = this.SearchUserByUsername(username);
            if (loginUser == null)
            {
                return LoginResult.InvalidUsernameOrPassword;
            }

            // Check whether the user is locked.
            var requiredSettingsItems =
                new List<AccountPolicySettingItemId>
                    {
                        AccountPolicySettingItemId.EnableAccountLock, 
                        AccountPolicySettingItemId.LockoutDurationInMinutes, 
                        AccountPolicySettingItemId.MaxLoginAttemptsTimes
                    };
            var settingsList = accountPolicyRepo.GetSettings(requiredSettingsItems);

            bool isAccountLockEnabled =
                bool.Parse(settingsList[AccountPolicySettingItemId.EnableAccountLock]);
            int lockoutDurationInMinutesFromDb =
                int.Parse(settingsList[AccountPolicySettingItemId.LockoutDurationInMinutes]);
            int maxLoginAttemptsTimesFromDb =
                int.Parse(settingsList[AccountPolicySettingItemId.MaxLoginAttemptsTimes]);

            // A disabled account is rejected before the password is checked, and no failure is
            // recorded for it.
            switch (loginUser.Status)
            {
                case AccountStatus.Disabled:
                    {
                        return LoginResult.UserIsDisabled;
                    }

                case AccountStatus.Locked:
                    {
                        // Locked users are only unlocked lazily, on their next sign-in attempt
                        // after the lockout period. If unlocking succeeds, the switch falls
                        // through to the normal password check.
                        bool isAbleToUnlockUser = this.TryUnlockUser(loginUser, lockoutDurationInMinutesFromDb);
                        if (!isAbleToUnlockUser)
                        {
                            return LoginResult.UserIsLocked;
                        }

                        break;
                    }
            }

            // Validate the password.
            bool isPasswordCorrect = this.IsPasswordCorrect(loginUser.Id, password);
            if (!isPasswordCorrect)
            {
                // Save the failed login into database
                DateTime loginTimestamp = DateTime.UtcNow;
                RecentFailedLogin failedLogin = new RecentFailedLogin
                                                    {
                                                        UserId = loginUser.Id,
                                                        LoginTimeInUtc = loginTimestamp
                                                    };
                this._DbContext.RecentFailedLogins.Add(failedLogin);
                this._DbContext.SaveChanges();

                // Lock the user if reach the maximum failed login attempts
                if (isAccountLockEnabled)
                {
                    bool isAccountLocked = this.TryLockUser(loginUser, maxLoginAttemptsTimesFromDb, loginTimestamp);
                    if (isAccountLocked)
                    {
                        return LoginResult.UserIsLocked;
                    }
                }

                return LoginResult.InvalidUsernameOrPassword;
            }

            // Check whether the password is expired.
            bool isPasswordExpired = this.IsPasswordExpired(loginUser.Username, accountPolicyRepo);
            if (isPasswordExpired)
            {
                return LoginResult.PasswordExpired;
            }

            // Set the user's last login time and login status
            UserSession.CurrentLoginUser = loginUser;
            loginUser.LastLoginTimeInUtc = DateTime.UtcNow;

            // Remove the out-of-date failed login records.
            this.RemoveOutOfDateLoginLogRecords(loginUser);

            // Save to database
            this._DbContext.Entry(loginUser).State = EntityState.Modified;
            this._DbContext.SaveChanges();

            return LoginResult.Successful;
        }

        /// <summary>
        /// Log out and clear the user session information.
        /// </summary>
        public void Logout()
        {
            UserSession.CurrentLoginUser = null;
        }

        /// <summary>
        /// Unlock the user who is locked
        /// </summary>
        /// <param name="userId">The id of the user to be unlocked.</param>
        public void UnlockUser(string userId)
        {
            User user = this._DbContext.Users.FirstOrDefault(x => x.Id == userId);
            if (user != null)
            {
                // Only the status is reset. LockedTimeInUtc stays set, and TryLockUser then counts
                // only failures made after it.
                user.Status = AccountStatus.Enabled;
                this._DbContext.Entry(user).State = EntityState.Modified;
                this._DbContext.SaveChanges();
            }
        }

        /// <summary>
        /// The get all roles.
        /// </summary>
        /// <returns>The list of roles.</returns>
        public IReadOnlyCollection<Role> GetAllRoles()
        {
            return this._DbContext.Roles.ToList().AsReadOnly();
        }

        /// <summary>
        /// The has permission.
        /// </summary>
        /// <param name="userId">The id of the user to be queried.</param>
        /// <param name="permissionId">The id of the permission.</param>
        /// <returns>True if the user have the assigned permission.</returns>
        public bool HasPermission(string userId, string permissionId)
        {
            var user = this.SearchUserById(userId);
            // If no user has this id, user is null here and the loop throws. The permission id is
            // compared ignoring case.
            foreach (var role in user.Roles)
            {
                foreach (var permission in role.Permissions)
                {
                    if (StringEx.EqualOrdinal(permissionId, permission.Id, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Search for the user whose user id is the same as the provided user id.
        /// </summary>
        /// <param name="userId">The user id to search for.</param>
        /// <returns>
        /// The user if found, null if not.
        /// </returns>
        private User SearchUserById(string userId)
        {
            return this._DbContext.Users.FirstOrDefault(x => x.Id == userId);
        }

        /// <summary>
        /// Checks whether the locked user has met the requirement for unlock.
        /// </summary>
        /// <param name="loginUser">The user to be checked.</param>
        /// <param name="lockoutDurationInMinutesFromDb">Locked duration from database account policy.</param>
        /// <returns>True if the user is being unlocked, false if not.</returns>
        private bool TryUnlockUser(User loginUser, int lockoutDurationInMinutesFromDb)
        {
            DateTime? locedTimeInUtc = loginUser.LockedTimeInUtc;
            DateTime currentTimeInUtc = DateTime.UtcNow;
            // A Locked user without a lock time was locked by hand rather than by TryLockUser, so
            // it stays locked until UnlockUser is called.
            if (!locedTimeInUtc.HasValue)
            {
                return false;
            }

            double lockoutDurationInMinutes = (currentTimeInUtc - locedTimeInUtc.Value).TotalMinutes;
            // Elapsed time is compared in fractional minutes, so with a 15-minute policy a user
            // locked 14.9 minutes ago stays locked. The caller then treats the account as Enabled
            // and goes on to check the password in the same attempt.
            if (lockoutDurationInMinutes >= lockoutDurationInMinutesFromDb)
            {
                loginUser.Status = AccountStatus.Enabled;
                this._DbContext.Entry(loginUser).State = EntityState.Modified;
                this._DbContext.SaveChanges();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether the user shall be locked.
        /// </summary>
        /// <param name="loginUser">The user to be checked.</param>
        /// <param name="maxLoginAttemptsTimesFromDb">The maximum login attempts times from database account policy.</param>
        /// <param name="loginTimestamp">The login timestamp.</param>
        /// <returns>True if the user is being locked, false if not.</returns>
        private bool TryLockUser(User loginUser, int maxLoginAttemptsTimesFromDb, DateTime loginTimestamp)
        {
            // Query for login attempt times
            const int RecentFailedLoginPeriodInMinutes = 5;
            // Adds one minute to the five-minute window, so failures from the last six minutes
            // before loginTimestamp are counted. For example, a failure at 10:00 and a new one at
            // 10:05:30 both fall inside the window that starts at 09:59:30.
            const double CalculateTimeFluctuation = 1d;
            DateTime startCountingTime = loginTimestamp.AddMinutes(
                (RecentFailedLoginPeriodInMinutes + CalculateTimeFluctuation) * -1);
            // Failures at or before LockedTimeInUtc are excluded, so failures from before an
            // earlier lock never count toward a new one. Take caps the set at the limit, so Count
            // below never exceeds maxLoginAttemptsTimesFromDb and the >= test means "reached".
            var failedLoginLogInRecentPeriod =
                loginUser.RecentFailedLogins.Where(
                    failedLogin => failedLogin.LoginTimeInUtc >= startCountingTime
                                   && (loginUser.LockedTimeInUtc == null
                                       || failedLogin.LoginTimeInUtc > loginUser.LockedTimeInUtc.Value)).OrderByDescending(
                        failedLogin => failedLogin.Id).Take(
                            maxLoginAttemptsTimesFromDb);

            // Reach maximum failed login attempts, lock the account.
            if (failedLoginLogInRecentPeriod.Count() >= maxLoginAttemptsTimesFromDb)
            {
                loginUser.Status = AccountStatus.Locked;
                // The lock time is the timestamp of the failed attempt that triggered the lock,
                // not the current time. TryUnlockUser and GetRemainingLockedDurationInMinutes
                // measure the lockout from this value.
                loginUser.LockedTimeInUtc = loginTimestamp;
                this._DbContext.Entry(loginUser).State = EntityState.Modified;
                this._DbContext.SaveChanges();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Remove out dated login log records
        /// </summary>
        /// <param name="user">The user.</param>
        private void RemoveOutOfDateLoginLogRecords(User user)
        {
            // This method is designed to prevent excessive number of records staying in database.
            const int LoginLogTimeLimit = 1;

            DateTime currentTimeInUtc = DateTime.UtcNow;
            // Records older than one day before now are removed. Recent failures are kept, so the
            // lock window in TryLockUser still sees them.
            DateTime startTimeThreshold = currentTimeInUtc.AddDays(-1 * LoginLogTimeLimit);
            var archiveFailedLogins =
                user.RecentFailedLogins.Where(loginLog => loginLog.LoginTimeInUtc < startTimeThreshold).OrderBy(
                    loginLog => loginLog.Id);

            // Remove
            this._DbContext.RecentFailedLogins.RemoveRange(archiveFailedLogins);
        }

        /// <summary>
        /// Check whether the password is expired or will expire
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="accountPolicyRepo">The account policy repo.</param>
        /// <param name="isPasswordExpired">True if the password is expired.</param>
        /// <param name="shallShowReminder">True if password shall be expired within the reminder range.</param>
        /// <param name="willExpireInDays">The will expire in days count.</param>
        private void CheckPasswordExpiration(
            string userName,
            IAccountPolicyRepository accountPolicyRepo,
            out bool isPasswordExpired,
            out bool shallShowReminder,
            out int willExpireInDays)
        {
            isPasswordExpired = false;
            shallShowReminder = false;
            willExpireInDays = 0;

            User user = this.SearchUserByUsername(userName);
            if (user == null)
            {
                return;
            }

            var requiredSettingsItems =
                new List<AccountPolicySettingItemId>
                    {
                        AccountPolicySettingItemId.EnablePasswordExpiration, 
                        AccountPolicySettingItemId.PasswordExpiredInDays, 
                        AccountPolicySettingItemId.PasswordExpiredReminderBeforeDays
                    };
            var settingsList = accountPolicyRepo.GetSettings(requiredSettingsItems);

            bool isPasswordExpirationEnabled =
                bool.Parse(settingsList[AccountPolicySettingItemId.EnablePasswordExpiration]);
            int passwordExpiredInDays = int.Parse(settingsList[AccountPolicySettingItemId.PasswordExpiredInDays]);
            int passwordExpiredReminderBeforeDays =
                int.Parse(settingsList[AccountPolicySettingItemId.PasswordExpiredReminderBeforeDays]);

            // The settings are parsed before this check, so a malformed value throws even when
            // expiry is disabled.
            if (!isPasswordExpirationEnabled)
            {
                return;
            }

            DateTime? lastPasswordChangedTimeInUtc = user.LastPasswordChangedTimeInUtc;
            if (!lastPasswordChangedTimeInUtc.HasValue)
            {
                return;
            }

            // Make all calculation in UTC.
            TimeSpan passwordDuration = DateTime.UtcNow - lastPasswordChangedTimeInUtc.Value;
            isPasswordExpired = passwordDuration.TotalDays >= passwordExpiredInDays;
            // The reminder starts this many days before expiry, and stays true once the password
            // has expired. For example, with a 90-day expiry and a 7-day reminder, it shows from
            // day 83.
            shallShowReminder = passwordDuration.TotalDays >= passwordExpiredInDays - passwordExpiredReminderBeforeDays;
            // Days are truncated. At 85.6 days out of 90 this gives 5, and it turns negative after
            // expiry.
            willExpireInDays = passwordExpiredInDays - (int)passwordDuration.TotalDays;
        }
    }
}
