/*
 * Writes audit-trail records for document creation, saving and opening, and for locking and
 * unlocking datasets, but only while the application mode is Analysis or Clinical. Each Add method
 * asks AuditRecordFactory for a record for one operation id, casts it to the matching record
 * class, attaches typed metadata and passes it to AuditTrailLogger. Opening a single document goes
 * through the bulk open path. Lock and unlock records use the logger's dataset bulk method, and
 * OutputAuditTrailForDataSet and ClearAuditTrailForDataSet call the logger's matching dataset
 * methods.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.CFR.AuditTrail;
using SELRODEX.Kaluza.CFR.AuditTrail.Protocol;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.AuditTrail
{
  internal static class ProtocolLevelAuditTrail
  {
    /// <summary>
    /// Reads ApplicationMode.CurrentMode on every call and does not cache it, so a mode switch
    /// changes whether the next Add call records anything. Any mode other than Analysis or Clinical
    /// makes every Add method return without reaching the logger.
    /// </summary>
    public static Boolean IsAuditTrailSupported
    {
      get
      {
        KaluzaModes mode = ApplicationMode.CurrentMode;
        return mode == KaluzaModes.Analysis || mode == KaluzaModes.Clinical;
      }
    }

    public static void AddAuditTrailForCreatingNewDocument(ContainerType containerType, string newFileName)
    {
      // no need of audit trail support in case of startup or tutorial project
      if (!IsAuditTrailSupported)
      {
        return;
      }

      IAuditRecord record = AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.CreateNewDocument);
      // The as cast expects the factory to return a CreateDocumentAuditRecord for
      // CreateNewDocument; any other type leaves the variable null before MetaData is set.
      CreateDocumentAuditRecord createDocAuditRecord = record as CreateDocumentAuditRecord;
      createDocAuditRecord.MetaData = new CreateDocumentAuditRecord.RecordMetaData(containerType, newFileName);
      AuditTrailLogger.AddAuditRecord(createDocAuditRecord);
    }

    public static void AddAuditTrailForSaveDocument(string saveFileName)
    {
      // no need of audit trail support in case of startup or tutorial project
      if (!IsAuditTrailSupported)
      {
        return;
      }

      IAuditRecord record = AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.SaveDocument);
      SaveDocumentAuditRecord saveDocumentAuditRecord = record as SaveDocumentAuditRecord;
      saveDocumentAuditRecord.MetaData = new SaveDocumentAuditRecord.RecordMetaData(saveFileName);
      AuditTrailLogger.AddAuditRecord(saveDocumentAuditRecord);
    }

    public static void AddAuditTrailForOpenDocument(string openFileName)
    {
      // Wrapping the name in a one-item list reuses the bulk path, so the mode check and record
      // building live in one place.
      List<string> fileNames = new List<string>() { openFileName };
      AddAuditTrailForOpenDocumentInBulk(fileNames);
    }

    public static void AddAuditTrailForOpenDocumentInBulk(IList<string> openFileNameList)
    {
      // no need of audit trail support in case of startup or tutorial project
      if (!IsAuditTrailSupported)
      {
        return;
      }

      // One record is built per name in list order, duplicates included; an empty list still
      // reaches the logger as an empty batch.
      List<IAuditRecord> recordList = new List<IAuditRecord>(openFileNameList.Count);
      foreach (String fileName in openFileNameList)
      {
        IAuditRecord record = AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.OpenDocument);
        OpenDocumentAuditRecord openDocumentAuditRecord = record as OpenDocumentAuditRecord;
        openDocumentAuditRecord.MetaData = new OpenDocumentAuditRecord.RecordMetaData(fileName);
        recordList.Add(openDocumentAuditRecord);
      }

      AuditTrailLogger.AddAuditRecordsInBulk(recordList);
    }

    public static void AddAuditTrailForLockDataSet(IList<string> datasetNameList)
    {
      // no need of audit trail support in case of startup or tutorial project
      if (!IsAuditTrailSupported)
      {
        return;
      }

      List<IAuditRecord> recordList = new List<IAuditRecord>(datasetNameList.Count);
      foreach (String datasetName in datasetNameList)
      {
        IAuditRecord record = AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.LockDataSet);
        LockDataSetAuditRecord lockDataSetAuditRecord = record as LockDataSetAuditRecord;
        lockDataSetAuditRecord.MetaData = new LockDataSetAuditRecord.RecordMetaData(datasetName);
        recordList.Add(lockDataSetAuditRecord);
      }

      // Dataset records go through AddDataSetAuditRecordsInBulk instead of AddAuditRecordsInBulk,
      // keeping them on the same logger dataset calls used by the output and clear methods below.
      AuditTrailLogger.AddDataSetAuditRecordsInBulk(recordList);
    }

    public static void AddAuditTrailForUnLockDataSet(IList<string> datasetNameList)
    {
      // no need of audit trail support in case of startup or tutorial project
      if (!IsAuditTrailSupported)
      {
        return;
      }

      List<IAuditRecord> recordList = new List<IAuditRecord>(datasetNameList.Count);
      foreach (String datasetName in datasetNameList)
      {
        IAuditRecord record = AuditRecordFactory.CreateAuditRecord(AuditTrailOperationId.UnLockDataSet);
        UnLockDataSetAuditRecord unLockDataSetAuditRecord = record as UnLockDataSetAuditRecord;
        unLockDataSetAuditRecord.MetaData = new UnLockDataSetAuditRecord.RecordMetaData(datasetName);
        recordList.Add(unLockDataSetAuditRecord);
      }

      AuditTrailLogger.AddDataSetAuditRecordsInBulk(recordList);
    }

    public static void OutputAuditTrailForDataSet()
    {
      // Output runs before the clear; swapping the two would discard the dataset records before
      // they are output. Unlike the Add methods, neither this method nor ClearAuditTrailForDataSet
      // checks the application mode.
      AuditTrailLogger.OutputAuditTrailForDataSet();

      ClearAuditTrailForDataSet();
    }

    public static void ClearAuditTrailForDataSet()
    {
      AuditTrailLogger.ClearAuditTrailForDataSet();
    }
  }
}
