/*
 * Registers the command-logging interceptor with EF when this DbConfiguration is constructed, so
 * database command errors are sent to the log file.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;

namespace SELRODEX.Kaluza.Database.Internal.DbContexts.Infrastructure
{
    /// <summary>
    /// Configuration of code first for runtime
    /// </summary>
    internal class DatabaseRuntimeConfiguration : DbConfiguration
    {
        public DatabaseRuntimeConfiguration()
        {
            // DbInterception.Add registers globally for the AppDomain, not just for one context.
            DbInterception.Add(new DbLogCommandInterceptor());
        }
    }
}
