// Stand-in for the SQLite.CodeFirst library, which no registry serves: an initializer that keeps
// the database while the model stays the same, and drops and rebuilds all tables when it changes.
namespace SQLite.CodeFirst
{
    using System.Data.Entity;
    using System.Linq;

    public class SqliteDropCreateDatabaseWhenModelChanges<TContext> : IDatabaseInitializer<TContext>
        where TContext : DbContext
    {
        public SqliteDropCreateDatabaseWhenModelChanges(DbModelBuilder modelBuilder)
        {
            this.ModelBuilder = modelBuilder;
        }

        protected DbModelBuilder ModelBuilder { get; private set; }

        public virtual void InitializeDatabase(TContext context)
        {
            var script = SqliteSchemaBuilder.BuildCreateScript(this.ModelBuilder, context);
            var database = context.Database;
            if (SqliteSchemaBuilder.GetTableNames(database).Contains(SqliteSchemaBuilder.ModelHashTable))
            {
                var storedHash = database.SqlQuery<string>(
                    "SELECT [Hash] FROM [" + SqliteSchemaBuilder.ModelHashTable + "];").FirstOrDefault();
                if (storedHash == SqliteSchemaBuilder.Hash(script))
                {
                    return;
                }
            }

            SqliteSchemaBuilder.DropAllTables(database);
            SqliteSchemaBuilder.CreateTables(database, script);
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
