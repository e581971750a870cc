namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Skeleton class supporting 9-bit fixed-width based event reading for 9-bit parameter FCS files
    /// </summary>
    internal class NineBitEventReader : FcsEventReaderBase
    {
        /// <summary>
        /// The number of bits per event
        /// </summary>
        private int EventBits;

        /// <summary>
        /// The length in bytes of an event
        /// </summary>
        private int EventLength;

        /// <summary>
        /// The last byte read from the stream.  Since each event is not byte-aligned this is used
        /// when reading the next event to restore the residual bits
        /// </summary>
        private byte LastByteRead;

        /// <summary>
        /// Initializes a new instance of the <see cref="NineBitEventReader"/> class sized to report on the given number of events
        /// </summary>
        /// <param name="events">The number of events to report on</param>
        /// <param name="parameters">The number of parameters per event</param>
        public NineBitEventReader(long events, int parameters)
            : base(events, parameters, (parameters * 9 + 7 + 7) / 8, ByteOrder.LittleEndian)
        {
            // Events are not byte-aligned; with 3 parameters an event takes 27 bits, so event 1
            // begins at bit 27, which is byte 3 offset by 3 bits.
            EventBits = parameters * 9;
        }

        /// <summary>
        /// Loads the buffer from the given stream with a block of bytes suitable for being read by <see cref="FcsEventReaderBase.ReadBuffer"/>
        /// </summary>
        /// <param name="stream">The data stream to read bytes from</param>
        /// <param name="buffer">The buffer to load</param>
        /// <param name="current">The index of the event to be retrieved</param>
        /// <returns>True if the buffer was successfully read; otherwise, false</returns>
        protected override bool LoadBuffer(System.IO.Stream stream, byte[] buffer, long current)
        {
            bool read = false;

            // Bit positions are computed as long, so large event indexes times the event width do
            // not overflow int.
            long position = current * EventBits;        // The bit index for the first parameter of this event
            long index = position / 8;                  // The byte that will contain the first parameter
            // For 3 parameters and event 1, position 27 gives index 3 and last (27 + 27 - 1) / 8 =
            // 6, so the event spans 4 bytes.
            long last = (position + EventBits - 1) / 8; // The byte that will contain the last parameter

            // The span can differ by one byte from event to event depending on alignment, so it is
            // recomputed on every call.
            EventLength = (int)(last - index + 1);      // This is the number of bytes that contain the data from this event

            // With position 27 the alignment is 3, meaning the first 3 bits of byte 3 belonged to
            // the previous event.
            int align = (int)(position % 8);            // The bit offset within the first byte for this event

            if (align != 0)
            {
                // If the event is not byte-aligned, the last byte from the previous event will have bits that belong
                // to the current event.  We must preserve those before we can read the rest of the bits.
                // So first we will stick the preserved byte in the first slot...
                buffer[0] = LastByteRead;
                // ... and read the rest of the bytes from the stream.
                read = ReadStream(stream, 1, EventLength - 1);
            }
            else
                read = ReadStream(stream, 0, EventLength);
            // The last byte is saved before reversal because the next unaligned event starts
            // inside it.
            if (read)
            {
                LastByteRead = buffer[EventLength - 1];
                // Reversing puts the event's first byte last, so NineBitSwap reads the leading
                // bits from the end of the buffer.
                Reverse(buffer, 0, EventLength);
                // The shift drops the alignment bits left over from the previous event, so the
                // first parameter sits at the end of the buffer.
                ShiftRight(align);
            }
            return read;
        }

        /// <summary>
        /// Extracts the parameters from the buffer and places them in the list
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="values">The array of returned data points</param>
        /// <param name="parameters">The number of parameters</param>
        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // Each pass takes 9 bits from the end of the buffer and shifts the rest down by 9, so
            // parameters come out in file order.
            for (int parameter = 0; parameter < parameters; parameter++)
            {
                // The result holds at most 9 bits (0 to 511), so the cast to short never changes
                // its value.
                values[parameter] = (short)NineBitSwap(buffer, EventLength);
                // We can perform a 9 bit shift here because ShiftRight will apply the shift bits
                ShiftRight(9);
            }
        }

        /// <summary>
        /// Extracts a 9-bit number from either end
        /// </summary>
        /// <param name="b">The array of bytes to extract the value from</param>
        /// <param name="count">The number of lower significant bytes to preserve, starting from the end</param>
        /// <returns>The most significant 9-bits of the given buffer</returns>
        private static int NineBitSwap(byte[] b, int count)
        {
            // The low 8 bits come from the last byte and bit 8 from the lowest bit of the byte
            // before it; count must therefore be at least 2.
            int value = 0;
            if ((b[count - 1] & 1) != 0)
                value += (1 << 0);
            if ((b[count - 1] & 2) != 0)
                value += (1 << 1);
            if ((b[count - 1] & 4) != 0)
                value += (1 << 2);
            if ((b[count - 1] & 8) != 0)
                value += (1 << 3);
            if ((b[count - 1] & 16) != 0)
                value += (1 << 4);
            if ((b[count - 1] & 32) != 0)
                value += (1 << 5);
            if ((b[count - 1] & 64) != 0)
                value += (1 << 6);
            if ((b[count - 1] & 128) != 0)
                value += (1 << 7);
            // For example, a last byte of 0xFF with the previous byte ending in 1 gives 255 + 256
            // = 511.
            if ((b[count - 2] & 1) != 0)
                value += (1 << 8);
            return value;
        }
   }
}
