/*
 * Base for HL7 messages, which holds a message as an ordered list of segments and has two paths
 * through it. For an outgoing message, BuildHeader adds an MSH segment with the current time and a
 * new control ID, subclasses add body segments, and Generate turns the list into _MsgText and
 * _MsgBytes. For incoming data, PreAnalyze splits the raw text at the first segment delimiter into
 * header and body. Analyze must follow, parsing the MSH header and then each delimiter-terminated
 * segment into the list. Validate returns 2 unless a subclass checks further.
 */
using SELRODEX.LISLib.Common;
using SELRODEX.LISLib.Log;
using System;
using System.Collections.Generic;
using System.Text;

namespace SELRODEX.LISLib.HL7Message
{
    /// <summary>
    /// HL7报文实体类，所有报文的基类
    /// </summary>
    public class Message : BaseMessage
    {


        /// <summary>
        /// segment列表
        /// </summary>
        protected List<Segment> _SegmentList = new List<Segment>();

        /// <summary>
        /// segment列表属性
        /// </summary>
        public List<Segment> SegmentList
        {
            get { return _SegmentList; }
            set { _SegmentList = value; }
        }

        protected Message()
        {
        }

        /// <summary>
        /// 添加一个新的Segment
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        public virtual bool AddSegment(Segment seg)
        {
            // Appends in order with no duplicate check and returns true every time; list order
            // becomes the order of the generated text.
            _SegmentList.Add(seg);
            return true;
        }

        /// <summary>
        /// 从获取指定Segment
        /// </summary>
        /// <param name="name">Segment的Name</param>
        /// <returns></returns>
        protected Segment GetSegment(string name)
        {
            // If no segment matches, null is returned.
            Segment seg = null;
            // Returns the first segment with the given name, so a repeated segment yields only its
            // first occurrence.
            if (_SegmentList == null)
            {
                return null;
            }
            for (int i = 0; i < _SegmentList.Count; i++)
            {
                seg = _SegmentList[i];
                if (seg != null && seg.Name == name)
                {
                    return seg;
                }
            }
            return null;
        }

        /// <summary>
        /// 从获取指定多个Segment
        /// </summary>
        /// <param name="name">Segment的Name</param>
        /// <returns></returns>
        public List<Segment> GetMultipleSegment(string name)
        {
            Segment seg = null;
            List<Segment> multipleSeg = new List<Segment>();
            // Returns every match in list order: an empty list when none match, and null only when
            // the segment list itself is null.
            if (_SegmentList == null)
            {
                return null;
            }
            for (int i = 0; i < _SegmentList.Count; i++)
            {
                seg = _SegmentList[i];
                if (seg != null && seg.Name == name)
                {
                    multipleSeg.Add(seg);
                }
            }
            return multipleSeg;
        }

        /// <summary>
        /// 构造Message消息体
        /// </summary>
        /// <param name="DataList">待导出的Datalist</param>
        protected override void BuildBody(List<NodeItem> DataList)
        {

        }

        /// <summary>
        /// 构造Header
        /// </summary>
        protected override void BuildHeader()
        {            ////系统当前时间
            _SystemTime = GetSystemTime();
            ////从LIS上取得的唯一ID
            _ControlID = GenerateControlID();
            // Each BuildHeader call stores a newly generated control ID in _ControlID and writes
            // it into MSH.
            Segment mshseg = SegmentFactory.CreateMSH(Name, _SystemTime, _ControlID, _ProcessingID, _SendApplication, _SendFacility);
            mshseg.Build();
            AddSegment(mshseg);
        }

        /// <summary>
        /// 预解析message，按segment的类型将message分成几部分
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool PreAnalyze(byte[] data)
        {
            // Example: with the first delimiter at index 9, headerLength is 10, so _Header holds
            // characters 0–9 including the delimiter and _Body holds the rest. With no delimiter,
            // IndexOf gives -1, headerLength is 0, and the method returns false.
            _MsgText = MessageConvert.ByteToStringASCII(data);

            //第一个分割符的位置
            int headerLength = _MsgText.IndexOf(Segment.Demiliter) + 1;
            if (headerLength == 0)
            {
                return false;
            }

            _Header = _MsgText.Substring(0, headerLength);
            _Body = _MsgText.Substring(headerLength, _MsgText.Length - headerLength);
            return true;
        }


        /// <summary>
        /// 分析msg文件
        /// </summary>
        public virtual bool Analyze()
        {
            //处理header
            Segment seg = SegmentFactory.CreateSegment("MSH");
            // If the header does not parse, nothing is added and Analyze fails.
            bool success = seg.Analyze(_Header);
            if (!success)
            {
                return false;
            }
            AddSegment(seg);

            //处理body
            int last = _Header.Length;

            // Each pass takes the text from the end of the previous segment up to and including
            // the next delimiter. The loop stops when no delimiter follows, so text after the last
            // delimiter is not parsed.
            while (true)
            {
                int current = last;
                //分隔符位置
                last = _MsgText.IndexOf(Segment.Demiliter, current) + 1;
                if (last == 0)
                {
                    break;
                }
                int length = last - current;

                string segText = _MsgText.Substring(current, length);

                string segname = Segment.GetSegmentName(segText);
                seg = SegmentFactory.CreateSegment(segname);
                // Segments whose names the factory does not create are skipped. The first segment
                // that fails to parse ends the loop and makes Analyze return false, keeping the
                // segments added so far.
                if (seg != null)
                {
                    success = seg.Analyze(segText);
                    if (!success)
                        break;
                    AddSegment(seg);
                }
            }

            return success;
        }

        /// <summary>
        /// 验证消息
        /// </summary>
        /// <returns></returns>
        public virtual int Validate()
        {
            // 2 means accepted, matching the 0/1/2 codes that subclasses such as ACK_R01 return.
            return 2; //默认正确
        }

        /// <summary>
        /// 根据Segment数据对象生成消息 (报文转文本)
        /// </summary>
        protected override void Generate()
        {
            // Text that is already present, from an earlier Generate or from PreAnalyze, is kept
            // as it is, which also stops _MsgBytes from being appended twice.
            if (!string.IsNullOrEmpty(_MsgText))
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _SegmentList.Count; i++)
            {
                Segment seg = _SegmentList[i];
                seg.Generate();
                sb.Append(seg.SegText);
                if (seg.SegBytes.Count > 0)
                    _MsgBytes.AddRange(seg.SegBytes);
            }
            _MsgText = sb.ToString();
        }
    }
}
