/*
 * Binds the shared model to the KaluzaA production database, taking its connection string from
 * DatabaseConfigurationHelper and registering DbInitializerForKaluzaA while EF builds the model.
 */
using System.Data.Entity;
using SELRODEX.Kaluza.Database.Internal.DbInitializer;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts
{
    internal class AppDbContextForKaluzaA : AppDbContext
    {
        public AppDbContextForKaluzaA() :
            base(DatabaseConfigurationHelper.ProductionDbConnStringForKaluzaA)
        {
        }

        protected override void OnModelCreatingSetupDatabaseInitializer(DbModelBuilder modelBuilder)
        {
            var initializer = new DbInitializerForKaluzaA(modelBuilder);
            // SetInitializer applies to the context type, so every AppDbContextForKaluzaA instance
            // uses this initializer.
            System.Data.Entity.Database.SetInitializer(initializer);
        }
    }
}
