/*
 * Turns a relative folder, a file name and a password into a SQLite file location and a connection
 * string. The constructor resolves the folder under the machine-wide common application data
 * directory, creates it if it is absent, and starts DbFileName at the default name.
 * DbFileFullPathName and DbConnectionString are recomputed on each read, so a subclass that
 * changes DbFileName afterwards gets the new name in both.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal abstract class DatabaseConfiguration
    {
        private string DbRelativePath { get; set; }
        private string DefaultDbName { get; set; }
        private string DbPassword { get; set; }
        public string DbLocation { get; set; }
        public string DbFileName { get; set; }

        protected DatabaseConfiguration(string dbRelativePath, string defaultDbName, string dbPassword)
        {
            DbRelativePath = dbRelativePath;
            DefaultDbName = defaultDbName;
            DbPassword = dbPassword;

            var commondAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var combinedPath = Path.Combine(commondAppData, DbRelativePath);

            // CreateDirectory would also succeed on an existing folder; the Exists check only
            // skips the call.
            if (!Directory.Exists(combinedPath))
            {
                Directory.CreateDirectory(combinedPath);
            }

            DbLocation = combinedPath;
            DbFileName = DefaultDbName;
        }

        public string DbConnectionString
        {
            get
            {
                // FailIfMissing false lets the first open create the file. Dates are written as
                // invariant-culture text and read back as UTC. ForeignKeys false leaves SQLite's
                // foreign key enforcement off. PageSize 4096 bytes times MaxPageCount 1073741823
                // pages caps the file at about 4 TiB.
                var sqlConnectionStringBuilder = new SQLiteConnectionStringBuilder
                {
                    DataSource = DbFileFullPathName,
                    Password = DbPassword,
                    FailIfMissing = false,
                    ForeignKeys = false,
                    DateTimeFormat = SQLiteDateFormats.InvariantCulture,
                    DateTimeKind = DateTimeKind.Utc,
                    SyncMode = SynchronizationModes.Full,
                    JournalMode = SQLiteJournalModeEnum.Delete,
                    PageSize = 4096,
                    CacheSize = 20480,
                    MaxPageCount = 1073741823
                };

                return sqlConnectionStringBuilder.ConnectionString;
            }
        }

        public string DbFileFullPathName
        {
            get { return Path.Combine(DbLocation, DbFileName); }
        }
    }
}
