/*
 * Plot item holding an optional engine id and a label; each setter calls OnChanged only when the
 * new value differs from the stored one.
 */
namespace SELRODEX.Kaluza.Plot
{
  public class TreeParameter : PlotItem
  {
    private int? _EngineId;
    private string _Label;

    public TreeParameter()
    {
    }

    /// <summary>
    /// Assigns the fields directly, so construction raises no change notification.
    /// </summary>
    public TreeParameter(int? engineId, string label)
    {
      _EngineId = engineId;
      _Label = label;
    }

    public int? EngineId
    {
      get { return _EngineId; }
      set
      {
        if (_EngineId == value)
        {
          return;
        }
        _EngineId = value;
        OnChanged();
      }
    }

    public string Label
    {
      get { return _Label; }
      set
      {
        if (_Label == value)
        {
          return;
        }
        _Label = value;
        OnChanged();
      }
    }
  }
}
