/*
 * Polls on a timer for LIS replies and turns them into result events. After StartMonitor, one
 * shared instance runs RxMonitor every 500 ms. Each tick either parses the next received buffer as
 * an ACK^R01 and matches it by control ID to a pending item in RxTxManager, or, when nothing
 * usable arrived, checks one pending item for timeout. Both paths update the log and call the
 * handler passed to SetResultEventHanlder, so that handler and MessageParam must be assigned
 * before replies or timeouts are processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;
using System.Threading;
using System.Windows.Threading;
namespace SELRODEX.LISLib.HL7Message
{
    class Validator
    {
        private Timer _MonitorTimer = null;
        /// <summary>
        /// Because it is static, the handler is shared by every caller, and SetResultEventHanlder
        /// replaces it rather than adding another.
        /// </summary>
        private static event ResultEventHandler _LISResponseHandler;
        private static object _InstanceLock = new object();
        private static Validator _self = null;
        /// <summary>
        /// Timeout in seconds, compared with the time elapsed since a pending item's Time stamp.
        /// </summary>
        private static int _TimeOut = 30;
        private int _delayStart = 0;
        /// <summary>
        /// Timer period in milliseconds. With _delayStart at 0, the first tick runs immediately.
        /// </summary>
        private int _interVal = 500;

        public static int TimeOut
        {
            set
            {
                _TimeOut = value;
            }

            get
            {
                return _TimeOut;
            }
        }

        public static LISMessageParameter MessageParam;

        /// <summary>
        /// The value is kept in a static field, so every instance sees the same dispatcher.
        /// </summary>
        public Dispatcher InvokeDispatcher
        {
            set
            {
                _InvokeDispatcher = value;
            }
            get
            {
                return _InvokeDispatcher;
            }
        }

        private static Dispatcher _InvokeDispatcher = null;

        private Validator() { }

        /// <summary>
        /// The lock ensures only one instance is created, even when several threads call this at
        /// once.
        /// </summary>
        public static Validator GetInstance()
        {
            lock(_InstanceLock)
            {
                if (_self == null)
                {
                    _self = new Validator();
                }
                return _self;
            }           
        }

        public void SetResultEventHanlder(ResultEventHandler handler)
        {
            _LISResponseHandler = handler;
        }

        /// <summary>
        /// Calling this while the timer is running does nothing. Stop disposes the timer, so a
        /// later StartMonitor creates a new one.
        /// </summary>
        public void StartMonitor()
        {
            if (_MonitorTimer == null)
            {
                _MonitorTimer = new Timer(new TimerCallback(RxMonitor), this,_delayStart,_interVal);
            }
        }

        public void Stop()
        {
            if (_MonitorTimer != null)
            {
                _MonitorTimer.Dispose();
                _MonitorTimer = null;
            }
        }

        public static void RxMonitor(object obj)
        {
            OnResponse();
        }

       
        private static void OnResponse()
        {
            ValidateMessage();
        }

        /// <summary>
        /// Handles at most one received buffer per tick. An empty queue, a failed PreAnalyze or a
        /// failed Analyze falls back to a timeout check, so pending items still expire when no
        /// valid reply arrives. A null buffer returns without that check, and a parsed message not
        /// named ACK^R01 is ignored.
        /// </summary>
        private static void ValidateMessage()
        {
            bool ret = RxTxManager.GetInstance().IsRxEmpty();
            if (ret)
            {
                IsLISTimeOut();
                return;
            }
            List<byte> buffer = RxTxManager.GetInstance().DeRxQueue();
            if (buffer == null)
            {
                return;
            }
            byte[] bytes = buffer.ToArray();

            // A new empty ACK^R01 is created for each buffer and then filled by PreAnalyze and
            // Analyze.
            Message rxMsg = HL7MessageBuilder.Create(HL7MessageBuilder.MessageType.ACK_R01,MessageParam);
           
            ret = rxMsg.PreAnalyze(bytes);
            if (!ret)
            {
                IsLISTimeOut();
                return;
            }
            ret = rxMsg.Analyze();
            if (!ret)
            {
                IsLISTimeOut();
                return;
            }
            if (rxMsg.Name == "ACK^R01")
            {
                ACK(rxMsg);
            }
        }

        /// <summary>
        /// Validate returns an error code and sets ValidateControlID and HL7ERRORCODE. The control
        /// ID picks out and removes the matching pending item. If no item matches, no event is
        /// raised. For a match, the elapsed time in milliseconds is logged; success sets status 0,
        /// and any other code logs a rejection.
        /// </summary>
        private static void ACK(Message msg)
        {
            string currentControlID = "";
            string errorCode = "";
            int code = msg.Validate();
            currentControlID = msg.ValidateControlID;
            errorCode = msg.HL7ERRORCODE;

            ValidateItem Item = RxTxManager.GetInstance().RemoveValidateItemList(currentControlID);
            if (Item != null)
            {
                DateTime nowTime = DateTime.Now;
                int ElaspeTime = (int)nowTime.Subtract(Item.Time).TotalMilliseconds;
                LISLog.UpdateElaspedTime(Item.ControlID, ElaspeTime);
                if (code == ErrorCode.SUCCESS)
                {
                    LISLog.UpdateStatus(Item.ControlID, 0);
                }
                else
                {
                    LISLog.LogError(Item.ControlID, LOGDescription.LISREREJECT,
                        LOGDescription.LISREREJECT, Item.Message.MsgText, LISLog.GetCurrentTime(), Item.SampleID);
                }

                ResultEventArgs args = FillResultEventArgs(code, currentControlID, errorCode, Item.SampleID);

                _LISResponseHandler.Invoke(args);
            }

        }

        /// <summary>
        /// HintMessage is looked up in ERRORDescription.ERRTable by code, so the code must be
        /// present in that table.
        /// </summary>
        private static ResultEventArgs FillResultEventArgs(int code, string ControlID, string ErrorCode, string SampleID)
        {
            ResultEventArgs args = new ResultEventArgs();
            args.HintMessage = ERRORDescription.ERRTable[code];
            args.ControlID = ControlID;
            args.ErrorCode = code;
            args.SampleID = SampleID;
            return args;
        }

        /// <summary>
        /// Checks one pending item per call. If it is older than _TimeOut seconds, it is reported
        /// as LIS_RESPONSE_TIMEOUT and not put back; otherwise it is re-queued. With TimeOut 30, an
        /// item sent 31 s ago times out, and one sent 10 s ago goes back into the list.
        /// </summary>
        private static void IsLISTimeOut()
        {
            bool empty = RxTxManager.GetInstance().IsValidateItemListEmpty();
            if (!empty)
            {
                ValidateItem Item = RxTxManager.GetInstance().DeValidateItemList();
                DateTime nowTime = DateTime.Now;
                if (nowTime.Subtract(Item.Time).TotalSeconds > _TimeOut)
                {
                    ResultEventArgs args = FillResultEventArgs(ErrorCode.LIS_RESPONSE_TIMEOUT, Item.ControlID, "", Item.SampleID);
                    int ElaspeTime = (int)nowTime.Subtract(Item.Time).TotalMilliseconds;
                    LISLog.UpdateElaspedTime(Item.ControlID, ElaspeTime);
                    LISLog.LogError(Item.ControlID, LOGDescription.LISTIMEOUT,
                                LOGDescription.LISTIMEOUT_Detail, Item.Message.MsgText, LISLog.GetCurrentTime(), Item.SampleID);
                    _LISResponseHandler.Invoke(args);
                }
                else
                {
                    RxTxManager.GetInstance().EnterValidateItemList(Item);
                }

            }
        }

    }
}
