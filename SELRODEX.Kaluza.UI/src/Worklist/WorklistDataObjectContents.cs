/*
 * Holds worklist entries as a serialized Analysis in a memory stream, together with the entry
 * count and the serializer version that wrote them. Build copies the entries into a temporary
 * Analysis, dumps it in clipboard mode and wraps the stream, and GetAnalysis reads it back into a
 * new Analysis. The version is compared with the current serializer version so that newer formats
 * are refused instead of read. The instance owns its stream and releases it on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class WorklistDataObjectContents : IDisposable
    {
        private int _Count;
        private MemoryStream _MemoryStream;

        public int Count
        {
            get { return _Count; }
        }

        public int Version { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether true if the
        /// format of the data in the current instance can
        /// be loaded by the current version.
        /// </summary>
        public bool IsLoadableVersion
        {
            // Data written as version 3 cannot be loaded when the current version is 2, but data
            // from version 2 or lower can.
            get { return Version <= Serializer.CurrentVersion; }
        }

        public MemoryStream MemoryStream
        {
            get { return _MemoryStream; }
        }

        #region Constructor(s)
        private WorklistDataObjectContents(MemoryStream ms, int count, int version)
        {
            if (ms == null)
            {
                throw new ArgumentNullException("ms");
            }

            _MemoryStream = ms;
            // Rewinding here makes a later load start at the beginning of what Dump wrote.
            _MemoryStream.Position = 0;
            _Count = count;
            Version = version;
        }

        /// <summary>
        /// Used by BuildEmpty: no stream, Count 0 and Version 0, so GetAnalysis rejects such an
        /// instance with an ArgumentException.
        /// </summary>
        private WorklistDataObjectContents()
        {
        }
        #endregion

        ~WorklistDataObjectContents()
        {
            Dispose(false);
        }

        #region Public Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The stream is released only on explicit disposal; the finalizer path leaves managed
        /// objects alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _MemoryStream != null)
            {
                _MemoryStream.Dispose();
                _MemoryStream = null;
            }
        }
        #endregion

        /// <summary>
        /// Returns null without calling the action when entries is null; otherwise the caller owns
        /// the returned contents and must dispose them.
        /// </summary>
        public static WorklistDataObjectContents Build(AnalysisModel model, IEnumerable<WorklistEntry> entries, Action<WorklistDataObjectContents> action)
        {
            WorklistDataObjectContents returnValue = null;
            if (entries == null)
            {
                return returnValue;
            }

            using (Analysis analysis = new Analysis(model))
            {
                int count = 0;
                foreach (WorklistEntry entry in entries)
                {
                    // Copies are added, so the serialized data does not share entries with the
                    // live worklist.
                    analysis.Worklist.AddCopy(entry);
                    count++;
                }

                System.IO.MemoryStream ms = new MemoryStream();
                Serializer serializer = Serializer.Create(model, SerializerMode.Clipboard, ms);
                serializer.Dump(analysis);
                // The serializer's version is stored with the data so that readers can check it
                // before loading.
                returnValue = new WorklistDataObjectContents(ms, count, serializer.Version);
                if (action != null)
                {
                    action(returnValue);
                }
            }

            return returnValue;
        }

        public static WorklistDataObjectContents BuildEmpty()
        {
            return new WorklistDataObjectContents();
        }

        public static Analysis GetAnalysis(AnalysisModel model, WorklistDataObjectContents dataObject)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject");
            }

            if (dataObject.MemoryStream == null)
            {
                throw new ArgumentException("memory stream is null");
            }

            // A payload from a newer version returns null rather than an exception, so callers
            // need to handle both.
            if (!dataObject.IsLoadableVersion)
            {
                return null;
            }

            Serializer serializer = Serializer.Create(model, SerializerMode.Clipboard, dataObject.MemoryStream);
            // The caller owns the new Analysis and must dispose it.
            Analysis returnValue = new Analysis(model);
            serializer.Load(returnValue);
            return returnValue;
        }
    }
}
