using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    public sealed partial class DataSetRef
    {
        private int _Index;
        private DataSetRefCollection _Owner;

        /// <summary>
        /// Gets the index of this data set reference within its owning collection.
        /// </summary>
        public int Index { get { return _Index; } }

        /// <summary>
        /// Gets the collection to which this data set reference belongs, if any.
        /// </summary>
        public DataSetRefCollection Owner { get { return _Owner; } }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return Invariant.Format("Index = {0}", _Index);
        }

        /// <summary>
        /// Only the collection renumbers references, keeping each Index equal to its list position.
        /// </summary>
        internal void Adjust(int index)
        {
            if (_Index != index)
            {
                _Index = index;
            }
        }

        internal DataSetRef(DataSetRefCollection owner, int index)
        {
            _Index = index;
            _Owner = owner;
        }

        /// <summary>
        /// Compares positions, not identity, so references from different protocols match when
        /// their indexes do; two nulls count as equal.
        /// </summary>
        internal static bool IndexEquals(DataSetRef left, DataSetRef right)
        {
            if (left == null && right == null)
            {
                return true;
            }

			if (left == null || right == null)
            {
                return false;
            }

            return left.Index == right.Index;
        }
    }
}
