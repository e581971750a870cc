using System;
using System.Linq;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Skeleton class supporting 32-bit integer based event reading for FCS files that have mixed or homogeneous bit parameters
    /// </summary>
    internal class ByteLongEventReader : FcsEventReaderBase
    {
        /// <summary>
        /// The mask for a given parameter; true mean to use the 4 byte mask otherwise use 1 bytes.
        /// </summary>
        private bool[]
            Flags;

        /// <summary>
        /// The masks one for each parameter of dimension
        /// </summary>
        private uint[]
            Masks;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteLongEventReader"/> class sized to report on the given number of events
        /// </summary>
        /// <param name="events">The number of events to report on</param>
        /// <param name="bits">The number of bits per parameter each must be 8 or 32</param>
        /// <param name="ranges">The signal range of each parameter</param>
        /// <param name="order">The byte order to use when interpreting the bytes in each event</param>
        public ByteLongEventReader(long events, int[] bits, double[] ranges, ByteOrder order)
            : base(events, ranges.Length, (bits.Sum()) / 8, order)
        {
            // Only 8- and 32-bit widths are accepted, so the event length passed to the base is a
            // whole number of bytes; bits of 8, 32, 32 give 72 / 8 = 9 bytes per event.
            if (bits.Any(n => n != 8 && n != 32))
                throw new ArgumentOutOfRangeException("bits");
            // A true flag marks a 4-byte parameter and false a 1-byte one; this array and the bits
            // array stay the same length and order.
            Flags = (from b in bits
                     select b == 8 ? false : true).ToArray();
            // Each mask is one less than the power of two at or above the range, so a range of
            // 1000 gives 1024 - 1 = 1023 (0x3FF), dropping any bits above the signal range.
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
            // Parameters are packed back to back with mixed widths, so the offset must be advanced
            // by each parameter's own width rather than by a fixed stride.
            int offset = 0;
            for (int parameter = 0; parameter < parameters; parameter++)
            {
                uint mask = Masks[parameter];
                // The flag and mask arrays are indexed by parameter, so the parameters argument
                // must not exceed the count of bits and ranges given to the constructor.
                if (Flags[parameter])
                {
                    values[parameter] = ExtractUnsignedInt(buffer, offset) & mask;
                    offset += 4;
                }
                else
                {
                    // A single byte needs no byte-order handling; masking it still matters when
                    // the range is below 256.
                    values[parameter] = buffer[offset] & mask;
                    offset++;
                }
            }
        }

    }
}
