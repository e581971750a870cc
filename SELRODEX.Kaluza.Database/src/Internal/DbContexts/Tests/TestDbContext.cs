using System;
using System.Data.Entity;
using SELRODEX.Kaluza.Database.Internal.DbInitializer;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts.Tests
{
    /// <summary>
    /// To facility Unit tests which need to work out
    /// </summary>
    internal class TestDbContext : AppDbContext
    {
        #region Factory Method

        /// <summary>
        /// Create instance of this context, which could be customized to create a random database
        /// Auto database initialization is triggered during instance creation
        /// </summary>
        /// <param name="dropAndRecreateDb">If ask EF to drop database when the initilized</param>
        /// <param name="userRandomDb">If create a database with random database file name</param>
        public static TestDbContext CreateInstance(bool userRandomDb = true, bool dropAndRecreateDb = true)
        {
            // Stays null for the shared database, so Dispose never deletes it.
            string randomDbFileFullPathName = null;
            var connectionString = TestDbConfigurationHelper.TestDbConnectionString;
            if (userRandomDb)
            {
                // replace the previos connection string by the random one
                TestDbConfigurationHelper.BuildRandomDatabase(out randomDbFileFullPathName, out connectionString);
            }

            var dbContext = new TestDbContext(connectionString, dropAndRecreateDb, randomDbFileFullPathName);
            // Forcing initialization here drops, recreates and seeds the database before the
            // context is handed out.
            dbContext.Database.Initialize(true);
            
            return dbContext;
        }
        #endregion

        #region Ctor, and fields
        private readonly string _RandomDbName;
        private readonly bool _DropAndRecreateDb;

        // Only for ContextIsolator in TestUtils project
        public TestDbContext() : 
            this(TestDbConfigurationHelper.TestDbConnectionString, true)
        {}

        /// <summary>
        /// The random name must be kept so Dispose can delete that file.
        /// </summary>
        private TestDbContext(string connectionString, bool dropAndRecreateDb, string randomDbName = null) : 
            base(connectionString)
        {
            _RandomDbName = randomDbName;
            _DropAndRecreateDb = dropAndRecreateDb;
        }

        #endregion

        internal string DbFullPathName
        {
            // Falls back to the shared test file when no random file was used.
            get { return _RandomDbName ?? TestDbConfigurationHelper.TestDbFullPathName; }
        }

        protected override void OnModelCreatingSetupDatabaseInitializer(System.Data.Entity.DbModelBuilder modelBuilder)
        {
            // With dropAndRecreateDb false no initializer is set here, so the one last registered
            // for this context type, or EF's default, applies.
            if (_DropAndRecreateDb)
            {
                var initializer = new TestDbInitializer(modelBuilder);
                System.Data.Entity.Database.SetInitializer(initializer);
            }
        }

        // Overridden 'Dispose' method to support removing random database file
        protected override void Dispose(bool disposing)
        {
            // The base dispose runs first so the context's own connection is closed before the
            // pools are cleared.
            base.Dispose(disposing);

            // Clear the cached connection, otherwise the database file will be locked
            var sqLiteConnectionPool = System.Data.SQLite.SQLiteConnection.ConnectionPool;
            if (sqLiteConnectionPool != null)
            {
                sqLiteConnectionPool.ClearAllPools();
            }

            // If there is 'Test_' prefixed database file existed, remove it
            // This only occurs when EF rebuild the model schema
            GC.Collect();
            // Finalizes connection objects that still hold the file, so the delete below can
            // succeed.
            GC.WaitForFullGCComplete();
            if (!string.IsNullOrEmpty(_RandomDbName) && System.IO.File.Exists(_RandomDbName))
            {
                var tryTimes = 0;
                var fileDeleted = false;
                // Up to three attempts 300 ms apart; if all fail, the file is left behind and no
                // error is raised.
                while (tryTimes < 3 && !fileDeleted)
                {
                    try
                    {
                        System.IO.File.Delete(_RandomDbName);
                        fileDeleted = true;
                    }
                    catch (Exception)
                    {
                        fileDeleted = false;
                        tryTimes++;
                        System.Threading.Thread.Sleep(300);
                    }
                }
            }
        }
    }
}
