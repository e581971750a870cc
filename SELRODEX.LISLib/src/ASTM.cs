/*
 * Exposes the LISInterface operations for ASTM output: callers queue test values into a
 * LISDataSource, then Export turns everything queued into one ASTM Message, puts it on the shared
 * RxTxManager transmit queue and starts the transmitter. Init must run first, because it creates
 * the transmitter for config.Type, stores the message parameters and captures the calling thread's
 * Dispatcher. Transmitter callbacks arrive through OnResponse and OnConnectChanged and are
 * re-posted to that dispatcher. Handlers added with the Add...Handler methods therefore run on the
 * thread that called Init, not on the transmitter's thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.LISLib.Common;
using System.Windows.Threading;
using SELRODEX.LISLib;
using SELRODEX.LISLib.Communication;
using SELRODEX.LISLib.ASTMMessage;
using SELRODEX.LISLib.Log;

namespace SELRODEX.LISLib
{
    public class ASTM : LISInterface
    {
        private LISDataSource _DataSource;
        private Configuration _Config;
        private LISMessageParameter _MessageParam;
        private IASTMTransmiter _Transmiter;
        private Message _Message;        
        private event ResultEventHandler _LISResponse;
        private event ConnectStatusEventHandler _ConnectChanged;

        /// <summary>
        /// Dispatcher of the thread that called Init; every event raised to callers is posted
        /// through it, so that thread needs a running dispatcher for the handlers to execute.
        /// </summary>
        private Dispatcher _InvokeDispatcher;

        #region LISInterface接口实现

        /// <summary>
        /// 初始化发送器与数据源
        /// </summary>
        /// <param name="config"></param>
        /// <param name="param"></param>
        public void Init(Configuration config, LISMessageParameter param)
        {
            // The factory picks the transport from config.Type; the two callbacks passed in are
            // the only route by which the transmitter reports back to this class.
            _Transmiter = ASTMTransmiterFactory.CreateTransmiter(config.Type);
            _Transmiter.Init(config, OnResponse, OnConnectChanged);

            _MessageParam = param;

            _DataSource = new LISDataSource();
            _InvokeDispatcher = Dispatcher.CurrentDispatcher;
        }

        public void AddResponseEventHandler(ResultEventHandler resultHanlder)
        {
            _LISResponse += resultHanlder;
        }

        public void AddConnectStatusEventHandler(ConnectStatusEventHandler connectHandler)
        {
            _ConnectChanged += connectHandler;
        }

        /// <summary>
        /// 停止Transmiter
        /// </summary>
        public void Stop()
        {
            //停止发送线程
            //清空发送队列
            RxTxManager.GetInstance().ClearTxQueue();
            _Transmiter.Stop();
        }

        /// <summary>
        /// 生成消息，并将消息放入发送队列
        /// </summary>
        public void Export()
        {           
            // Builds the message from every item queued so far and enqueues it; when nothing has
            // been queued no message is built, but Start is still called.
            MessageGenerator();
            bool result = _Transmiter.Start();
            //发送队列是否有数据
            if (result == false)
            {
                // A false result from Start leads to Stop, which calls ClearTxQueue on the shared
                // RxTxManager before stopping the transmitter, so the message just enqueued by
                // MessageGenerator is cleared as well.
                Stop();
            }
        }

        /// <summary>
        /// 获取消息结构参数
        /// </summary>
        /// <returns></returns>
        public LISMessageParameter GetMessageParameter()
        {
            return _MessageParam;
        }

        /// <summary>
        /// 设置消息结构参数
        /// </summary>
        public void SetMessageParameter(LISMessageParameter messageParameter)
        {
            _MessageParam = messageParameter;
        }

        /// <summary>
        /// 入列字符串类型消息
        /// </summary>
        /// <param name="value"></param>
        /// <param name="code"></param>
        /// <param name="text"></param>
        public void Enqueue(string value, string code, string text)
        {
            // String values are tagged "ST" with no units; NodeItem takes the code before the
            // value, the reverse of this method's parameter order.
            NodeItem item = new NodeItem(code, value, "ST", "", text);
            _DataSource.AddItem(item);
        }

        /// <summary>
        /// 入列数值类型消息
        /// </summary>
        /// <param name="value"></param>
        /// <param name="code"></param>
        /// <param name="units"></param>
        /// <param name="text"></param>
        public void Enqueue(double value, string code, string units, string text)
        {
            // Numbers are tagged "NM" and formatted with the invariant culture, so 3.5 always
            // becomes "3.5" and never "3,5", whatever the machine's locale.
            NodeItem item = new NodeItem(code, value.ToString(CultureInfo.InvariantCulture), "NM", units, text);
            _DataSource.AddItem(item);
        }

        /// <summary>
        /// 入列字符型列表
        /// </summary>
        /// <param name="exportlist"></param>
        public void Enqueue(List<Tuple<string, string, string>> exportlist)
        {
            for (int i = 0; i < exportlist.Count; i++)
            {
                var node = exportlist[i];
                // Each tuple is read as (code, value, text); the items become "ST" entries in list
                // order, and that order later sets their sequence numbers in the message.
                NodeItem item = new NodeItem(node.Item1, node.Item2, "ST", "",node.Item3);
                _DataSource.AddItem(item);
            }
            
        }

        /// <summary>
        /// 入列数值型列表
        /// </summary>
        /// <param name="exportlist"></param>
        public void Enqueue(List<Tuple<string, double, string, string>> exportlist)
        {
            for (int i = 0; i < exportlist.Count; i++)
            {
                var node = exportlist[i];
                // Each tuple is read as (code, number, units, text); numbers use the invariant
                // culture, as in the single-value overload.
                NodeItem item = new NodeItem(node.Item1, node.Item2.ToString(CultureInfo.InvariantCulture), "NM", node.Item3, node.Item4);
                _DataSource.AddItem(item);
            }
        }

        /// <summary>
        /// 入列二进制数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type"></param>
        /// <param name="code"></param>
        /// <param name="fileDescription"></param>
        public void Enqueue(byte[] data, string type, string code, string fileDescription)
        {
            // The bytes become plain Base64 text with no prefix, e.g. {1, 2, 3} becomes "AQID".
            string convertedValue = MessageConvert.FileToEDWithOutPrefix(data);

            // The "ED" tag makes Message.BuildBody emit an M record for this item instead of an R
            // record.
            NodeItem item = new NodeItem(code, convertedValue, "ED", "", fileDescription);
            _DataSource.AddItem(item);
        }

        #endregion

        private void OnResponse(ResultEventArgs e)
        {
            // BeginInvoke posts asynchronously, so the transmitter thread does not wait for the
            // subscribers of _LISResponse to finish.
            _InvokeDispatcher.BeginInvoke(DispatcherPriority.Normal, _LISResponse, e);
        }

        private void OnConnectChanged(object sender, LISLinkStatusArgs e)
        {
            // Only non-Active link states are forwarded; a change to Active is not reported to
            // subscribers.
            if (e.LinkStatus != LISLinkStatus.Active)
            {
                // Subscribers receive this ASTM instance as sender, not the transmitter that
                // raised the change.
                _InvokeDispatcher.BeginInvoke(DispatcherPriority.Normal, _ConnectChanged, this, e);
            }
        }

        /// <summary>
        /// 生成消息，并将消息放入发送队列
        /// </summary>
        private void MessageGenerator()
        {
            
            // A new Message is created on every export from the current _MessageParam, so
            // parameters set with SetMessageParameter take effect at the next Export.
            _Message = ASTMMessageBuilder.CreateASTMMessage(_MessageParam);

            List<NodeItem> dataList = _DataSource.GetItemList();
            if (dataList.Count > 0)
            {
                // Message.BuildBody maps each "ED" item to an M record and every other item to an
                // R record.
                _Message.Build(dataList);
                // The message is queued under its ControlID and SampleID and then logged with
                // status UN_SEND and the current time.
                TxMessage txMessage = new TxMessage(_Message.ControlID, _Message.SampleID, _Message);
                RxTxManager.GetInstance().EnterTxQueue(txMessage);
                LISLog.LogInfoRecord(_Message, (int)TxStatus.UN_SEND, LISLog.GetCurrentTime(), 0);

            }
        }
    }
}
