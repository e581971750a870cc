using SELRODEX.Kaluza.Database.Internal.Constants;
using SELRODEX.Kaluza.Entities.AuditTrail;
using System.Data.Entity.ModelConfiguration;

namespace SELRODEX.Kaluza.Database.Internal.Mapping
{
    /// <summary>
    /// The user-management audit table, in the columns that its accessors write and search with SQL.
    /// </summary>
    internal class UserManagementAuditHistoryMap : EntityTypeConfiguration<UserManagementAuditHistory>
    {
        public UserManagementAuditHistoryMap()
        {
            // Primary Key
            this.ToTable(TableNameConstants.UserManagementAuditHistoryTable);
            this.HasKey(t => t.Id);

            // Properties
            this.Property(t => t.UserId).IsRequired();
        }
    }
}
