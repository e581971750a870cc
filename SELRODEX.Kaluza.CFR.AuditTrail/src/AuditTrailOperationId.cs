namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    /// <summary>
    /// These values are stored in the database; changing an existing one breaks reading rows
    /// written earlier.
    /// </summary>
    public enum AuditTrailOperationId
    {
        /// <summary>
        ///     the default operation id when the operation id is not set.
        /// </summary>
        Unknown = 0,

        // -------- User Management --------
        LoginSucceeded = 1000,
        LoginFailed = 1001,
        Logout = 1002,

        // ------------- Protocol ------------
        CreateNewDocument = 10000,
        SaveDocument = 10001,
        OpenDocument = 10002,
        LockDataSet = 10003,
        UnLockDataSet = 10004
    }
}
