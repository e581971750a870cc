/*
 * Sets up one throwaway SQLite database for every test class in the database collection. The
 * constructor makes a temporary folder and builds the analysis-mode connection string by
 * reflection through the database assembly's internal configuration types. It strips the string's
 * password, writes it into the helper's static production connection-string field, then switches
 * the application mode. Tests add users and open repositories through the static helpers, and
 * Count runs raw SQL on the same file. xUnit creates the fixture once for the collection and
 * disposes it after the collection's last test.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.UserMgnt;
using SELRODEX.Kaluza.Entities.UserMgnt;
using Xunit;

namespace SELRODEX.Kaluza.CFR.UserMgnt.Tests
{
    /// <summary>
    /// Runs the program in the analysis mode on a new database file in a temporary folder: the
    /// mode's connection string is set before the database is first opened.
    /// </summary>
    public sealed class TempDatabase : IDisposable
    {
        public TempDatabase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "UserMgnt_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var database = typeof(RepositoryFactory).Assembly;
            // The true argument lets Activator use the type's nonpublic constructor.
            // DbConnectionString is read only after DbLocation points at the temporary folder.
            var configuration = Activator.CreateInstance(database.GetType("SELRODEX.Kaluza.Database.Internal.DbContexts.DatabaseConfigForKaluzaA"), true);
            configuration.GetType().GetProperty("DbLocation").SetValue(configuration, Folder);

            // Linux's SQLite interop library has no encryption, so the connection goes without the
            // password.
            var builder = new SQLiteConnectionStringBuilder((string)configuration.GetType().GetProperty("DbConnectionString").GetValue(configuration));
            builder.Remove("Password");
            ConnectionString = builder.ConnectionString;
            database.GetType("SELRODEX.Kaluza.Database.Internal.DbContexts.DatabaseConfigurationHelper")
                .GetField("_productionDbConnectionString4KaluzaA", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, ConnectionString);
            ApplicationMode.CurrentMode = KaluzaModes.Analysis;
        }

        public string Folder { get; }

        public string ConnectionString { get; }

        public static IUserRepository Users()
        {
            return RepositoryFactory.CreateUserRepository();
        }

        /// <summary>
        /// Adds an enabled operator with the given password and returns it as stored.
        /// </summary>
        public static User AddUser(string username, string password)
        {
            using (var repo = Users())
            {
                // Ids are 32 upper-case hex digits. Every role named Operator is attached; if none
                // is found, the user is created without roles.
                var user = new User { Id = Guid.NewGuid().ToString("N").ToUpperInvariant(), Username = username, FullName = username, Status = AccountStatus.Enabled };
                foreach (var role in repo.GetAllRoles())
                {
                    if (role.Name == "Operator")
                    {
                        user.Roles.Add(role);
                    }
                }

                repo.CreateUser(user, password);
                // The user is read back by name, so the caller gets the stored record rather than
                // the object built here.
                return repo.GetUserByUsername(username);
            }
        }

        public long Count(string sql, string userId)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@userId", userId);
                return (long)command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            UserSession.CurrentLoginUser = null;
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<TempDatabase>
    {
    }
}
