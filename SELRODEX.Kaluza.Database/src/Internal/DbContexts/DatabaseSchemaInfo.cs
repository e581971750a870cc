namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal class DatabaseSchemaInfo
    {
        public static readonly int LatestSchemaVersion = 1;
    }
}
