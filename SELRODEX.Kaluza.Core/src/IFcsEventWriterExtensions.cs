using System;
using System.Linq;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Extension methods for <see cref="IFcsEventWriter"/>.
    /// </summary>
    public static class IFcsEventWriterExtensions
    {
        /// <summary>
        /// Adds a set of event parameter values to the FCS valid as first section in the first segment in its default form.
        /// </summary>
        /// <param name="writer">The FCS writer instance.</param>
        /// <param name="events">The event data.</param>
        public static void WriteEvents(this IFcsEventWriter writer, System.Collections.Generic.IEnumerable<float[]> events)
        {
            // Each float array is widened to double element by element, which is exact, and then
            // passed to the double-based overload.
            writer.WriteEvents(events.Select((a) => Array.ConvertAll<float, double>(a, (n) => n)));
        }

        /// <summary>
        /// Adds a set of event parameter values to the FCS valid as first section in the first segment in its default form.
        /// </summary>
        /// <param name="writer">The FCS writer instance.</param>
        /// <param name="events">The event data.</param>
        public static void WriteEvents(this IFcsEventWriter writer, System.Collections.Generic.IEnumerable<int[]> events)
        {
            // Each int converts to double exactly, because every 32-bit integer fits in a double's
            // 53-bit mantissa.
            writer.WriteEvents(events.Select((a) => Array.ConvertAll<int, double>(a, (n) => n)));
        }
    }
}
