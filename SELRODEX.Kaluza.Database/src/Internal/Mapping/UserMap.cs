/*
 * Maps User to its table with a length-capped string key, a required, length-capped Username, an
 * optional capped FullName and a required Salt and SaltedHash. Users join roles many-to-many
 * through the user-role table, whose UserId and RoleId columns hold the two keys, and each failed
 * sign-in row belongs to one user through its UserId.
 */
using SELRODEX.Kaluza.Database.Internal.Constants;
using SELRODEX.Kaluza.Entities.UserMgnt;
using System.Data.Entity.ModelConfiguration;

namespace SELRODEX.Kaluza.Database.Internal.Mapping
{
    /// <summary>
    /// Accounts; the roles are joined through the UserRole table.
    /// </summary>
    internal class UserMap : EntityTypeConfiguration<User>
    {
        public UserMap()
        {
            // Primary Key
            this.ToTable(TableNameConstants.UserTable);
            this.HasKey(t => t.Id);

            // Properties
            this.Property(t => t.Id).HasMaxLength(FieldsLengthConstants.IdOfGuidNString);
            this.Property(t => t.Username).HasMaxLength(FieldsLengthConstants.Username).IsRequired();
            this.Property(t => t.FullName).HasMaxLength(FieldsLengthConstants.FullName);
            this.Property(t => t.Salt).IsRequired();
            this.Property(t => t.SaltedHash).IsRequired();

            // Relationships
            this.HasMany(t => t.Roles).WithMany().Map(m => m
                .ToTable(TableNameConstants.UserRoleTable)
                .MapLeftKey("UserId")
                .MapRightKey("RoleId"));
            // WithRequired makes RecentFailedLogin.UserId a non-null foreign key, so a
            // failed-login row can't be saved without an existing user.
            this.HasMany(t => t.RecentFailedLogins).WithRequired().HasForeignKey(t => t.UserId);
        }
    }
}
