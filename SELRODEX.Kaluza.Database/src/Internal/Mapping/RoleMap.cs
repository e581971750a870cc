/*
 * Maps Role to the Role table with a length-capped string key and a required, length-capped name,
 * and joins roles to permissions many-to-many through RolePermission, whose RoleId and
 * PermissionId columns hold the two keys; Permission gets no navigation back to its roles.
 */
using SELRODEX.Kaluza.Database.Internal.Constants;
using SELRODEX.Kaluza.Entities.UserMgnt;
using System.Data.Entity.ModelConfiguration;

namespace SELRODEX.Kaluza.Database.Internal.Mapping
{
    /// <summary>
    /// Roles; the permissions they grant are joined through the RolePermission table.
    /// </summary>
    internal class RoleMap : EntityTypeConfiguration<Role>
    {
        public RoleMap()
        {
            // Primary Key
            this.ToTable("Role");
            this.HasKey(t => t.Id);

            // Properties
            this.Property(t => t.Id).HasMaxLength(FieldsLengthConstants.IdOfGuidNString);
            // IsRequired makes Name NOT NULL, so saving a role without a name fails.
            this.Property(t => t.Name).HasMaxLength(FieldsLengthConstants.RoleName).IsRequired();

            // Relationships
            this.HasMany(t => t.Permissions).WithMany().Map(m => m
                .ToTable("RolePermission")
                .MapLeftKey("RoleId")
                .MapRightKey("PermissionId"));
        }
    }
}
