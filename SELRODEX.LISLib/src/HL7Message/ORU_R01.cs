/*
 * Assembles the body of an ORU^R01 result message: one OBR segment for the sample, then one OBX
 * segment per node item. Each segment is added with AddSegment and then filled by Build. When the
 * same observation code appears more than once, the rows are told apart by a sub ID that counts
 * earlier nodes with that code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.LISLib.Common;
namespace SELRODEX.LISLib.HL7Message
{
    class ORU_R01 : Message
    {
        /// <summary>
        /// GetSetID post-increments this value. The first OBR gets "1", and a second call on the
        /// same instance would return "2".
        /// </summary>
        private int _SetID = 1;
        private string _StartTime = "";
        private string _EndTime = "";
        private string _UniversalID = "";

        public ORU_R01(string SampeID, string StartTime, string EndTime, string UniversalID)
        {
            _Name = "ORU^R01";
            _SampleID = SampeID;
            _StartTime = StartTime;
            _EndTime = EndTime;
            _UniversalID = UniversalID;
        }
        protected override void BuildBody(List<NodeItem> NodeList)
        {
            //Message Body--OBR
            string strSetId = GetSetID();
            Segment cSegment = SegmentFactory.CreateOBR(strSetId, _SampleID, _UniversalID, _StartTime, _EndTime);
            AddSegment(cSegment);
            cSegment.Build();
            
            //Message Body--OBX
            for (int i = 0; i < NodeList.Count; i++)
            {
                NodeItem Item = NodeList[i];
                int subId = GetSubIDInNodeList(NodeList, Item, i);
                string obValue = BuildObservationId(Item);
                // The OBX set ID is the loop index plus one, so it starts at 1 like the OBR set ID.
                Segment SegOBX = SegmentFactory.CreateOBX((i + 1).ToString(), Item.ValueType, obValue, Item.Value, subId.ToString(), Item.Unit);
                AddSegment(SegOBX);
                SegOBX.Build();
            }
        }

        /// <summary>
        /// Produces an empty first component, then the code, then a literal L component. For
        /// example, code ABC gives "^ABC^L".
        /// </summary>
        private static string BuildObservationId(NodeItem nditem)
        {
            StringBuilder observationid = new StringBuilder();
            observationid.Append("^");
            observationid.Append(nditem.Code);
            observationid.Append("^");
            observationid.Append("L");
            return observationid.ToString();
        }

        /// <summary>
        /// Counts the nodes before index K that have the same Code, then adds one. For codes A, B,
        /// A the sub IDs are 1, 1, 2. If K is greater than the list count, it returns 1 straight
        /// away.
        /// </summary>
        private int GetSubIDInNodeList(List<NodeItem> NodeList, NodeItem Item, int K)
        {
            if (K > NodeList.Count)
                return 1;

            int subId = 1;
            for (int i = 0; i < K; i++)
            {
                NodeItem temp = NodeList[i];
                if (temp.Code == Item.Code)
                {
                    subId++;
                }
            }

            return subId;
        }

        /// <summary>
        /// Always reports failure. This message type is only built here, never parsed.
        /// </summary>
        public override bool Analyze()
        {
            return false;
        }

        public override bool AddSegment(Segment seg)
        {
            return base.AddSegment(seg);
        }

        public string GetSetID()
        {
            return (_SetID++).ToString();
        }
    }
}
