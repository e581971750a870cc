/*
 * Groups a protocol summary with its data sets; the data set list is created once and filled in
 * place through its getter.
 */
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class ProtocolInfo
    {
        public ProtocolInfoSummary Summary { get; set; }

        private IList<DataSetInfo> _DataSetInfoList = new List<DataSetInfo>();
        public IList<DataSetInfo> DataSetInfoList
        {
            get { return _DataSetInfoList; }
        }
    }
}
