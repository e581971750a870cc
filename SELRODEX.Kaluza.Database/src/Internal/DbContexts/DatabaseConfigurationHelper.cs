/*
 * Hands out the production connection strings and file paths for the two Kaluza databases. Each
 * connection string is built on first read and cached in a static field for the rest of the
 * process. The full-path properties build a new configuration on every read. Every construction
 * also makes sure the database folder exists, so reading any of these properties can create a
 * directory.
 */
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal static class DatabaseConfigurationHelper
    {
        private static string _productionDbConnectionString4KaluzaA;
        private static string _productionDbConnectionString4KaluzaC;

        public static string ProductionDbConnStringForKaluzaA
        {
            get
            {
                // An unset (null) field triggers the build. Two threads reading at the same time
                // may both build the string, but they produce the same value.
                if (string.IsNullOrEmpty(_productionDbConnectionString4KaluzaA))
                {
                    var dbConfigForKaluzaA = new DatabaseConfigForKaluzaA();
                    _productionDbConnectionString4KaluzaA = dbConfigForKaluzaA.DbConnectionString;
                }

                return _productionDbConnectionString4KaluzaA;
            }
        }

        /// <summary>
        /// This value is not cached; each read constructs a DatabaseConfigForKaluzaA and returns
        /// its folder combined with the default file name.
        /// </summary>
        public static string ProductionDbFullPathNameForKaluzaA
        {
            get
            {
                var dbConfigForKaluzaA = new DatabaseConfigForKaluzaA();
                return dbConfigForKaluzaA.DbFileFullPathName;
            }
        }

        public static string ProductionDbConnStringForKaluzaC
        {
            get
            {
                // The same lazy caching as for KaluzaA, kept in a separate field.
                if (string.IsNullOrEmpty(_productionDbConnectionString4KaluzaC))
                {
                    var dbConfigForKaluzaC = new DatabaseConfigForKaluzaC();
                    _productionDbConnectionString4KaluzaC = dbConfigForKaluzaC.DbConnectionString;
                }

                return _productionDbConnectionString4KaluzaC;
            }
        }

        public static string ProductionDbFullPathNameForKaluzaC
        {
            get
            {
                var dbConfigForKaluzaC = new DatabaseConfigForKaluzaC();
                return dbConfigForKaluzaC.DbFileFullPathName;
            }
        }
    }
}
