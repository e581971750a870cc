namespace SELRODEX.LISLib.Common
{
    /// <summary>
    /// Status written to the log's status column when a message is queued; the acknowledgement
    /// sets it to 0 (LOGSTATUS.SUCCESS), and any other value reads as not sent.
    /// </summary>
    public enum TxStatus
    {
        UN_SEND = 1
    }
}
