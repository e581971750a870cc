namespace SELRODEX.Kaluza.Database.Repositories.AuditReport
{
    using SELRODEX.Kaluza.Database.Repositories.AuditTrail;

    using System;
    using System.Collections.Generic;

    /// <summary>
    ///  Protocol Audit Report Search Criteria
    /// </summary>
    public class ProtocolAuditReportSearchCriteria
    {
        /// <summary>
        /// Gets the UTC start time.
        /// </summary>
        /// <value>
        /// The UTC start time.
        /// </value>
        public DateTime UtcStartTime { get; private set; }

        /// <summary>
        /// Gets the UTC end time.
        /// </summary>
        /// <value>
        /// The UTC end time.
        /// </value>
        public DateTime UtcEndTime { get; private set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the operation identifier.
        /// </summary>
        /// <value>
        /// The operation identifier.
        /// </value>
        public int? OperationId { get; set; }

        /// <summary>
        /// Gets or sets the record.
        /// </summary>
        /// <value>
        /// The record.
        /// </value>
        public string Record { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAuditReportSearchCriteria" /> class.
        /// </summary>
        /// <param name="startTimeUtc">The start time UTC.</param>
        /// <param name="endTimeUtc">The end time UTC.</param>
        public ProtocolAuditReportSearchCriteria(DateTime startTimeUtc, DateTime endTimeUtc)
        {
            // The range must not be reversed and may span at most one calendar year. For example,
            // a start of 2020-02-29 plus one year gives 2021-02-28, so a later end is rejected.
            if (startTimeUtc > endTimeUtc)
            {
                throw new ArgumentOutOfRangeException("startTimeUtc");
            }

            if (endTimeUtc > startTimeUtc.AddYears(1))
            {
                throw new ArgumentOutOfRangeException("endTimeUtc");
            }

            // Both times are fixed here and can only be set through this constructor, so a
            // constructed instance always holds a checked range.
            this.UtcStartTime = startTimeUtc;

            this.UtcEndTime = endTimeUtc;
        }
    }

    /// <summary>
    /// User Management Audit Report Search Criteria
    /// </summary>
    public class UserManagementAuditReportSearchCriteria
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementAuditReportSearchCriteria" /> class.
        /// </summary>
        /// <param name="startTimeUtc">The start time UTC.</param>
        /// <param name="endTimeUtc">The end time UTC.</param>
        public UserManagementAuditReportSearchCriteria(DateTime startTimeUtc, DateTime endTimeUtc)
        {
            // This follows the same rules as the protocol criteria: start must not be after end,
            // and end may be at most one year after start. Equal start and end are allowed.
            if (startTimeUtc > endTimeUtc)
            {
                throw new ArgumentOutOfRangeException("startTimeUtc");
            }

            if (endTimeUtc > startTimeUtc.AddYears(1))
            {
                throw new ArgumentOutOfRangeException("endTimeUtc");
            }

            // The times are private-set, so callers cannot widen the range after the constructor
            // has checked it.
            this.UtcStartTime = startTimeUtc;

            this.UtcEndTime = endTimeUtc;
        }

        /// <summary>
        /// Gets the UTC start time.
        /// </summary>
        /// <value>
        /// The UTC start time.
        /// </value>
        public DateTime UtcStartTime { get; private set; }

        /// <summary>
        /// Gets the UTC end time.
        /// </summary>
        /// <value>
        /// The UTC end time.
        /// </value>
        public DateTime UtcEndTime { get; private set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the operation identifier.
        /// </summary>
        /// <value>
        /// The operation identifier.
        /// </value>
        public int? OperationId { get; set; }
    }

    /// <summary>
    /// Audit Report Search Result
    /// </summary>
    public class AuditReportSearchResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditReportSearchResult" /> class.
        /// </summary>
        public AuditReportSearchResult()
        {
            // Records starts out empty rather than null, so callers can enumerate a result that
            // has no rows.
            this.Records = new List<AuditRecordForReport>();
        }

        /// <summary>
        /// Gets the records.
        /// </summary>
        /// <value>
        /// The records.
        /// </value>
        public List<AuditRecordForReport> Records { get; internal set; }
    }

    /// <summary>
    /// Audit record for report position model.
    /// </summary>
    public class AuditRecordForReport
    {
        /// <summary>
        /// Gets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public string UserId { get; internal set; }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; internal set; }

        /// <summary>
        /// Gets the full name of the user.
        /// </summary>
        /// <value>
        /// The full name of the user.
        /// </value>
        public string UserFullName { get; internal set; }

        /// <summary>
        /// Gets the operation identifier.
        /// </summary>
        /// <value>
        /// The operation identifier.
        /// </value>
        public int OperationId { get; internal set; }

        /// <summary>
        /// Gets the UTC timestamp.
        /// </summary>
        /// <value>
        /// The UTC timestamp.
        /// </value>
        public DateTime UtcTimestamp { get; internal set; }

        /// <summary>
        /// Gets the record data.
        /// </summary>
        /// <value>
        /// The record data.
        /// </value>
        public string RecordData { get; internal set; }

        /// <summary>
        /// Gets the old value.
        /// </summary>
        /// <value>
        /// The old value.
        /// </value>
        public string OldValue { get; internal set; }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        /// <value>
        /// The new value.
        /// </value>
        public string NewValue { get; internal set; }
    }
}
