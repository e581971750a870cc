/*
 * Audit record for unlocking a data set. It stores the data set name as JSON record data and
 * formats that name into a localized description when read back.
 */
using System;
using SELRODEX.Kaluza.CFR.AuditTrail.Properties;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Entities.UserMgnt;
using Newtonsoft.Json;

namespace SELRODEX.Kaluza.CFR.AuditTrail.Protocol
{
    public class UnLockDataSetAuditRecord : ProtocolAuditRecordBase
    {
        /// <summary>
        /// Set by the caller before logging; it is serialized as the record data.
        /// </summary>
        public RecordMetaData MetaData { get; set; }

        public UnLockDataSetAuditRecord(User user)
            : base(AuditTrailOperationId.UnLockDataSet, user)
        { }

        public UnLockDataSetAuditRecord(AuditRecordForReport rawDbAuditRecord)
            : base(rawDbAuditRecord)
        {
            try
            {
                // On a parse failure the exception is logged and MetaData stays null, and
                // RecordDescription then has no name to read.
                this.MetaData = JsonConvert.DeserializeObject<RecordMetaData>(rawDbAuditRecord.RecordData);
            }
            catch (Exception ex)
            {
                ex.AppendExceptionToLogFile();
            }
        }

        public override string OperationDescription { get { return Resources.Audit_Protocol_Operation_UnLockDataSet; } }

        public override string RecordDescription { get { return string.Format(Resources.Audit_Protocol_Record_UnLockDataSet_2Args, MetaData.DataSetName); } }

        protected override string GetSerializeRecordData()
        {
            return JsonConvert.SerializeObject(this.MetaData);
        }

        public class RecordMetaData
        {
            public string DataSetName { get; set; }
            /// <summary>
            /// With no parameterless constructor, Json.NET builds this class through this
            /// constructor.
            /// </summary>
            public RecordMetaData(string dataSetName)
            {
                this.DataSetName = dataSetName;
            }
        }
    }
}
