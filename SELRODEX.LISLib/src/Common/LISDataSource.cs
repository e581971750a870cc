/*
 * Buffers result items in arrival order without any locking, unlike RxTxManager, so callers must
 * keep access to one thread or guard it themselves. NodeItem is the plain record held here.
 */
using System;
using System.Collections.Generic;


namespace SELRODEX.LISLib.Common
{
    internal class LISDataSource
    {
        private Queue<NodeItem> _ItemQueue = new Queue<NodeItem>();

        public void AddItem(NodeItem item)
        {
            _ItemQueue.Enqueue(item);
        }

        //弹出
        public NodeItem TakeItem()
        {
            // Queue.Dequeue throws InvalidOperationException on an empty queue, so check IsEmpty
            // first.
            return _ItemQueue.Dequeue();
        }

        //判断是否为空
        public bool IsEmpty()
        {
            return _ItemQueue.Count == 0;
        }

        //获取全部
        public List<NodeItem> GetItemList()
        {
            // Drains the queue. Items come back in insertion order and the source is empty
            // afterwards.
            List<NodeItem> lst = new List<NodeItem>();
            while (_ItemQueue.Count > 0)
            {
                NodeItem item = _ItemQueue.Dequeue();
                lst.Add(item);
            }

            return lst;
        }

    }

    public class NodeItem
    {
        public string Code;
        public string Value;
        public string ValueType;
        public string Text;
        public string Unit;

        /// <summary>
        /// The argument order differs from the field order: the fourth argument goes to Unit and
        /// the fifth, description, to Text.
        /// </summary>
        public NodeItem(string code, string val, string valtype, string unit, string description)
        {
            Code = code;
            Value = val;
            ValueType = valtype;
            Unit = unit;
            Text = description;
        }
    }
}
