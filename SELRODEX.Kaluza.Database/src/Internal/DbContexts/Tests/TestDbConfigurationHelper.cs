/*
 * Gives tests three things: the fixed test database's connection string, cached once per process;
 * that database's full path; and, on request, a fresh randomly named database.
 */
namespace SELRODEX.Kaluza.Database.Internal.DbContexts.Tests
{
    internal static class TestDbConfigurationHelper
    {
        private static string _testDbConnectionString;
        public static string TestDbConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(_testDbConnectionString))
                {
                    var dbConfigForTests = new DatabaseConfigForTests();
                    _testDbConnectionString = dbConfigForTests.DbConnectionString;
                }

                return _testDbConnectionString;
            }
        }

        /// <summary>
        /// This is rebuilt on each read and always names the fixed Test_Kaluza.db in the test
        /// folder.
        /// </summary>
        public static string TestDbFullPathName
        {
            get
            {
                var dbConfigForTests = new DatabaseConfigForTests();
                return dbConfigForTests.DbFileFullPathName;
            }
        }

        /// <summary>
        /// The path and the connection string come from one configuration object, so they name the
        /// same random file. Only the folder is created here; the file itself appears when a
        /// connection first opens it, because FailIfMissing is false.
        /// </summary>
        public static void BuildRandomDatabase(out string randomDbName, out string dbConnectionString)
        {
            var dbConfigForTests = new DatabaseConfigForTests();
            dbConfigForTests.GenerateRandomDbFile();

            randomDbName = dbConfigForTests.DbFileFullPathName;
            dbConnectionString = dbConfigForTests.DbConnectionString;
        }
    }
}
