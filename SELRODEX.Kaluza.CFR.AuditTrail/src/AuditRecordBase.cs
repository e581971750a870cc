/*
 * Shared core of every audit record, with two ways to build one. The user-based constructor serves
 * new events: it fixes the operation id and category and copies the operator's name fields.
 * ToSerializedAuditRecord later turns such a record into a database row through three
 * serialization hooks that subclasses override. The report-based constructor rebuilds a record
 * read back from the database for display, filling only the user names and a local timestamp.
 */
using System;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Database.Repositories.AuditTrail;
using SELRODEX.Kaluza.Entities.UserMgnt;

namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public abstract class AuditRecordBase : IAuditRecord
    {
        public AuditTrailOperationId OperationId { get; private set; }

        public AuditTrailCategory AuditCategory { get; protected set; }

        protected User Operator { get; set; }

        public string Username { get; private set; }

        public string UserFullName { get; private set; }

        /// <summary>
        /// this timestamp is set when the record is built from a database report record
        /// </summary>
        public DateTime LocalTimestamp { get; protected set; }

        /// <summary>
        /// Operation description derived from each audit record
        /// </summary>
        public abstract string OperationDescription { get; }

        /// <summary>
        /// Record description derived from each audit record
        /// </summary>
        public abstract string RecordDescription { get; }


        /// <summary>
        /// A null user leaves Operator, Username and UserFullName null; a subclass may set Operator
        /// itself later, before serialization.
        /// </summary>
        protected AuditRecordBase(AuditTrailOperationId operationId, AuditTrailCategory category, User user)
        {
            this.AuditCategory = category;
            this.OperationId = operationId;

            if (user != null)
            {
                this.Operator = user;
                this.Username = user.Username;
                this.UserFullName = user.FullName;
            }
        }

        /// <summary>
        /// Leaves OperationId, AuditCategory and Operator at their defaults and fills only the
        /// presentation fields; the stored UTC time is converted to the machine's local time.
        /// </summary>
        protected AuditRecordBase(AuditRecordForReport rawDbAuditRecord)
        {
            this.LocalTimestamp = rawDbAuditRecord.UtcTimestamp.ToLocalTime();
            this.Username = rawDbAuditRecord.UserName;
            this.UserFullName = rawDbAuditRecord.UserFullName;
        }

        /// <summary>
        /// Needs Operator to be set, since its Id becomes the row's user id; the record data, old
        /// value and new value come from the virtual hooks below.
        /// </summary>
        public AuditRecordForDatabase ToSerializedAuditRecord()
        {
            string recordDataInJson = GetSerializeRecordData();

            return new AuditRecordForDatabase(this.Operator.Id, (int)this.OperationId, recordDataInJson)
            {
                OldValue = GetSerializeOldValue(),
                NewValue = GetSerializeNewValue()
            };
        }

        /// <summary>
        /// Each hook returns an empty string by default; protocol records override only the record
        /// data, so old and new values stay empty.
        /// </summary>
        protected virtual string GetSerializeRecordData()
        {
            return string.Empty;
        }

        protected virtual string GetSerializeOldValue()
        {
            return string.Empty;
        }

        protected virtual string GetSerializeNewValue()
        {
            return string.Empty;
        }
    }
}
