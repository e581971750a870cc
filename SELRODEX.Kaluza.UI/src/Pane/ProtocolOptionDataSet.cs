/*
 * Wraps one indexed data set of a worklist entry for the protocol options presenter.
 */
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Pane
{
  public class ProtocolOptionDataSet : ObservableDataSet
  {
    private DataSet _DataSet = null;

    public ProtocolOptionDataSet(WorklistEntry parent, int dataSetIndex)
      : base(parent, dataSetIndex)
    {
      DataSet dataSet = parent.FindDataSet(dataSetIndex);
      _DataSet = dataSet;
    }
  }
}
