/*
 * Audit record for the creation of a new document. For a new event the caller sets a
 * RecordMetaData holding the container type and file name, and the record stores it as JSON record
 * data. A record read back parses that JSON again and renders a localized description from it.
 */
using System;
using SELRODEX.Kaluza.CFR.AuditTrail.Properties;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.Model;
using Newtonsoft.Json;

namespace SELRODEX.Kaluza.CFR.AuditTrail.Protocol
{
    public class CreateDocumentAuditRecord : ProtocolAuditRecordBase
    {
        /// <summary>
        /// Must be set before logging or display; the record-data hook serializes it as it stands.
        /// </summary>
        public RecordMetaData MetaData { get; set; }

        public CreateDocumentAuditRecord(User user) : base(AuditTrailOperationId.CreateNewDocument, user)
        { }

        public CreateDocumentAuditRecord(AuditRecordForReport rawDbAuditRecord) : base(rawDbAuditRecord)
        {
            try
            {
                // A parse failure is logged and swallowed, leaving MetaData null while the user
                // and timestamp fields stay filled.
                this.MetaData = JsonConvert.DeserializeObject<RecordMetaData>(rawDbAuditRecord.RecordData);
            }
            catch (Exception ex)
            {
                ex.AppendExceptionToLogFile();
            }
        }

        public override string OperationDescription { get { return Resources.Audit_Protocol_Operation_CreateNewDocument; } }

        /// <summary>
        /// Dereferences MetaData, so it needs either a successful parse or a value set by the
        /// caller.
        /// </summary>
        public override string RecordDescription { get { return string.Format(Resources.Audit_Protocol_Record_CreateNewDocument_2Args, MetaData.GetContainerTypeDescription(), MetaData.NewFileName); } }

        protected override string GetSerializeRecordData()
        {
            return JsonConvert.SerializeObject(MetaData);
        }

        public class RecordMetaData
        {
            public ContainerType ContainerType { get; set; }
            public string NewFileName { get; set; }

            /// <summary>
            /// Maps each known container type to its localized text; a type without a case throws,
            /// so a new ContainerType member needs a case here.
            /// </summary>
            public string GetContainerTypeDescription()
            {
                switch (ContainerType)
                {
                    case ContainerType.Protocol:
                        return Resources.Protocol_ContainerTypeDesc_Protocol;
                    case ContainerType.Composite:
                        return Resources.Protocol_ContainerTypeDesc_Composite;
                    case ContainerType.Compensation:
                        return Resources.Protocol_ContainerTypeDesc_Compensation;
                    default:
                        throw new NotImplementedException("New ContainerType is defined and code needs to be updated.");
                }
            }
            /// <summary>
            /// With no parameterless constructor, Json.NET builds this class through this
            /// constructor.
            /// </summary>
            public RecordMetaData(ContainerType containerType, string newFileName)
            {
                this.ContainerType = containerType;
                this.NewFileName = newFileName;
            }
        }
    }
}
