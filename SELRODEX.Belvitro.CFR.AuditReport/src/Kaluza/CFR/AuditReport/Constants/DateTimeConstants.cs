namespace SELRODEX.Kaluza.CFR.AuditReport.Constants
{
    /// <summary>
    /// The AuditReport DateTime Format.
    /// </summary>
    public static class DateTimeConstants
    {
        /// <summary>
        /// The DateTime Format.
        /// </summary>
        public const string DateTimeDisplayFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
