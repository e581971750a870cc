/*
 * Public HL7 entry point that collects result items, builds one ORU^R01 message from them on each
 * Export, and hands it to the network layer through the shared transmit queue. Enqueue overloads
 * add typed items to a data source. Export builds the message, queues it with an UN_SEND log
 * record and starts the connection if needed. Validation results and link-status changes arrive on
 * other threads and are posted back through the Dispatcher captured in Init. Init must be called
 * before Export or Stop, because it creates the data source and the network objects.
 */
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Communication;
using SELRODEX.LISLib.HL7Message;
using SELRODEX.LISLib.Log;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Threading;

///Description: 1)Only implment the MLLP+HL7协议 in HIA-0977-3.0医学实验室信息系统与医院信息系统通讯接口规范
///2)目前只支持ORU^R01消息， 所以只定义了ORU_R01
namespace SELRODEX.LISLib
{
    /// <summary>
    /// HL7通讯协议实现
    /// </summary>
    public class HL7 : LISInterface
    {

        LISDataSource _DataSource;
        Configuration _Config;
        NetWork _NetWork;
        HL7Message.Message _Message;
        private event ResultEventHandler _LISResponse;
        private event ConnectStatusEventHandler _ConnectChanged;
        /// <summary>
        /// Dispatcher of the thread that called Init; both events are raised through it, so their
        /// handlers run on that thread.
        /// </summary>
        private Dispatcher _InvokeDispatcher;

        /// <summary>
        /// 实验室参数
        /// </summary>
        LISMessageParameter _MessageParam;

        public void Init(Configuration config, LISMessageParameter param)
        {
            _Config = config;
            _MessageParam = param;

            // Validator results come back through OnResponse, which posts them to the captured
            // dispatcher.
            Validator.GetInstance().SetResultEventHanlder(OnResponse);

            _InvokeDispatcher = Dispatcher.CurrentDispatcher;

            HL7Message.Validator.MessageParam = param;
            HL7Message.Validator.TimeOut = _Config.CommandTimeoutSeconds;

            _DataSource = new LISDataSource();

            _NetWork = new NetWork();

            _NetWork.SetUp(_Config.LISAddress, _Config.LISPort, OnConnectChanged);
            // The network takes milliseconds, so 30 seconds becomes 30000; the Validator receives
            // the same value in seconds.
            _NetWork.TimeOut = _Config.CommandTimeoutSeconds * 1000;
        }

        public void SetMessageParameter(LISMessageParameter messageParameter)
        {
            _MessageParam = messageParameter;
        }

        public LISMessageParameter GetMessageParameter()
        {
            return _MessageParam;
        }

        public void AddResponseEventHandler(ResultEventHandler resultHanlder)
        {
            _LISResponse += resultHanlder;
        }

        public void AddConnectStatusEventHandler(ConnectStatusEventHandler connectHandler)
        {
            _ConnectChanged += connectHandler;
        }


        public void Export()
        {
            MessageGenerator();

            // The message is queued before the connection starts, so it is already waiting when
            // the link comes up; an open connection is not restarted.
            if (!_NetWork.Connected)
            {
                _NetWork.Start();
            }
        }

        public void Clear()
        {
            // Drops pending outgoing messages, incoming messages and validation entries without
            // touching the connection.
            RxTxManager.GetInstance().ClearTxQueue();
            RxTxManager.GetInstance().ClearRxQueue();
            RxTxManager.GetInstance().ClearValidateItemList();
        }

        public void Stop()
        {
            Validator.GetInstance().Stop();
            RxTxManager.GetInstance().ClearTxQueue();
            RxTxManager.GetInstance().ClearRxQueue();
            RxTxManager.GetInstance().ClearValidateItemList();
            _NetWork.Stop();
        }

        private void OnResponse(ResultEventArgs e)
        {
            // BeginInvoke returns at once; the handler runs later on the dispatcher thread.
            _InvokeDispatcher.BeginInvoke(DispatcherPriority.Normal, _LISResponse, e);
        }

        private void OnConnectChanged(object sender, LISLinkStatusArgs e)
        {
            // Any status other than Active stops the session, discarding all queued messages,
            // before listeners are told.
            if (e.LinkStatus != LISLinkStatus.Active)
            {
                Stop();
                _InvokeDispatcher.BeginInvoke(DispatcherPriority.Normal, _ConnectChanged, this, e);
            }
        }

        private void MessageGenerator()
        {
            // A new message is created from the current message parameters on every Export, so
            // SetMessageParameter affects only later exports.
            _Message = HL7MessageBuilder.Create(HL7MessageBuilder.MessageType.ORU_R01, _MessageParam);

            List<NodeItem> datalist = _DataSource.GetItemList();
            // With no items nothing is queued or logged, though Export still starts the network
            // when it is disconnected.
            if (datalist.Count > 0)
            {
                _Message.Build(datalist);

                //添加message进待发送队列
                TxMessage txmessage = new TxMessage(_Message.ControlID, _Message.SampleID, _Message);
                RxTxManager.GetInstance().EnterTxQueue(txmessage);

                //写发送记录
                LISLog.LogInfoRecord(_Message, (int)TxStatus.UN_SEND, LISLog.GetCurrentTime(), 0);
            }
        }

        public void Enqueue(string value, string code, string text)
        {
            // NodeItem takes code, value, value type, units and text; string values are typed ST
            // and carry no units.
            NodeItem item = new NodeItem(code, value, "ST", "", text);
            _DataSource.AddItem(item);
        }

        public void Enqueue(double value, string code, string units, string text)
        {
            // The invariant culture keeps the decimal point, so 1.5 is written as "1.5" even where
            // the local culture uses a comma; numeric values are typed NM.
            NodeItem item = new NodeItem(code, value.ToString(CultureInfo.InvariantCulture), "NM", units, text);
            _DataSource.AddItem(item);
        }
        
        public void Enqueue(List<Tuple<string, string, string>> exportlist)
        {
            for (int i = 0; i < exportlist.Count; i++)
            {
                Tuple<string, string, string> tuple = exportlist[i];
                // Tuple items are code, value and text, in that order.
                NodeItem item = new NodeItem(tuple.Item1, tuple.Item2, "ST", "", tuple.Item3);
                _DataSource.AddItem(item);
            }
        }

        public void Enqueue(List<Tuple<string, double, string, string>> exportlist)
        {
            for (int i = 0; i < exportlist.Count; i++)
            {
                Tuple<string, double, string, string> tuple = exportlist[i];
                // Tuple items are code, numeric value, units and text, in that order.
                NodeItem item = new NodeItem(tuple.Item1, tuple.Item2.ToString(CultureInfo.InvariantCulture), "NM", tuple.Item3, tuple.Item4);
                _DataSource.AddItem(item);
            }
        }

        public void Enqueue(byte[] data, string type, string code, string fileDescription)
        {
            // Binary data is encoded by FileToED, together with its type, into an ED field.
            string encodefield = MessageConvert.FileToED(data, type);
            NodeItem item = new NodeItem(code, encodefield, "ED", "", fileDescription);
            _DataSource.AddItem(item);
        }
    }
}
