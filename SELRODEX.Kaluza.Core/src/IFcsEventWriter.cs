using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Writes keywords and events to an FCS file.
    /// </summary>
    public interface IFcsEventWriter : IDisposable
    {
        void SetKeywordValue(string keyword, string value);

        void WriteEvents(IEnumerable<double[]> events);

        void Flush(bool finalize);
    }
}
