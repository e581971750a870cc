namespace SELRODEX.Kaluza.Entities.AuditTrail
{
    using System;

    /// <summary>
    /// A row of the user-management audit table; the repositories write and read it with SQL.
    /// </summary>
    public class UserManagementAuditHistory
    {
        public long Id { get; set; }

        public string UserId { get; set; }

        public int Operation { get; set; }

        public DateTime UtcTimestamp { get; set; }

        public string RecordData { get; set; }

        public string OldValue { get; set; }

        public string NewValue { get; set; }
    }
}
