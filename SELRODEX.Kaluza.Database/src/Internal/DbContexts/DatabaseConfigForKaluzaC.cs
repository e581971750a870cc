/*
 * Supplies the KaluzaC folder, file name and password to DatabaseConfiguration. The base class
 * then places the folder under the common application data directory and builds the connection
 * string.
 */
namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal class DatabaseConfigForKaluzaC : DatabaseConfiguration
    {
        private const string DbRelativePathForKaluzaC = @"Oblerel Dorvinia\Kaluza C\Database";
        private const string DefaultDbNameForKaluzaC = "KaluzaC.db";
        private const string DbPasswordForKaluzaC = "<db-password-c>";

        public DatabaseConfigForKaluzaC() :
            base(DbRelativePathForKaluzaC, DefaultDbNameForKaluzaC, DbPasswordForKaluzaC)
        {
        }
    }
}
