/*
 * Serves user, login, role, permission and password requests by handing each one to a
 * UserDbAccessor built over the repository's database context. Every public method takes the
 * static DbSyncLock.Locker, calls the accessor inside it, and turns any exception into the one
 * returned by SQLiteExceptionUtils.ToDatabaseAccessException. Login, lockout and password-expiry
 * calls also pass an account-policy repository, created by RepositoryFactory on first use unless
 * one was set. Two subclasses choose the context: each one's parameterless constructor creates the
 * Kaluza.A or Kaluza.C context, and its internal constructor accepts any AppDbContext.
 */
namespace SELRODEX.Kaluza.Database.Repositories.UserMgnt.Internal {
    using SELRODEX.Kaluza.Database.Internal.DbContexts;
    using SELRODEX.Kaluza.Database.Repositories.AccountPolicy;
    using SELRODEX.Kaluza.Database.Repositories.Internal;
    using SELRODEX.Kaluza.Database.Repositories.UserMgnt.Internal.DbAccessor;
    using SELRODEX.Kaluza.Entities.UserMgnt;
    using SELRODEX.Kaluza.Database.Internal.Utils;
    using System.Collections.Generic;

    /// <summary>
    /// Abstract: instances come from subclasses, such as the two below, that supply the database
    /// context.
    /// </summary>
    internal abstract class UserRepository : RepositoryBase, IUserRepository {

        /// <summary>
        /// Built once in the constructor; every public method routes its database work through this
        /// accessor.
        /// </summary>
        private readonly UserDbAccessor _DbAccessor;
        /// <summary>
        /// Backing field for AccountPolicyRepo; stays null until the first get or an explicit set.
        /// </summary>
        private IAccountPolicyRepository _AccountPolicyRepo;
        /// <summary>
        /// Lazy: the first get creates the repository through RepositoryFactory, and the setter
        /// lets code in this assembly put in another instance before or after that.
        /// </summary>
        internal IAccountPolicyRepository AccountPolicyRepo
        {
            get
            {
                // Because of this null check, setting the property to null makes the next get
                // create a new repository.
                if (_AccountPolicyRepo == null)
                {
                    // Every read of AccountPolicyRepo in this class happens inside
                    // lock(DbSyncLock.Locker), so this creation runs under that lock.
                    _AccountPolicyRepo = RepositoryFactory.CreateAccountPolicyRepository();
                }

                return _AccountPolicyRepo;
            }
            set
            {
                _AccountPolicyRepo = value;
            }
        }

        #region constructor

        /// <summary>
        /// The base constructor runs first, so base.DbContext is ready when the accessor is built
        /// over it.
        /// </summary>
        protected UserRepository(AppDbContext dbContext) : base(dbContext)
        {
            _DbAccessor = new UserDbAccessor(base.DbContext);
        }

        #endregion

        #region Methods to user

        /// <summary>
        /// Creates the user and its password in one accessor call, under the shared lock.
        /// </summary>
        public void CreateUser(User user, string password)
        {
            try
            {
                // Locker is reached through the type name, so one object is shared by all
                // instances and both subclasses; calls locking it run one at a time.
                lock (DbSyncLock.Locker)
                {
                    _DbAccessor.CreateUser(user, password);
                }
            }
            catch (System.Exception ex)
            {
                // Catches every exception type, not only SQLite ones, so callers only see what
                // ToDatabaseAccessException returns; each method below wraps its call the same
                // way.
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Same lock-and-convert steps as CreateUser; the accessor applies the change.
        /// </summary>
        public void ModifyUser(User user)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    _DbAccessor.ModifyUser(user);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Deletion is keyed by user id; the accessor decides what happens to related data.
        /// </summary>
        public void DeleteUser(string userId)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    _DbAccessor.DeleteUser(userId);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Returning from inside the lock still releases it, because lock expands to try/finally.
        /// </summary>
        public User GetUserById(string userId)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.GetUserById(userId);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Delegates to the accessor's SearchUserByUsername, so how names are matched, and what
        /// comes back when none match, are decided there.
        /// </summary>
        public User GetUserByUsername(string userName)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.SearchUserByUsername(userName);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// The list is returned after the lock is released, so callers read it without holding
        /// DbSyncLock.
        /// </summary>
        public IReadOnlyList<User> GetAllUsers()
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.GetAllUsers();
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Holds the lock only for this check; a later CreateUser takes the lock again separately.
        /// </summary>
        public bool IsUsernameOccupied(string userNameToBeChecked)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.IsUsernameOccupied(userNameToBeChecked);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Keyed by user name, unlike GetUserById, which takes an id.
        /// </summary>
        public string GetUserFullName(string userName)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.GetUserFullName(userName);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        #endregion

        #region Methods to login session

        /// <summary>
        /// Takes no argument: the accessor decides which user counts as logged in.
        /// </summary>
        public User GetCurrentLoginUser()
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.GetCurrentLoginUser();
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// The first login may create the account-policy repository here, inside the lock; the
        /// accessor gets it alongside the credentials.
        /// </summary>
        public LoginResult Login(string username, string password)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.Login(username, password, AccountPolicyRepo);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// No user argument; which session ends is up to the accessor, as with GetCurrentLoginUser.
        /// </summary>
        public void Logout()
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    _DbAccessor.Logout();
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Keyed by user id, while GetRemainingLockedDurationInMinutes takes a user name.
        /// </summary>
        public void UnlockUser(string userId)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    _DbAccessor.UnlockUser(userId);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        #endregion

        #region Methods to role

        /// <summary>
        /// Roles come straight from the accessor, under the same lock.
        /// </summary>
        public IReadOnlyCollection<Role> GetAllRoles()
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.GetAllRoles();
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        #endregion

        #region Methods to permission

        /// <summary>
        /// A database failure surfaces as the converted exception rather than false, so callers
        /// cannot mistake an error for a denied permission.
        /// </summary>
        public bool HasPermission(string userId, string permissionId)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.HasPermission(userId, permissionId);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        #endregion

        #region Methods to Account Policy

        /// <summary>
        /// Keyed by user name; the accessor gets the policy repository so it can consult the stored
        /// policy settings.
        /// </summary>
        public int GetRemainingLockedDurationInMinutes(string username)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.GetRemainingLockedDurationInMinutes(username, AccountPolicyRepo);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        #endregion

        #region Methods to password

        /// <summary>
        /// Keyed by user id; the new password goes unchanged to the accessor.
        /// </summary>
        public void ChangePassword(string userId, string newPassword)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    _DbAccessor.ChangePassword(userId, newPassword);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Whether a password counts as used is decided by the accessor for the given user id.
        /// </summary>
        public bool IsPasswordUsed(string userId, string password)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.IsPasswordUsed(userId, password);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Checked against the user id, while Login takes a user name.
        /// </summary>
        public bool IsPasswordCorrect(string userId, string password)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.IsPasswordCorrect(userId, password);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// Keyed by user name; the accessor reads the stored policy settings through
        /// AccountPolicyRepo.
        /// </summary>
        public bool IsPasswordExpired(string userName)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.IsPasswordExpired(userName, AccountPolicyRepo);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        /// <summary>
        /// The out value is set by the accessor; if the accessor throws, the converted exception
        /// propagates and the caller gets no value.
        /// </summary>
        public bool ShouldShowPasswordExpireReminder(string userName, out int willExpireInDays)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.ShouldShowPasswordExpireReminder(userName, out willExpireInDays, AccountPolicyRepo);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        #endregion

        #region Methods for Kaluza.A to archive the output from A to Kaluza.C

        /// <summary>
        /// Keyed by user id, under the same lock as the other calls.
        /// </summary>
        public bool HasUserSignedIn(string userId)
        {
            try
            {
                lock (DbSyncLock.Locker)
                {
                    return _DbAccessor.HasUserSignedIn(userId);
                }
            }
            catch (System.Exception ex)
            {
                throw SQLiteExceptionUtils.ToDatabaseAccessException(ex);
            }
        }

        #endregion
    }


    // note: Need an assistance class to divide UserRepository to Kaluza.A & Kaluza.C
    internal class UserRepositoryForKaluzaA : UserRepository
    {
        #region constructor

        /// <summary>
        /// Creates a new AppDbContextForKaluzaA on each call and chains to the internal
        /// constructor.
        /// </summary>
        public UserRepositoryForKaluzaA()
            : this(new AppDbContextForKaluzaA())
        {
        }

        /// <summary>
        /// Accepts any AppDbContext, so code in this assembly can supply a context other than the
        /// Kaluza.A one.
        /// </summary>
        internal UserRepositoryForKaluzaA(AppDbContext dbContext)
            : base(dbContext)
        {
        }

        #endregion
    }

    // note: Need an assistance class to divide UserRepository to Kaluza.A & Kaluza.C
    internal class UserRepositoryForKaluzaC : UserRepository
    {
        #region constructor

        /// <summary>
        /// Creates a new AppDbContextForKaluzaC on each call and chains to the internal
        /// constructor.
        /// </summary>
        public UserRepositoryForKaluzaC()
            : this(new AppDbContextForKaluzaC())
        {
        }

        /// <summary>
        /// Accepts any AppDbContext, so code in this assembly can supply a context other than the
        /// Kaluza.C one.
        /// </summary>
        internal UserRepositoryForKaluzaC(AppDbContext dbContext)
            : base(dbContext)
        {
        }

        #endregion
    }
}
