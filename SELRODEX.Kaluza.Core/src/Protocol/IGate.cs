namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// A gate of an old protocol file.
    /// </summary>
    public interface IGate
    {
        int? Color { get; }

        string Formula { get; }

        string Logic { get; }

        string Name { get; }
    }
}
