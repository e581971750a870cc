using System.Linq;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Skeleton class supporting 32-bit unsigned integer based event reading for FCS files that have
    /// 32-bit unsigned integer parameters
    /// </summary>
    internal class UnsignedIntEventReader : FcsEventReaderBase
    {
        /// <summary>
        /// A mask for each parameter of dimension
        /// </summary>
        private uint[]
            Masks;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsignedIntEventReader"/> class sized to report on the given number of events
        /// </summary>
        /// <param name="events">The number of events to report on</param>
        /// <param name="ranges">The signal range of each parameter</param>
        /// <param name="order">The byte order to use when interpreting the bytes in each event</param>
        public UnsignedIntEventReader(long events, double[] ranges, ByteOrder order)
            : base(events, ranges.Length, ranges.Length * 4, order)
        {
            // A range of 4096 gives a mask of 4095, keeping the low 12 bits of each 32-bit value.
            Masks = (from r in ranges
                     select (uint)(NextPowerOfTwo(r) - 1.0)).ToArray();
        }

        /// <summary>
        /// Extracts the parameters from the buffer and places them in the list
        /// </summary>
        /// <param name="buffer">The buffer</param>
        /// <param name="values">The array of returned data points</param>
        /// <param name="parameters">The number of parameters</param>
        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // Every parameter occupies exactly 4 bytes, so an event of P parameters fills 4 * P
            // bytes of the buffer.
            int parameter = 0;
            int offset = 0;
            while (parameter < parameters)
            {
                // The unsigned read keeps values at or above 2^31 positive before they are masked
                // and stored as doubles.
                values[parameter] = ExtractUnsignedInt(buffer, offset) & Masks[parameter];
                parameter++;
                offset += 4;
            }
        }
    }
}
