namespace SELRODEX.Kaluza.Database.Tests
{
    using System;
    using System.Data.Entity;
    using System.Data.SQLite;
    using System.IO;
    using System.Reflection;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Repositories;

    /// <summary>
    /// Points both modes' databases at files in a temporary folder before the program first asks
    /// for their connection strings, which it builds once and keeps. Linux's SQLite interop library
    /// has no encryption, so these connections go without the password.
    /// </summary>
    internal static class TemporaryDatabases
    {
        private static readonly Assembly DatabaseAssembly = typeof(RepositoryFactory).Assembly;

        static TemporaryDatabases()
        {
            Folder = Path.Combine(Path.GetTempPath(), "KaluzaDatabaseTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            SetConnectionString("DatabaseConfigForKaluzaA", "_productionDbConnectionString4KaluzaA");
            SetConnectionString("DatabaseConfigForKaluzaC", "_productionDbConnectionString4KaluzaC");
        }

        public static string Folder { get; private set; }

        /// <summary>
        /// Runs the program in the mode, on the temporary database of that mode.
        /// </summary>
        public static void Use(KaluzaModes mode)
        {
            ApplicationMode.CurrentMode = mode;
        }

        /// <summary>
        /// Opens the mode's database with a new context and runs its initializer again, as a new
        /// start of the program does.
        /// </summary>
        public static void Reopen(KaluzaModes mode)
        {
            var contextType = DatabaseAssembly.GetType(
                "SELRODEX.Kaluza.Database.Internal.DbContexts.AppDbContextFor" + mode);
            using (var context = (DbContext)Activator.CreateInstance(contextType, true))
            {
                context.Database.Initialize(true);
            }
        }

        private static void SetConnectionString(string configurationType, string cacheField)
        {
            var configuration = Activator.CreateInstance(
                DatabaseAssembly.GetType("SELRODEX.Kaluza.Database.Internal.DbContexts." + configurationType), true);
            configuration.GetType().GetProperty("DbLocation").SetValue(configuration, Folder);
            var builder = new SQLiteConnectionStringBuilder(
                (string)configuration.GetType().GetProperty("DbConnectionString").GetValue(configuration));
            builder.Remove("Password");

            DatabaseAssembly.GetType("SELRODEX.Kaluza.Database.Internal.DbContexts.DatabaseConfigurationHelper")
                .GetField(cacheField, BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, builder.ConnectionString);
        }
    }
}
