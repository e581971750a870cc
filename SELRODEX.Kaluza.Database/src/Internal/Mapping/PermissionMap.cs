/*
 * Maps the Permission entity to the Permission table, keyed by its string Id, whose length is
 * capped by FieldsLengthConstants.IdOfGuidNString; a permission row carries nothing but that Id.
 */
using SELRODEX.Kaluza.Database.Internal.Constants;
using SELRODEX.Kaluza.Entities.UserMgnt;
using System.Data.Entity.ModelConfiguration;

namespace SELRODEX.Kaluza.Database.Internal.Mapping
{
    internal class PermissionMap : EntityTypeConfiguration<Permission>
    {
        public PermissionMap()
        {
            // Primary Key
            this.ToTable("Permission");
            this.HasKey(t => t.Id);

            // Properties
            this.Property(t => t.Id).HasMaxLength(FieldsLengthConstants.IdOfGuidNString);
        }
    }
}
