using System.IO;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Reads the events of an FCS DATA segment one event at a time.
    /// </summary>
    internal interface IFcsEventReader
    {
        bool Read(Stream stream);

        double GetValue(int index);

        void GetValues(double[] values, int offset, int length);
    }
}
