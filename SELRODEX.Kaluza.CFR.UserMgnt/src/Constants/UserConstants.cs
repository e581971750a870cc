namespace SELRODEX.Kaluza.CFR.UserMgnt.Constants
{
    /// <summary>
    /// The built-in administrator's name and the password that a new or reset account starts
    /// with; both match the rows that a new database is seeded with.
    /// </summary>
    public static class UserConstants
    {
        public const string AdminAccountName = "admin";

        public const string DefaultPassword = "123456";
    }
}
