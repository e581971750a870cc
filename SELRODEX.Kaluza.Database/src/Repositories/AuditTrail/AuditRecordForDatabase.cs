namespace SELRODEX.Kaluza.Database.Repositories.AuditTrail
{
    using System;

    /// <summary>
    /// Always UTC time stamp
    /// </summary>
    public class AuditRecordForDatabase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditRecordForDatabase"/> class.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="operationId">The operation identifier.</param>
        /// <param name="serializedRecordData">The serialized record data.</param>
        public AuditRecordForDatabase(string userId, int operationId, string serializedRecordData)
        {
            // The timestamp is taken at construction in UTC. It decides the time range the record
            // falls in when searched and, for protocol records, which table it goes into.
            this.UtcTimestamp = DateTime.UtcNow;
            
            // OldValue and NewValue are not set here and stay null unless the caller assigns them.
            this.UserId = userId;
            this.OperationId = operationId;
            this.RecordData = serializedRecordData;
        }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public string UserId { get; set; }

        /// <summary>
        /// Gets the operation identifier.
        /// </summary>
        /// <value>
        /// The operation identifier.
        /// </value>
        public int OperationId { get; private set; }

        /// <summary>
        /// Gets or sets the UTC timestamp.
        /// </summary>
        /// <value>
        /// The UTC timestamp.
        /// </value>
        public DateTime UtcTimestamp { get; set; }

        /// <summary>
        /// Gets or sets the record data.
        /// </summary>
        /// <value>
        /// The record data.
        /// </value>
        public string RecordData { get; set; }

        /// <summary>
        /// Gets or sets the old value.
        /// </summary>
        /// <value>
        /// The old value.
        /// </value>
        public string OldValue { get; set; }

        /// <summary>
        /// Gets or sets the new value.
        /// </summary>
        /// <value>
        /// The new value.
        /// </value>
        public string NewValue { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // OperationId is not included in this text.
            return string.Format(
                "User Management Audit Record UserId: {0}, Time stamp(UTC): {1}, Record Data: {2}, Old Value: {3}, New Value {4}.",
                this.UserId,
                this.UtcTimestamp,
                this.RecordData,this.OldValue,this.NewValue);
        }
    }
}
