/*
 * Declares database creation, a version number, a flag telling whether an upgrade is needed, and
 * an upgrade to the latest version.
 */
namespace SELRODEX.Kaluza.Database.Migrations
{
    public interface IDatabaseMigration
    {
        int DatabaseVersion { get; }

        void CreateDatabase();

        bool NeedToUpgradeDatabase { get; }
        void UpgradeDatabaseToLatest();
    }
}
