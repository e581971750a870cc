namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// A parameter of an old protocol file.
    /// </summary>
    public interface IParameter
    {
        int? Address { get; }

        double? Decades { get; }

        string Description { get; }

        double? Gain { get; }

        string Name { get; }

        double? Range { get; }

        double? Voltage { get; }
    }
}
