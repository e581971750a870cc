// Stand-in for the SQLite.CodeFirst library, which no registry serves: an initializer that drops
// every table and builds the tables of the model anew each time the context is initialized.
namespace SQLite.CodeFirst
{
    using System.Data.Entity;

    public class SqliteDropCreateDatabaseAlways<TContext> : IDatabaseInitializer<TContext>
        where TContext : DbContext
    {
        public SqliteDropCreateDatabaseAlways(DbModelBuilder modelBuilder)
        {
            this.ModelBuilder = modelBuilder;
        }

        protected DbModelBuilder ModelBuilder { get; private set; }

        public virtual void InitializeDatabase(TContext context)
        {
            var script = SqliteSchemaBuilder.BuildCreateScript(this.ModelBuilder, context);
            SqliteSchemaBuilder.DropAllTables(context.Database);
            SqliteSchemaBuilder.CreateTables(context.Database, script);
            this.Seed(context);
        }

        /// <summary>
        /// Called once the new tables stand, to fill in the first rows.
        /// </summary>
        protected virtual void Seed(TContext context)
        {
        }
    }
}
