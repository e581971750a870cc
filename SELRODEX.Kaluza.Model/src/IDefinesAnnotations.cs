namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item that holds annotations.
    /// </summary>
    public interface IDefinesAnnotations
    {
        AnnotationList Annotations { get; }
    }
}
