/*
 * Maps UserConfiguration to the table that TableNameConstants names, keyed by UserId, ConfigId and
 * ConfigName together, so each user holds at most one value per setting name in each group.
 */
using SELRODEX.Kaluza.Database.Internal.Constants;
using SELRODEX.Kaluza.Entities.UserConfigs;
using System.Data.Entity.ModelConfiguration;

namespace SELRODEX.Kaluza.Database.Internal.Mapping
{
    /// <summary>
    /// One row per user, settings group and setting name.
    /// </summary>
    internal class UserConfigurationMap : EntityTypeConfiguration<UserConfiguration>
    {
        public UserConfigurationMap()
        {
            // Primary Key
            this.ToTable(TableNameConstants.UserConfigurationTable);
            // UserConfigDbAccessor passes the key values to Find in this same order.
            this.HasKey(t => new { t.UserId, t.ConfigId, t.ConfigName });

            // Properties
            this.Property(t => t.UserId).HasMaxLength(FieldsLengthConstants.IdOfGuidNString);
            this.Property(t => t.ConfigName).HasMaxLength(FieldsLengthConstants.UserConfigName);
        }
    }
}
