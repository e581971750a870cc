/*
 * Picks the database by ApplicationMode.CurrentMode: Analysis gets a new AppDbContextForKaluzaA,
 * Clinical a new AppDbContextForKaluzaC, and any other mode throws NotSupportedException. Each
 * call creates its own context, which DbMaintenance, being a RepositoryBase, disposes when it is
 * disposed, since it is not one of DbContextInstance's shared contexts.
 */
namespace SELRODEX.Kaluza.Database.Maintenance
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Database.Internal.DbContexts;

    /// <summary>
    /// Creates the database maintenance of the mode in effect, as RepositoryFactory does for the
    /// repositories.
    /// </summary>
    public static class DataMaintenanceFactory
    {
        public static IDbMaintenance CreateDbMaintenance()
        {
            switch (ApplicationMode.CurrentMode)
            {
                case KaluzaModes.Analysis:
                    return new DbMaintenance(new AppDbContextForKaluzaA());
                case KaluzaModes.Clinical:
                    return new DbMaintenance(new AppDbContextForKaluzaC());
                default:
                    {
                        throw new NotSupportedException(string.Format("Does not support the mode '{0}'.", ApplicationMode.CurrentMode));
                    }
            }
        }
    }
}
