namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// An element of a sheet item that the user can select: a gate, an annotation, a line, a marker.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
