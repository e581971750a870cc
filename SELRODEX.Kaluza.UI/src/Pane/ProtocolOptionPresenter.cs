/*
 * Keeps one ProtocolOptionDataSet per child of the selected container entry, or one for a single
 * entry. Changes to absolute count settings are sent to the model as actions.
 */
using System.Collections;
using System.Collections.ObjectModel;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Pane.Actions;
namespace SELRODEX.Kaluza.UI.Pane
{
  public class ProtocolOptionPresenter : AttributesPresenter
  {
    #region Fields

    private readonly ObservableCollection<ProtocolOptionDataSet> _DataSets
      = new ObservableCollection<ProtocolOptionDataSet>();

    #endregion

    #region Properties

    /// <summary>
    /// Provide access to selected ProtocolOptionDataSet object.
    /// </summary>
    public DataSetRef CurrentDataSetRef
    {
      get
      {
        // Null when the presenter cannot operate or no data set is selected; otherwise the
        // reference is looked up by index in the selected entry's protocol.
        return CanOperate == false || CurrentDataSetIndex == -1 ? null : SelectedEntry.Protocol.DataSetRefs.Find(CurrentDataSetIndex);
      }
    }

    /// <summary>
    /// Expose Data as a generic list.
    /// </summary>
    public override IList GenericDataSets
    {
      get { return _DataSets; }
    }

    /// <summary>
    ///  This is the Read/Write Collection of Attributes this entry.
    /// </summary>
    public ObservableCollection<ProtocolOptionDataSet> DataSets
    {
      get { return _DataSets; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Reloads the objects from the model
    /// </summary>
    protected override void LoadFromModel()
    {
      if (CanOperate == false)
      {
        _DataSets.Clear();
        // An empty property name tells bindings that all properties may have changed.
        OnPropertyChanged(string.Empty);
        return;
      }

      int size = IsContainer ? SelectedEntry.Children.Count : 1;
      // The collection is rebuilt only when the number of data sets changes. Otherwise existing
      // objects are updated in place with CopyFrom, so bound items keep their identity.
      if (size != _DataSets.Count)
      {
        _DataSets.Clear();
        if (IsContainer == false)
        {
          _DataSets.Add(new ProtocolOptionDataSet(SelectedEntry, 0));
        }
        else
        {
          for (int i = 0; i < SelectedEntry.Children.Count; i++)
          {
            _DataSets.Add(new ProtocolOptionDataSet(SelectedEntry, i));
          }
        }
      }
      else
      {
        for (int i = 0; i < _DataSets.Count; i++)
        {
          _DataSets[i].CopyFrom(new ProtocolOptionDataSet(SelectedEntry, i));
        }
      }

      OnPropertyChanged(string.Empty);
    }
    #endregion

    #region Helper Properties


    public ProtocolOptionView View
    {
      get { return (ProtocolOptionView) base.View; }
    }
    #endregion

    #region Change model method

    public void UpdateModelAbsoluteCountSetting(AbsoluteCountSetting setting)
    {
      DataSet dataSet = setting.Owner;
      AbsoluteCountSetting originalAbsoluteCountSetting = dataSet.ACSetting;
      // An unchanged setting is ignored, so no action is recorded for it.
      if (setting.Equals(originalAbsoluteCountSetting))
      {
        return;
      }
      // The change goes through an action executed on the model rather than being written onto the
      // data set directly.
      var action = new SetAbsoluteCountSettingAction(setting, this.SelectedEntry.Protocol);
      this.Model.Execute(action);
    }
    
    public AbsoluteCountSetting GetCurrentDataSetAbsoluteCountSetting()
    {
      return CurrentDataSetIndex != -1 ? CurrentDataSetRef.DataSet.ACSetting : null;
    }
    #endregion
  }
}
