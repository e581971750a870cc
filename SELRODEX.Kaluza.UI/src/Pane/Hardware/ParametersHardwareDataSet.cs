/*
 * Holds per-parameter hardware info for one data set of a worklist entry. When loading is
 * requested, it reads the entry itself if the entry has no children, otherwise the child at the
 * given index. It wraps each valid measurement of that protocol, paired with the data set, in a
 * ParameterHardwareInfo. Without loading, Parameters stays null until CopyFrom fills it.
 */
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Pane.Hardware
{
    public class ParametersHardwareDataSet : ObservableDataSet
    {
        #region Constructors
        public ParametersHardwareDataSet(SELRODEX.Kaluza.Model.WorklistEntry we, int dataSetIndex, bool loadParameters)
            : base(we, dataSetIndex)
        {
            if (loadParameters)
            {
                // Entries with no children reset the index, and the two selections below then read
                // the entry's own data set and protocol.
                if (we.Children.Count == 0)
                {
                    dataSetIndex = 0;
                }
                SELRODEX.Kaluza.Model.DataSet dataSet = we.Children.Count == 0 ? we.DataSet : we.Children[dataSetIndex].DataSet;
                SELRODEX.Kaluza.Model.Protocol prl = we.Children.Count == 0 ? we.Protocol : we.Children[dataSetIndex].Protocol;
                _Parameters = new List<ParameterHardwareInfo>();

                // For Hardware mode, show all the protocol parameters
                IEnumerable<SELRODEX.Kaluza.Model.Measurement> measurementList = prl.Measurements.Where(M => M.IsValid);

                foreach (SELRODEX.Kaluza.Model.Measurement m in measurementList)
                {
                    _Parameters.Add(new ParameterHardwareInfo(m, dataSet));
                }              
            }
        }
        #endregion
        #region Public Method(s)
        public override void CopyFrom(ObservableDataSet other)
        {
            base.CopyFrom(other);

            ParametersHardwareDataSet otherDataSet = other as ParametersHardwareDataSet;
            if (otherDataSet != null)
            {
                // Takes the other instance's list by reference, so both share one list; a source
                // of another type only gets the base copy.
                this.Parameters = otherDataSet.Parameters;
            }
        }
        #endregion
        #region Public Properties

        public List<ParameterHardwareInfo> Parameters
        {
            get
            {
                return _Parameters;
            }
            private set
            {
                if (_Parameters != value)
                    _Parameters = value;
            }
        }
        #endregion

        #region Private variables
        List<ParameterHardwareInfo> _Parameters;
        #endregion
    }
}
