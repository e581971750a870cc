using System;
using System.Xml.Schema;
using System.Xml.Serialization;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;

namespace SELRODEX.Kaluza.Model
{
    partial class DataSetRef
    {
        /// <summary>
        /// Gets the data set referenced by this data set reference, if any.
        /// </summary>
        public DataSet DataSet
        {
			get
			{
                // Throws if the owning collection has no protocol or the protocol has no entry.
                WorklistEntry entry = _Owner.Owner.Owner;

                // An entry without children exposes its own data set as index 0; otherwise the
                // index selects a child. Any other index gives null.
                if (entry.Children.Count <= 0)
                {
                    if (_Index == 0)
                    {
                        return entry.DataSet;
                    }
                }
                else
                {
                    if (_Index >= 0 && _Index < entry.Children.Count)
                    {
                        return entry.Children[_Index].DataSet;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the protocol to which this data set reference belongs, if any.
        /// </summary>
        public Protocol Protocol
        {
            get
            {
                if (DataSet == null)
                {
                    return null;
                }

                // Reads DataSet twice; each read goes back to the worklist entry.
                return DataSet.Owner.Protocol;
            }
        }
    }
}
