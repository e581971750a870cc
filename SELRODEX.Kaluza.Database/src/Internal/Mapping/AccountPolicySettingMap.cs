/*
 * Maps AccountPolicySetting to a key-value table. PropertyName, at most 64 characters and always
 * supplied by the application rather than generated, is the key; PropertyValue is required.
 */
using SELRODEX.Kaluza.Entities.UserMgnt;
using System.Data.Entity.ModelConfiguration;

namespace SELRODEX.Kaluza.Database.Internal.Mapping
{
    internal class AccountPolicySettingMap : EntityTypeConfiguration<AccountPolicySetting>
    {
        public AccountPolicySettingMap()
        {
            // Primary Key
            this.ToTable("AccountPolicySetting");
            // Because the name is the key, a second setting with the same PropertyName collides
            // with the first, so each name holds exactly one row.
            this.HasKey(t => t.PropertyName);

            // Properties
            this.Property(t => t.PropertyName).HasColumnName("PropertyName").HasMaxLength(64).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            this.Property(t => t.PropertyValue).HasColumnName("PropertyValue").IsRequired();
        }
    }
}
