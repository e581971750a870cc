using System.Linq;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Skeleton class supporting 32-bit integer based event reading for FCS files that have 32-bit integer parameters
    /// </summary>
    internal class IntEventReader : FcsEventReaderBase
    {
        /// <summary>
        /// A mask for each parameter of dimension
        /// </summary>
        private int[]
            Masks;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntEventReader"/> class sized to report on the given number of events
        /// </summary>
        /// <param name="events">The number of events to report on</param>
        /// <param name="ranges">The signal range of each parameter</param>
        /// <param name="order">The byte order to use when interpreting the bytes in each event</param>
        public IntEventReader(long events, double[] ranges, ByteOrder order)
            : base(events, ranges.Length, ranges.Length * 4, order)
        {
            // Masks are signed here to match ExtractInt; a range of 256 gives a mask of 255, and
            // the AND clears the sign bit of any negative value whenever the range is below 2^31.
            Masks = (from r in ranges
                     select unchecked((int)(long)(NextPowerOfTwo(r) - 1.0))).ToArray();
        }

        /// <summary>
        /// Extracts the parameters from the buffer and places them in the list
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="values">The array of returned data points</param>
        /// <param name="parameters">The number of parameters</param>
        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // Every parameter is 4 bytes wide, so parameter n always starts at byte 4 * n of the
            // event buffer.
            int parameter = 0;
            int offset = 0;
            while (parameter < parameters)
            {
                // Masking happens after the bytes are ordered, so the range limits the assembled
                // value and not any single byte.
                values[parameter] = ExtractInt(buffer, offset) & Masks[parameter];
                parameter++;
                offset += 4;
            }
        }
    }
}
