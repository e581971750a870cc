namespace SELRODEX.Kaluza.Database.Tests
{
    using System;
    using System.Data.Entity;
    using System.Data.SQLite;
    using System.IO;
    using System.Reflection;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Internal.DbContexts;

    /// <summary>
    /// Points both modes' databases at files in a temporary folder before the program first asks
    /// for their connection strings, which it builds once and keeps. Linux's SQLite interop library
    /// has no encryption, so these connections go without the password.
    /// </summary>
    internal static class TemporaryDatabases
    {
        static TemporaryDatabases()
        {
            Folder = Path.Combine(Path.GetTempPath(), "KaluzaDatabaseTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Directory.Delete(Folder, true);
            SetConnectionString(new DatabaseConfigForKaluzaA(), "_productionDbConnectionString4KaluzaA");
            SetConnectionString(new DatabaseConfigForKaluzaC(), "_productionDbConnectionString4KaluzaC");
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
            using (DbContext context = mode == KaluzaModes.Analysis ? (DbContext)new AppDbContextForKaluzaA() : new AppDbContextForKaluzaC())
            {
                context.Database.Initialize(true);
            }
        }

        private static void SetConnectionString(DatabaseConfiguration configuration, string cacheField)
        {
            configuration.DbLocation = Folder;
            var builder = new SQLiteConnectionStringBuilder(configuration.DbConnectionString);
            builder.Remove("Password");

            typeof(DatabaseConfigurationHelper)
                .GetField(cacheField, BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, builder.ConnectionString);
        }
    }
}
