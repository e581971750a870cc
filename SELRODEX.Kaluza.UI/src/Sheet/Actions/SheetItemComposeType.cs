namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// How selected sheet items are aligned or sized to each other.
    /// </summary>
    public enum SheetItemComposeType
    {
        Align_Left,
        Align_Right,
        Align_Top,
        Align_Bottom,
        Align_Center,
        Same_Width,
        Same_Height,
        Same_Size,
    }
}
