using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Called when a menu's data set selection changes.
    /// </summary>
    public delegate void DataSetChanged(DataSetRef dataSet);
}
