/*
 * Describes one data set by index and names, and lists its measurements and gates. Both lists are
 * created once and exposed only through getters, so callers fill them in place.
 */
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class DataSetInfo
    {
        public int DataSetIndex { get; set; }
        public string DataSetName { get; set; }
        public string DataSetDisplayName { get; set; }

        private IList<MeasurementInfo> _MeasurementInfoList = new List<MeasurementInfo>();
        public IList<MeasurementInfo> MeasurementInfoList
        {
            get { return _MeasurementInfoList; }
        }

        private IList<GateInfo> _GateInfoList = new List<GateInfo>();
        public IList<GateInfo> GateInfoList
        {
            get { return _GateInfoList; }
        }
    }
}
