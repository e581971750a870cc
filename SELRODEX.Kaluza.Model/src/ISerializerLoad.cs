namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Reads an analysis written by one version of the file format.
    /// </summary>
    internal interface ISerializerLoad
    {
        void Analysis(Serializer serializer, Analysis value);
    }
}
