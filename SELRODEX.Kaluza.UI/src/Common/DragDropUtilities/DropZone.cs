namespace SELRODEX.Kaluza.UI.Common.DragDropUtilities
{
    /// <summary>
    /// The quarter of a row, top to bottom, that the mouse is over.
    /// </summary>
    public enum DropZone
    {
        A,
        B,
        C,
        D,
    }
}
