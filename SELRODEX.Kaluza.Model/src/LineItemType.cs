namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of a line item: a line, an arrow or a rectangle, each one bit, so that the kinds
    /// of several items can be or-ed together. Several names stand for the same kind.
    /// </summary>
    public enum LineItemType
    {
        BasicLine = 1,
        Arrow = 2,
        Rectangle = 4,
        ArrowOnlyLine = 8,
        Free = 16,
        Straight = BasicLine,
        LineItem = BasicLine,
        ArrowItem = Arrow,
        ArrowLine = Arrow,
        RectangleItem = Rectangle,
    }
}
