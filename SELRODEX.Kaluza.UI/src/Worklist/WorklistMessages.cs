/*
 * Holds the worklist message codes and the factory methods that build user messages for directory
 * scan errors, compensation file open errors, exporting empty statistics and reaching the open
 * limit. Every code is MessageBase plus a small offset. WorklistMessage is an error-type message
 * that also keeps the file name it refers to.
 */
using System;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Has only static members and a private constructor, so it cannot be instantiated.
    /// </summary>
    public sealed class WorklistMessages
    {
        /// <summary>
        /// Exproter Messages 20001-20999 
        /// Wizard Messages   21001-21999 
        /// Worklist Messages 22001-22999
        /// </summary>
        public const int MessageBase = 22000;

        /// <summary>
        /// The values resolve to 22000, 22001, 22002 and 22003.
        /// </summary>
        public const int Worklist_DirectoryErrorCode = MessageBase;
        public const int Worklist_FileOpenCompensationErrorCode = MessageBase + 1;
        internal const int Worklist_ExportEmptyStatisticsErrorCode = MessageBase + 2;
        internal const int Worklist_OpenReachedLimitAlready = MessageBase + 3;

        private WorklistMessages()
        {
        }

        #region Directory scan errors
        /// <summary>
        /// The name is passed as the format argument that fills the resource message text.
        /// </summary>
        internal static WorklistMessage DirectoryErrorMessage(string name)
        {
            return new WorklistMessage(Worklist_DirectoryErrorCode, Resources.Worklist_DirectoryOpenError, name);
        }
        #endregion

        #region File open errors
        internal static WorklistMessage OpenCompensationErrorMessage(string name)
        {
            return new WorklistMessage(Worklist_FileOpenCompensationErrorCode, Resources.Worklist_FileOpenCompensationError, name);
        }

        /// <summary>
        /// Warning with no format arguments; the resource text is used as it is.
        /// </summary>
        internal static  KaluzaMessage ExportEmptyStatistics()
        {
            return new KaluzaMessage(
                KaluzaMessageType.Warning,
                Worklist_ExportEmptyStatisticsErrorCode,
                Resources.Worklist_ExportStatisticsMessage);
        }

        /// <summary>
        /// The capacity fills the resource text so the user sees the limit that was reached.
        /// </summary>
        internal static KaluzaMessage OpenReachedLimitAlready(int capacity)
        {
            return new KaluzaMessage(
                KaluzaMessageType.Warning,
                Worklist_OpenReachedLimitAlready,
                Resources.Worklist_OpenReachedLimitAlready, 
                capacity);
        }
        #endregion
    }

    /// <summary>
    /// Always created as an Error-type message. The file name goes into the message text and is
    /// also kept in FileName for callers that need it separately.
    /// </summary>
    internal class WorklistMessage : KaluzaMessage
    {
        public String FileName { get; private set; }

        public WorklistMessage(int errorCode, string messageFormat, string file)
            : base(KaluzaMessageType.Error, errorCode, messageFormat, file)
        {
            FileName = file;
        }
    }
}
