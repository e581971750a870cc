/*
 * Supplies the KaluzaA folder, file name and password to DatabaseConfiguration. The base class
 * then places the folder under the common application data directory and builds the connection
 * string.
 */
namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal class DatabaseConfigForKaluzaA : DatabaseConfiguration
    {
        private const string DbRelativePathForKaluzaA = @"Oblerel Dorvinia\Kaluza Analysis\Database";
        private const string DefaultDbNameForKaluzaA = "KaluzaA.db";
        private const string DbPasswordForKaluzaA = "<db-password-a>";
        
        public DatabaseConfigForKaluzaA() :
            base(DbRelativePathForKaluzaA, DefaultDbNameForKaluzaA, DbPasswordForKaluzaA)
        {

        }
    }
}
