using System.Linq;
using System.Data.Entity;

namespace SELRODEX.Kaluza.Database.Internal.Extensions
{
    internal static class DatabaseEx
    {
        private const string DatabaseUserVersionSql = @"PRAGMA user_version";

        public static int GetDatabaseVersion(this System.Data.Entity.Database database)
        {
            // user_version returns one row, 0 on a new file, so Single gets exactly one value.
            return database.SqlQuery<int>(DatabaseUserVersionSql).Single();
        }

        public static bool ExistsTable(this System.Data.Entity.Database database, string tableName)
        {
            var sqlScripts = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name={0}";
            // tableName is passed as a command parameter through the {0} placeholder, and the =
            // comparison with sqlite_master names is case-sensitive.
            return database.SqlQuery<int>(sqlScripts, tableName).SingleOrDefault() > 0;
        }

        public static void UpdateDatabaseVersion(this System.Data.Entity.Database database, int version)
        {
            database.ExecuteSqlCommand(CreateUpdateDatabaseVersionSqlStatement(version));
        }

        private static string CreateUpdateDatabaseVersionSqlStatement(int version)
        {
            return string.Format("{0} = {1} ", DatabaseUserVersionSql, version);
        }
    }
}
