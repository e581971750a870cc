namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of a line item.
    /// </summary>
    public enum LineItemType
    {
        BasicLine,
        Arrow,
        ArrowItem,
        ArrowLine,
        ArrowOnlyLine,
        Free,
        LineItem,
        Rectangle,
        RectangleItem,
        Straight,
    }
}
