/*
 * Keeps the database table names as string constants: users, user roles, account policy settings,
 * user configuration and user-management audit history.
 */
namespace SELRODEX.Kaluza.Database.Internal.Constants {

    internal static class TableNameConstants
    {
        public const string UserTable = "User";
        public const string UserRoleTable = "UserRole";

        public const string AccountPolicyTable = "AccountPolicySetting";
        public const string UserConfigurationTable = "UserConfiguration";

        public const string UserManagementAuditHistoryTable = "UserManagementAuditHistory";
    }

}
