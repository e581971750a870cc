/*
 * Drops and recreates the test database on every initialization, unlike the production
 * initializers, which do so only when the model changes. It then loads the preset data and the
 * schema version.
 */
using System.Data.Entity;
using SELRODEX.Kaluza.Database.Internal.DbContexts;
using SELRODEX.Kaluza.Database.Internal.DbContexts.Tests;
using SELRODEX.Kaluza.Database.Internal.Extensions;
using SQLite.CodeFirst;

namespace SELRODEX.Kaluza.Database.Internal.DbInitializer
{
    /// <summary>
    /// To facility Unit tests which need to work out
    /// </summary>
    internal class TestDbInitializer : SqliteDropCreateDatabaseAlways<TestDbContext>
    {
        public TestDbInitializer(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        /// <summary>
        /// Unlike the KaluzaA and KaluzaC initializers, this Seed does not call base.Seed before
        /// loading the preset data.
        /// </summary>
        protected override void Seed(TestDbContext context)
        {
            DbPresetData.AddPresetDataToDb(context);
            context.Database.UpdateDatabaseVersion(DatabaseSchemaInfo.LatestSchemaVersion);
        }
    }
}
