/*
 * Runs one prebuilt SQL script, the preset data for the latest schema version, against any context
 * it is given; the initializers call it from Seed.
 */
using SELRODEX.Kaluza.Database.Internal.DbContexts;
using SELRODEX.Kaluza.Database.Migrations.Internal.DbScripts;

namespace SELRODEX.Kaluza.Database.Internal.DbInitializer
{
    internal class DbPresetData
    {
        public static void AddPresetDataToDb(AppDbContext dbContext)
        {
            dbContext.Database.ExecuteSqlCommand(DatabaseScriptFiles.PresetDataForLatestVersion);
        }
    }
}
