/*
 * Defines the shared Entity Framework model over a SQLite connection. The constructor wraps the
 * given connection string in a new SQLiteConnection. OnModelCreating registers the entity mappings
 * and then hands the same builder to a subclass hook, which picks the database initializer for
 * that context type. The DbSets are the tables callers query directly.
 */
using System.Data.Entity;
using SELRODEX.Kaluza.Database.Internal.Mapping;
using SELRODEX.Kaluza.Entities.AuditTrail;
using SELRODEX.Kaluza.Entities.UserConfigs;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SQLite.CodeFirst;
using System.Data.Entity.ModelConfiguration;
using System.Data.SQLite;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal abstract class AppDbContext : DbContext
    {
        /// <summary>
        /// With contextOwnsConnection left at true, disposing the context also disposes the
        /// SQLiteConnection created here.
        /// </summary>
        internal AppDbContext(string connectionString, bool contextOwnsConnection = true) : 
            base(new SQLiteConnection(connectionString), contextOwnsConnection)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Configurations.Add(new PermissionMap());
            modelBuilder.Configurations.Add(new AccountPolicySettingMap());
            modelBuilder.Configurations.Add(new RecentFailedLoginMap());
            modelBuilder.Configurations.Add(new RoleMap());
            modelBuilder.Configurations.Add(new UserMap());
            modelBuilder.Configurations.Add(new PasswordHistoryMap());
            modelBuilder.Configurations.Add(new UserConfigurationMap());
            modelBuilder.Configurations.Add(new UserManagementAuditHistoryMap());
            // The hook runs after every mapping is added, so the initializer receives a builder
            // that already holds the complete model.
            OnModelCreatingSetupDatabaseInitializer(modelBuilder);
        }

        protected abstract void OnModelCreatingSetupDatabaseInitializer(DbModelBuilder modelBuilder);

    #region Tables
        /// <summary>
        /// PasswordHistory and UserManagementAuditHistory are mapped in OnModelCreating but have no
        /// DbSet of their own here.
        /// </summary>
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<Permission> Permissions { get; set; }
        public virtual DbSet<AccountPolicySetting> AccountPolicySettings { get; set; }
        public virtual DbSet<UserConfiguration> UserConfigurations { get; set; }
        public virtual DbSet<RecentFailedLogin> RecentFailedLogins { get; set; }
    #endregion
    }
}
