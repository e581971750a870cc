namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// An entry of the gate precedence of an old protocol file.
    /// </summary>
    public interface IPrecedence
    {
        int? Color { get; }

        string Name { get; }

        int? Pointer { get; }
    }
}
