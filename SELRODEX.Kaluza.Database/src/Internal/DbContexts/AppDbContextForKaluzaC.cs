/*
 * Binds the shared model to the KaluzaC production database, taking its connection string from
 * DatabaseConfigurationHelper and registering DbInitializerForKaluzaC while EF builds the model.
 */
using System.Data.Entity;
using SELRODEX.Kaluza.Database.Internal.DbInitializer;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal class AppDbContextForKaluzaC : AppDbContext
    {
        public AppDbContextForKaluzaC() :
            base(DatabaseConfigurationHelper.ProductionDbConnStringForKaluzaC)
        {
        }

        protected override void OnModelCreatingSetupDatabaseInitializer(DbModelBuilder modelBuilder)
        {
            var initializer = new DbInitializerForKaluzaC(modelBuilder);
            // SetInitializer applies to the context type, so every AppDbContextForKaluzaC instance
            // uses this initializer.
            System.Data.Entity.Database.SetInitializer(initializer);
        }
    }
}
