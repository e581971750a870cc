/*
 * Holds the shared queues of the LIS link behind one process-wide RxTxManager. It keeps outgoing
 * requests waiting to be sent, received message bodies waiting to be parsed, and sent requests
 * still waiting for the LIS to confirm them. Each collection has its own lock, so a thread filling
 * one never waits on a thread draining another. In NetWork a request moves from the transmit
 * queue, through the socket, into the pending list, while message bodies cut out of the socket
 * data go onto the receive queue. Dequeue methods return null on an empty collection instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.LISLib.Common
{
    /// <summary>
    /// 需求单
    /// </summary>
    class TxMessage
    {
        /// <summary>
        /// Set only by the constructor and exposed read-only, so a request cannot change once it is
        /// queued.
        /// </summary>
        private BaseMessage _Message;

        private string _ControlID = "";
        private string _SampleID = "";
        public TxMessage(string ControlID, string SampleID,BaseMessage msg)
        {
            this._ControlID = ControlID;
            this._SampleID = SampleID;
            this._Message = msg;
        }
        public BaseMessage Message
        {
            get { return _Message; }
        }

        public string ControlID
        {
            get { return _ControlID; }
        }

        public string SampleID
        {
            get { return _SampleID; }
        }
    }

    /// <summary>
    /// 待确认队列 ///只要使用消息高速队列就可以
    /// </summary>
    class ValidateItem
    {
        private string _ControlID = "";
        public string ControlID
        {
            set { _ControlID = value; }
            get { return _ControlID; }
        }

        /// <summary>
        /// NetWork.SendMessage sets this to DateTime.Now right after writing the request, so it
        /// holds the local send time.
        /// </summary>
        private DateTime _Time;
        public DateTime Time
        {
            set { _Time = value; }
            get { return _Time; }
        }

        private string _SampleID = "";
        public string SampleID
        {
            set { _SampleID = value; }
            get { return _SampleID; }
        }
        private BaseMessage _Message;
        public BaseMessage Message 
        {
            set { _Message = value; }
            get { return _Message; }
        }
    }

    /// <summary>
    /// 收发队列管理
    /// </summary>
    class RxTxManager
    {
        //收发队列锁
        private object _RxSyncLock = new object();
        private object _TxSyncLock = new object();
        private object _ValidateItemListSyncLock = new object();

        //发送队列
        private Queue<TxMessage> _TxQueue = new Queue<TxMessage>();

        //接收队列
        private Queue<List<byte>> _RxQueue = new Queue<List<byte>>();

        //已经发送但未收到LIS确认消息的列表
        private List<ValidateItem> _ValidateItemList = new List<ValidateItem>();

        public RxTxManager(){}

        #region Singleton (每种反算LIS的客户端只能有一个)

        //实例锁
        private static object _InstanceLock = new object();

        //实例
        private static RxTxManager _Instance = null;

        /// <summary>
        /// The null check and the creation both happen under _InstanceLock, so concurrent first
        /// calls still get one shared instance.
        /// </summary>
        public static RxTxManager GetInstance()
        {
            lock (_InstanceLock)
            {
                if (null == _Instance)
                {
                    _Instance = new RxTxManager();
                }

                return _Instance;
            }
        }
        #endregion

        #region 发送队列
        /// <summary>
        /// 进队
        /// </summary>
        /// <param name="txmsg"></param>
        public void EnterTxQueue(TxMessage txmsg)
        {
            lock (_TxSyncLock)
            {
                _TxQueue.Enqueue(txmsg);
            }
        }

        public TxMessage DeTxQueue()
        {
            // Check and dequeue happen under the same lock, so another consumer cannot empty the
            // queue in between; null means nothing was queued.
            TxMessage msg = null;
            lock (_TxSyncLock)
            {
                if (_TxQueue.Count > 0)
                {
                    msg = _TxQueue.Dequeue();
                }
            }

            return msg;
        }
        #endregion

        #region 接收队列
        /// <summary>
        /// 进队
        /// </summary>
        /// <param name="msg"></param>
        public void EnterRxQueue(List<byte> msg)
        {
            lock (_RxSyncLock)
            {
                // Each entry is one message body whose start, end and CR bytes NetWork has already
                // stripped.
                _RxQueue.Enqueue(msg);
            }
        }

        /// <summary>
        /// 出队
        /// </summary>
        public List<byte> DeRxQueue()
        {
            lock (_RxSyncLock)
            {
                List<byte> msg = null;

                if (_RxQueue.Count > 0)
                {
                    msg = _RxQueue.Dequeue();
                }

                return msg;
            }
        }
        #endregion

        #region 需求单处理

        /// <summary>
        /// 将需求单加入待确认列表中
        /// </summary>
        /// <param name="item"></param>
        public void EnterValidateItemList(ValidateItem item)
        {
            lock (_ValidateItemListSyncLock)
            {
                _ValidateItemList.Add(item);
            }
        }

        /// <summary>
        /// Linear search for the first item whose ControlID equals the argument; that item is
        /// removed and returned, or null if none matches. With duplicates only the first goes: for
        /// pending items A, B, A, removing A leaves B, A.
        /// </summary>
        public ValidateItem RemoveValidateItemList(string ControlID)
        {
            lock (_ValidateItemListSyncLock)
            {
                for (int i = 0; i < _ValidateItemList.Count; i++)
                {
                    ValidateItem item = _ValidateItemList[i];
                    if (ControlID == item.ControlID)
                    {
                        _ValidateItemList.RemoveAt(i);
                        return item;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Items are appended by EnterValidateItemList, so index 0 is the oldest pending request;
        /// it is removed and returned, or null when the list is empty.
        /// </summary>
        public ValidateItem DeValidateItemList()
        {
            lock (_ValidateItemListSyncLock)
            {
                if (_ValidateItemList.Count < 1)
                {
                    return null;
                }
                ValidateItem item = _ValidateItemList[0];
                _ValidateItemList.RemoveAt(0);

                return item;
            }
        }

        /// <summary>
        /// NetWork.ReceiveThread polls this to decide whether to read from the socket at all.
        /// </summary>
        public bool IsValidateItemListEmpty()
        {
            lock (_ValidateItemListSyncLock)
            {
                return _ValidateItemList.Count == 0;
            }
        }
        #endregion

        #region 队列操作

        /// <summary>
        /// 接收队列是否为空
        /// </summary>
        /// <returns></returns>
        public bool IsRxEmpty()
        {
            lock (_RxSyncLock)
            {
                return _RxQueue.Count == 0;
            }
        }

        /// <summary>
        /// 清空发送队列
        /// </summary>
        public void ClearTxQueue()
        {
            lock (_TxSyncLock)
            {
                _TxQueue.Clear();
            }
        }

        /// <summary>
        /// 清空接收队列
        /// </summary>
        public void ClearRxQueue()
        {
            lock (_RxSyncLock)
            {
                _RxQueue.Clear();
            }
        }

        /// <summary>
        /// 清空需求单列队
        /// </summary>
        public void ClearValidateItemList()
        {
            lock (_ValidateItemListSyncLock)
            {
                int count = _ValidateItemList.Count;
                // Removes every item, with the same effect as Clear.
                _ValidateItemList.RemoveRange(0, count);
            }
        }
        #endregion

    }
}
