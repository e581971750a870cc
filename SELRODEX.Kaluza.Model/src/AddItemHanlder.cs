namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Called when an item is added to a LIS export.
    /// </summary>
    public delegate void AddItemHanlder(ItemType type, string description, string value);
}
