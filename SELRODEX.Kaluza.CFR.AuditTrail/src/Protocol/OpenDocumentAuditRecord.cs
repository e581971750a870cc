/*
 * Audit record for opening a document. It stores the opened file name as JSON record data and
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
    public class OpenDocumentAuditRecord : ProtocolAuditRecordBase
    {
        /// <summary>
        /// Set by the caller before logging; it is serialized as the record data.
        /// </summary>
        public RecordMetaData MetaData { get; set; }

        public OpenDocumentAuditRecord(User user)
            : base(AuditTrailOperationId.OpenDocument, user)
        { }

        public OpenDocumentAuditRecord(AuditRecordForReport rawDbAuditRecord)
            : base(rawDbAuditRecord)
        {
            try
            {
                // On a parse failure the exception is logged and MetaData stays null, and
                // RecordDescription then has no file name to read.
                this.MetaData = JsonConvert.DeserializeObject<RecordMetaData>(rawDbAuditRecord.RecordData);
            }
            catch (Exception ex)
            {
                ex.AppendExceptionToLogFile();
            }
        }

        public override string OperationDescription { get { return Resources.Audit_Protocol_Operation_OpenDocument; } }

        public override string RecordDescription { get { return string.Format(Resources.Audit_Protocol_Record_OpenDocument_2Args, MetaData.OpenFileName); } }

        protected override string GetSerializeRecordData()
        {
            return JsonConvert.SerializeObject(this.MetaData);
        }

        public class RecordMetaData
        {
            public string OpenFileName { get; set; }
            /// <summary>
            /// With no parameterless constructor, Json.NET builds this class through this
            /// constructor.
            /// </summary>
            public RecordMetaData(string openFileName)
            {
                this.OpenFileName = openFileName;
            }
        }
    }
}
