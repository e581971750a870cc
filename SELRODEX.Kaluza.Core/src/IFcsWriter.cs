using System.IO;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Writes an FCS file: its parameters, keywords, events and embedded segments.
    /// </summary>
    public interface IFcsWriter : IFcsEventWriter
    {
        int ParameterCount { get; set; }

        void EmbedStream(Stream stream, string type);

        void SetParameterShortName(int index, string name);

        void SetParameterLongName(int index, string name);

        void SetParameterRange(int index, double range);

        void SetParameterVoltage(int index, double voltage);

        void SetParameterGain(int index, decimal gain);
    }
}
