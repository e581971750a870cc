/*
 * Exceptions for batch output that can retry the step that failed. The base class adds a Recover
 * method that does nothing by default. The PDF variant keeps the intermediate XPS path and the
 * target PDF path; Recover converts the XPS file to PDF and then deletes the XPS file. Both paths
 * are written into serialization data, so a deserialized instance can still recover.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet.Output;
using DravoTia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SELRODEX.Kaluza.UI.Sheet
{
    [Serializable]
    public class BatchRecoverableKaluzaException : KaluzaException
    {
        public BatchRecoverableKaluzaException(KaluzaMessage message)
            : base(message)
        {
        }

        public BatchRecoverableKaluzaException(IEnumerable<KaluzaMessage> messages)
            : base(messages, null)
        {
        }

        public BatchRecoverableKaluzaException()
            : base()
        {
        }

        public BatchRecoverableKaluzaException(string message)
            : base(message)
        {
        }

        public BatchRecoverableKaluzaException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected BatchRecoverableKaluzaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Callers invoke this to retry the failed step; the base implementation has no effect.
        /// </summary>
        public virtual void Recover()
        {
        }
    }

    [Serializable]
    public class PdfBatchRecoverableKaluzaException : BatchRecoverableKaluzaException
    {
        public PdfBatchRecoverableKaluzaException(
            KaluzaMessage message,
            string xpsPath,
            string pdfPath
            )
            : base(message)
        {
            // Both paths are required; an empty string is rejected just like null, and both throw
            // ArgumentNullException.
            if (String.IsNullOrEmpty(xpsPath))
            {
                throw new ArgumentNullException("xpsPath");
            }

            if (String.IsNullOrEmpty(pdfPath))
            {
                throw new ArgumentNullException("pdfPath");
            }

            this.XpsPath = xpsPath;
            this.PdfPath = pdfPath;
        }

        /// <summary>
        /// Leaves XpsPath and PdfPath null.
        /// </summary>
        public PdfBatchRecoverableKaluzaException()
            : base()
        {
        }

        public PdfBatchRecoverableKaluzaException(string message)
            : base(message)
        {
        }

        public PdfBatchRecoverableKaluzaException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected PdfBatchRecoverableKaluzaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the keys written by GetObjectData; the key names on both sides must match
            // exactly.
            this.XpsPath = info.GetString("XpsPath");
            this.PdfPath = info.GetString("PdfPath");
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stores the paths so they can be serialized; the deserialization constructor reads
            // them back.
            info.AddValue("XpsPath", XpsPath);
            info.AddValue("PdfPath", PdfPath);
        }

        public string XpsPath
        {
            get;
            private set;
        }

        public string PdfPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Retries the XPS-to-PDF conversion; DravoTia errors are rethrown as KaluzaException carrying
        /// the DravoTia error code.
        /// </summary>
        public override void Recover()
        {
            try
            {
                PdfPrintConstituent.ConvertXpsToPdf(this.XpsPath, this.PdfPath);
            }
            catch (NOException e)
            {
                //Add specific error message
                throw new KaluzaException(SheetMessages.DravotiaErrorMessage((int)e.mError), e);
            }

            // Deletion is best effort: by this point the PDF has been produced, so a failure to
            // remove the XPS file is ignored.
            try
            {
                File.Delete(this.XpsPath);
            }
            catch
            {
            }
        }
    }
}
