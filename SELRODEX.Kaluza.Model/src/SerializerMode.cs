namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// What a serializer writes or reads for.
    /// </summary>
    public enum SerializerMode
    {
        File,
        Undo,
        Current,
        Clipboard,
        Serializing,
    }
}
