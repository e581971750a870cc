/*
 * Points tests at their own folder and password, and prefixes each file name with Test_ so that a
 * test file never takes a production file's name. GenerateRandomDbFile swaps in a GUID-based name,
 * so each call gives a separate database file in the same folder.
 */
using System;
using System.Globalization;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts.Tests
{
    internal class DatabaseConfigForTests : DatabaseConfiguration
    {
        private const string DbRelativePath = @"Oblerel Dorvinia\Kaluza Test Database";
        private const string DefaultDbName = "Kaluza.db";
        private const string DbPassword = "<test-db-password>";
        private const string TestDbPrefix = "Test_";

        public DatabaseConfigForTests() : 
            base(DbRelativePath, DefaultDbName, DbPassword)
        {
            // This runs after the base constructor has set DbFileName to the default, so it
            // replaces it with Test_Kaluza.db.
            DbFileName = TestDbPrefix + DefaultDbName;
        }

        public void GenerateRandomDbFile()
        {
            // Format "N" gives 32 hex digits without hyphens, so the name becomes Test_ followed
            // by 32 upper-case hex digits, then _Kaluza.db.
            var randomDbGuid =
                Guid.NewGuid().ToString("N").ToUpper(CultureInfo.InvariantCulture);

            DbFileName = TestDbPrefix + randomDbGuid + "_" + DefaultDbName;
        }
    }
}
