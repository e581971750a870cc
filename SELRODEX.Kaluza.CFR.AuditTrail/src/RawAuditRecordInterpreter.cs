/*
 * Turns audit rows read from the database into display records. Each row's stored operation id
 * selects the concrete record type, whose report constructor parses that type's own data. The
 * optional BackgroundWorker receives percentage progress and can stop the loop early. The result
 * keeps the input order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using SELRODEX.Kaluza.CFR.AuditTrail.Protocol;
using SELRODEX.Kaluza.CFR.AuditTrail.UserManagement;
using SELRODEX.Kaluza.CFR.AuditTrail.UserManagement.Internal;
using SELRODEX.Kaluza.Database.Repositories.AuditReport;

namespace SELRODEX.Kaluza.CFR.AuditTrail
{
    public static class RawAuditRecordInterpreter
    {
        /// <summary>
        /// A null input returns an empty list. Cancelling stops before the next row and returns the
        /// records built so far.
        /// </summary>
        public static List<IPresentableAuditRecord> BuildFrom(IReadOnlyList<AuditRecordForReport> rawDbAuditRecords, BackgroundWorker worker = null)
        {
            List<IPresentableAuditRecord> presentableAuditRecords = new List<IPresentableAuditRecord>();

            if (rawDbAuditRecords != null)
            {
                int progress = 0;

                foreach (AuditRecordForReport rawDbAuditRecord in rawDbAuditRecords)
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending) { break; }
                        // Progress is reported before the row is converted and uses integer
                        // division: with 3 rows the values are 33, 66 and 100.
                        worker.ReportProgress((++progress * 100) / rawDbAuditRecords.Count);
                    }

                    // The stored integer is cast without a range check; a value with no matching
                    // case, including Unknown (0), falls to the default and throws.
                    AuditTrailOperationId operationId = (AuditTrailOperationId)rawDbAuditRecord.OperationId;

                    switch (operationId)
                    {
                        case AuditTrailOperationId.LoginSucceeded:
                            presentableAuditRecords.Add(new LoginSucceededAuditRecord(rawDbAuditRecord));
                            break;
                        case AuditTrailOperationId.LoginFailed:
                            presentableAuditRecords.Add(new LoginFailedAuditRecord(rawDbAuditRecord));
                            break;
                        case AuditTrailOperationId.Logout:
                            presentableAuditRecords.Add(new LogoutAuditRecord(rawDbAuditRecord));
                            break;
                        case AuditTrailOperationId.CreateNewDocument:
                            presentableAuditRecords.Add(new CreateDocumentAuditRecord(rawDbAuditRecord));
                            break;
                        case AuditTrailOperationId.SaveDocument:
                            presentableAuditRecords.Add(new SaveDocumentAuditRecord(rawDbAuditRecord));
                            break;
                        case AuditTrailOperationId.OpenDocument:
                            presentableAuditRecords.Add(new OpenDocumentAuditRecord(rawDbAuditRecord));
                            break;
                        case AuditTrailOperationId.LockDataSet:
                            presentableAuditRecords.Add(new LockDataSetAuditRecord(rawDbAuditRecord));
                            break;
                        case AuditTrailOperationId.UnLockDataSet:
                            presentableAuditRecords.Add(new UnLockDataSetAuditRecord(rawDbAuditRecord));
                            break;
                        default:
                            // The exception leaves the method, so the records already built are
                            // not returned.
                            throw new System.NotImplementedException(string.Format("The operation Id:{0} is not handled in the code.", operationId));
                    }
                }
            }

            return presentableAuditRecords;
        }
    }
}
