namespace SELRODEX.Kaluza.Database.Migrations.Internal.DbScripts
{
    /// <summary>
    /// SQL scripts run against a database of the latest schema.
    /// </summary>
    internal static class DatabaseScriptFiles
    {
        /// <summary>
        /// The rows every new database starts with: the account policy, the two roles and their
        /// permissions, and the built-in administrator. The administrator's salted hash is that of
        /// the default password, 123456, which it is asked to change at its first sign-in.
        /// Permissions: ...7508 user management, ...7509 account policy, ...7510 audit report,
        /// ...7511 audit log archive.
        /// </summary>
        public const string PresetDataForLatestVersion = @"
INSERT INTO [AccountPolicySetting] ([PropertyName], [PropertyValue]) VALUES
    ('EnablePasswordExpiration', 'True'),
    ('PasswordExpiredInDays', '90'),
    ('PasswordExpiredReminderBeforeDays', '7'),
    ('EnableAccountLock', 'True'),
    ('MaxLoginAttemptsTimes', '3'),
    ('LockoutDurationInMinutes', '15');

INSERT INTO [Permission] ([Id]) VALUES
    ('A3596C60F4B946189D4F7C0C6C6E7508'),
    ('A3596C60F4B946189D4F7C0C6C6E7509'),
    ('A3596C60F4B946189D4F7C0C6C6E7510'),
    ('A3596C60F4B946189D4F7C0C6C6E7511');

INSERT INTO [Role] ([Id], [Name]) VALUES
    ('A3596C60F4B946189D4F7C0C6C6E7501', 'Administrator'),
    ('A3596C60F4B946189D4F7C0C6C6E7502', 'Operator');

INSERT INTO [RolePermission] ([RoleId], [PermissionId]) VALUES
    ('A3596C60F4B946189D4F7C0C6C6E7501', 'A3596C60F4B946189D4F7C0C6C6E7508'),
    ('A3596C60F4B946189D4F7C0C6C6E7501', 'A3596C60F4B946189D4F7C0C6C6E7509'),
    ('A3596C60F4B946189D4F7C0C6C6E7501', 'A3596C60F4B946189D4F7C0C6C6E7510'),
    ('A3596C60F4B946189D4F7C0C6C6E7501', 'A3596C60F4B946189D4F7C0C6C6E7511');

INSERT INTO [User] ([Id], [Username], [FullName], [Status], [IsBuiltin], [Salt], [SaltedHash]) VALUES
    ('A3596C60F4B946189D4F7C0C6C6E7500', 'admin', 'Administrator', 0, 1,
     X'921EC923990521699C62F6247B97B976665764E2D66E7E2B97F42888D6A02822',
     X'EA44226B1630E473FB0C26A95EEF033E21B107B6E26B19940EED528BFD91980A');

INSERT INTO [UserRole] ([UserId], [RoleId]) VALUES
    ('A3596C60F4B946189D4F7C0C6C6E7500', 'A3596C60F4B946189D4F7C0C6C6E7501');
";
    }
}
