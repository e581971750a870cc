/*
 * Holds one ASTM message as an ordered list of records, either built for sending or parsed from
 * received bytes. For sending, BuildHeader adds an H record carrying the system time and a new
 * control ID, and BuildBody adds P, O, one R or M per data item and a closing L. Generate then
 * concatenates each record's text and bytes in list order. For receiving, PreAnalyze splits the
 * raw ASCII text after the first record delimiter, and Analyze parses the header and then each
 * following record into the list. Generate writes records in list order, so they must be added in
 * ASTM sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.LISLib.Common;

namespace SELRODEX.LISLib.ASTMMessage
{
    public class Message : BaseMessage
    {
        /// <summary>
        /// Order sequence number; GetOrderSetID hands out 1 first and then counts up once per call
        /// on the same Message.
        /// </summary>
        private int _SetID = 1;

        private string _UniversalTestID = "";
        public string UniversalTestID
        {
            get { return _UniversalTestID; }
            set { _UniversalTestID = value; }
        }

        private string _CollectionDateTime = "";
        public string CollectionDateTime
        {
            get { return _CollectionDateTime; }
            set { _CollectionDateTime = value; }
        }

        protected List<Record> _RecordList = new List<Record>();       

        public Message()
        {
        }

        public List<Record> RecordList
        {
            get { return _RecordList; }
            set { _RecordList = value; }
        }

        public virtual bool AddRecord(Record rc)
        {
            _RecordList.Add(rc);
            return true;
        }

        /// <summary>
        /// Scans in list order and stops at the first record whose Name equals name.
        /// </summary>
        protected Record GetRecord(string name)
        {
            Record record = null;
            if (_RecordList == null)
            {
                return null;
            }
            for (int i = 0; i < _RecordList.Count; i++)
            {
                record = _RecordList[i];
                if (record != null && record.Name == name)
                {
                    break;
                }
            }
            return record;
        }

        /// <summary>
        /// Collects every record with the given name in list order; the result is empty when none
        /// match and null only when _RecordList was set to null.
        /// </summary>
        public List<Record> GetMultipleRecord(string name)
        {
            List<Record> records = new List<Record>();
            Record record = null;
            if (_RecordList == null)
            {
                return null;
            }
            for (int i = 0; i < _RecordList.Count; i++)
            {
                record = _RecordList[i];
                if (record != null && record.Name == name)
                {
                    records.Add(record);
                }
            }
            return records;
        }

        protected override void BuildBody(List<NodeItem> DataList)
        {
            // Patient Record
            Record rec = RecordFactory.CreateRecord("P");
            rec.Build();
            AddRecord(rec);

            // Taken once per body, so the single O record of a freshly created Message gets "1".
            string orderSetID = GetOrderSetID();

            // Order Record
            Record recO = RecordFactory.CreateO(orderSetID, _SampleID, _UniversalTestID, _CollectionDateTime);            
            recO.Build();
            AddRecord(recO);
            
            // Item i gets sequence number i + 1, so the first queued value becomes record "1" and
            // the second "2", independent of the O record's number.
            for (int i = 0; i < DataList.Count; i++)
            {
                NodeItem nditem = DataList[i];
                int pos = i + 1;
                string observationid = BuildObservationId(nditem);
                Record recR = null;
                // ED items (Base64 file data from ASTM.Enqueue with a byte array) become M
                // records; every other value type becomes an R record that also carries units.
                if (nditem.ValueType == "ED")
                {
                    observationid = BuildImageObservationId(nditem);
                    recR = RecordFactory.CreateM(pos.ToString(), _CollectionDateTime, observationid, nditem.Value, nditem.ValueType);
                }
                else
                {
                    recR = RecordFactory.CreateR(pos.ToString(), observationid, nditem.Value, nditem.Unit, _CollectionDateTime, nditem.ValueType);
                }

                if (recR != null)
                {
                    recR.Build();
                    AddRecord(recR);
                }
            }

            //Last Record L
            Record recL = RecordFactory.CreateRecord("L");
            recL.Build();
            AddRecord(recL);
        }

        protected override void BuildHeader()
        {
	        // Time and control ID are set here, before the H record is created, because CreateH
	        // copies _SystemTime into the header.
	        _SystemTime = GetSystemTime();
	        _ControlID = GenerateControlID();

	        Record rec = RecordFactory.CreateH(_SystemTime,_SendApplication,_SendFacility);
	        rec.Build();
	        AddRecord(rec);
        }

        public bool PreAnalyze(byte[] data) 
        {        
            _MsgText = MessageConvert.ByteToStringASCII(data);

            // IndexOf returns -1 when there is no delimiter, so pos is 0 only in that case;
            // otherwise pos lies just past the first CR. For "H|x\rP|1\r", pos is 4, the header is
            // "H|x\r" and the body is "P|1\r".
            int pos = (_MsgText.IndexOf(Record.Delimiter)) + 1;
            if (pos == 0)
            {
                // 没有找到换行符
                return false;
            }

            _Header = (_MsgText.Substring(0, pos));

            _Body = _MsgText.Substring(pos, _MsgText.Length - pos);
            
            return true;
        }

        public virtual bool Analyze()
        {
            // A header that fails to parse stops the work before anything is added to the list.
            Record Header = RecordFactory.CreateRecord("H");

            bool analyzed = Header.Analyze(_Header);

            if (!analyzed)
            {
                return false;
            }

            AddRecord(Header);

            int index = _Header.Length;

            do
            {

                int Position = index;

                index = _MsgText.IndexOf(Record.Delimiter, Position);
                ++index;                                                                          //定位下一条记录开始处，若不存在则该语句将索引值变为0，因为此时indexof的返回值为-1，-1+1=0

                if (index == 0)                                                                   // 没有找到换行符
                {
                    break;
                }

                int RecordLen = index - Position;                                                 //获取下一条记录长度
                string strRecord = _MsgText.Substring(Position, RecordLen);                       //从当前消息字符串中截取下一条记录
                string strRecordname = Record.GetRecordName(strRecord);                           //获取下一条记录的名称                                
                Record rec = RecordFactory.CreateRecord(strRecordname);                           //根据记录名称生成下一条记录
                // A record whose first letter is not H, P, O, R, L or M gets no object from the
                // factory and is skipped without failing the parse.
                if (rec != null)
                {
                    analyzed = rec.Analyze(strRecord);                                            //调用该条记录的解析函数，解析该条记录中每一个域
                    if (!analyzed)                                                                //记录解析失败
                    {
                        // A record that fails to parse ends the loop; records added before it stay
                        // in the list, and false is returned.
                        break;
                    }
                    AddRecord(rec);                                                               //创建一个记录队列
                }
            }
            while (index > -1);

            // Text after the last CR is never parsed, because the loop breaks once no further
            // delimiter is found.
            return analyzed;
        }

        public virtual int Validate()
        {
            // Returns 2 for every message.
            return 2;
        }

        protected override void Generate()
        {
            // Text that is already present, for example from PreAnalyze on received data, is kept,
            // and no records are generated.
            if (!String.IsNullOrEmpty(_MsgText))
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _RecordList.Count; i++)
            {
                Record rec = _RecordList[i]; ;
                rec.Generate();
                sb.Append(rec.RecordText);

                // Text and bytes are appended side by side, so _MsgBytes follows the same record
                // order as _MsgText.
                _MsgBytes.AddRange(rec.RecordBytes);
            }

            _MsgText = sb.ToString();
        }

        private string GetOrderSetID()
        {
            return (_SetID++).ToString();
        }

        /// <summary>
        /// Puts the test code in the fourth caret-separated component, with three empty components
        /// on each side, so code "GLU" gives "^^^GLU^^^".
        /// </summary>
        private string BuildObservationId(NodeItem nditem)
        {
	        StringBuilder sb = new StringBuilder();
	        sb.Append("^");                                           //第二串码，自定义
	        sb.Append("^");                                           //第三串码，自定义
	        sb.Append("^");	                                          //第四串码，自定义（实验室号）
	        sb.Append(nditem.Code);	                                  //第五串码，检验项目代号
	        sb.Append("^");                                           //第六串码，起始试剂瓶（不用）
	        sb.Append("^");                                           //第七串码，结束试剂瓶（不用）	
	        sb.Append("^");	                                          //消息结构区分字符，ED消息和拓展的ST字符消息



	        return sb.ToString();
        }

        /// <summary>
        /// Yields the same "^^^code^^^" layout as BuildObservationId.
        /// </summary>
        private string BuildImageObservationId(NodeItem nditem)
        {
	        StringBuilder sb = new StringBuilder();
	        sb.Append("^^^");
	        sb.Append(nditem.Code);
	        sb.Append("^^^");

	        return sb.ToString();
        }

    }
}
