/*
 * Recreates the KaluzaC database when the EF model changes, then runs the base seed, the
 * preset-data script and finally the user_version stamp. If the script throws, the version is not
 * written.
 */
using System.Data.Entity;
using SELRODEX.Kaluza.Database.Internal.DbContexts;
using SELRODEX.Kaluza.Database.Internal.Extensions;
using SQLite.CodeFirst;

namespace SELRODEX.Kaluza.Database.Internal.DbInitializer
{
    internal class DbInitializerForKaluzaC : SqliteDropCreateDatabaseWhenModelChanges<AppDbContextForKaluzaC>
    {
        public DbInitializerForKaluzaC(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        /// <summary>
        /// The base initializer calls Seed after it has created the database.
        /// </summary>
        protected override void Seed(AppDbContextForKaluzaC context)
        {
            base.Seed(context);

            DbPresetData.AddPresetDataToDb(context);
            context.Database.UpdateDatabaseVersion(DatabaseSchemaInfo.LatestSchemaVersion);
        }
    }
}
