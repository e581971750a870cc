/*
 * Recreates the KaluzaA database when the EF model changes and then fills it. After the base seed,
 * it runs the preset-data script and then stamps user_version with the latest schema version.
 * Because the version is written last, a failing script leaves the version unwritten.
 */
using System.Data.Entity;
using SELRODEX.Kaluza.Database.Internal.DbContexts;
using SELRODEX.Kaluza.Database.Internal.Extensions;
using SQLite.CodeFirst;

namespace SELRODEX.Kaluza.Database.Internal.DbInitializer
{
    /// <summary>
    /// To support seed test & demo data after the database schema is initialized
    /// </summary>
    internal class DbInitializerForKaluzaA : SqliteDropCreateDatabaseWhenModelChanges<AppDbContextForKaluzaA>
    {
        public DbInitializerForKaluzaA(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        /// <summary>
        /// The base initializer calls Seed after it has created the database.
        /// </summary>
        protected override void Seed(AppDbContextForKaluzaA context)
        {
            base.Seed(context);

            DbPresetData.AddPresetDataToDb(context);
            context.Database.UpdateDatabaseVersion(DatabaseSchemaInfo.LatestSchemaVersion);
        }
    }
}
