/*
 * Selects one or more data sets through the worklist entries that own them. The data sets passed
 * in are used until the selection is reconnected. After that, they are rebuilt from each relocated
 * entry's DataSet, so their order follows the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class DataSetSelection : WorklistModelSelection
    {
        [NonSerialized]
        private List<DataSet> _DataSets;

        public DataSet DataSet
        {
            get
            {
                AssertObjectsLocated();
                // Throws when no data sets are held.
                return _DataSets.First();
            }
        }

        public IEnumerable<DataSet> DataSets
        {
            get
            {
                AssertObjectsLocated();
                return _DataSets;
            }
        }

        public DataSetSelection(DataSet dataSet)
            : this(new DataSet[] { dataSet })
        {
        }

        public DataSetSelection(IEnumerable<DataSet> dataSets)
            : base(dataSets.Select(ds => ds.Owner))
        {
            _DataSets = new List<DataSet>(dataSets);
        }

        protected override void LocateObjects()
        {
            base.LocateObjects();

            _DataSets = new List<DataSet>(Entries.Select(e => e.DataSet));
        }
    }
}
