namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Called when the items of one type are removed from a LIS export.
    /// </summary>
    public delegate void DeleteItemHandler(ItemType type);
}
