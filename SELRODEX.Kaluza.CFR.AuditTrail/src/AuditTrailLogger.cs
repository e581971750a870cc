/*
 * Persists audit records in two ways. AddAuditRecord and AddAuditRecordsInBulk serialize records
 * and write them at once to the repository chosen by category. The data-set methods instead buffer
 * serialized records in a shared static list. OutputAuditTrailForDataSet writes that buffer to the
 * protocol repository, and ClearAuditTrailForDataSet has to follow it to empty the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Database.Repositories;
using SELRODEX.Kaluza.Database.Repositories.AuditTrail;

namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public static class AuditTrailLogger
    {
        /// <summary>
        /// Shared across the whole process and not emptied by the output call, so it keeps growing
        /// until ClearAuditTrailForDataSet runs.
        /// </summary>
        public static List<AuditRecordForDatabase> DataSetAuditRecordsList = new List<AuditRecordForDatabase>();

        /// <summary>
        /// Wraps the record in a one-element list so a single record follows the same
        /// serialize-and-write path as a batch.
        /// </summary>
        public static void AddAuditRecord(IAuditRecord auditRecord)
        {
            List<IAuditRecord> auditRecords = new List<IAuditRecord>
            {
                auditRecord
            };

            AddAuditRecordsInBulk(auditRecords);
        }

        public static void AddAuditRecordsInBulk(IReadOnlyList<IAuditRecord> auditRecordList)
        {
            // An empty batch writes nothing and opens no repository.
            if (!auditRecordList.Any())
            {
                return;
            }

            List<AuditRecordForDatabase> auditRecords = new List<AuditRecordForDatabase>(auditRecordList.Count);

            foreach (IAuditRecord record in auditRecordList)
            {
                auditRecords.Add(record.ToSerializedAuditRecord());
            }

            // The first record's category decides the repository for the whole batch, so a mixed
            // batch is written entirely to that one repository.
            AuditTrailCategory auditCategory = auditRecordList[0].AuditCategory;

            switch (auditCategory)
            {
                case AuditTrailCategory.UserManagement:
                    // Each batch opens its own repository and disposes of it when the using block
                    // ends.
                    using (IUserManagementAuditHistoryRepository umRepo = RepositoryFactory.CreateUserManagementAuditHistoryRepository())
                    {
                        umRepo.AddRecords(auditRecords);
                    }
                    break;
                case AuditTrailCategory.Protocol:
                    using (IProtocolAuditHistoryRepository pRepo = RepositoryFactory.CreateProtocolAuditHistoryRepository())
                    {
                        pRepo.AddRecords(auditRecords);
                    }
                    break;
                default:
                    throw new NotImplementedException("New category type defined but code is not updated.");
            }
        }
        /// <summary>
        /// Serializes each record at once and appends it to the shared buffer; nothing reaches the
        /// database until OutputAuditTrailForDataSet runs.
        /// </summary>
        public static void AddDataSetAuditRecordsInBulk(IReadOnlyList<IAuditRecord> auditRecordList)
        {
            if (!auditRecordList.Any())
            {
                return;
            }

            foreach (IAuditRecord record in auditRecordList)
            {
                DataSetAuditRecordsList.Add(record.ToSerializedAuditRecord());
            }
        }

        /// <summary>
        /// Writes the buffered rows to the protocol repository whatever their categories, and does
        /// so even when the buffer is empty.
        /// </summary>
        public static void OutputAuditTrailForDataSet()
        {
            using (IProtocolAuditHistoryRepository pRepo = RepositoryFactory.CreateProtocolAuditHistoryRepository())
            {
                pRepo.AddRecords(DataSetAuditRecordsList);
            }
        }

        public static void ClearAuditTrailForDataSet()
        {
            DataSetAuditRecordsList.Clear(); // need to reset otherwise the protocol/CC opened multiple tames will have duplicated records
        }
    }
}
