/*
 * Decodes FCS event records from a stream into one double per parameter, one event per Read call.
 * FcsEventReaderBase holds the shared state: an event budget, a running event index, a byte buffer
 * sized to one record, and the decoded Values array. Read asks LoadBuffer to fill the buffer and
 * then hands it to ReadBuffer. Each subclass overrides ReadBuffer to decode its own layout of
 * floats, doubles, bytes or masked integers. The integer subclasses go through SubExtract, which
 * reorders bytes by the ByteOrder given at construction, and their masks come from NextPowerOfTwo
 * applied to each parameter's range.
 */
namespace SELRODEX.Kaluza.Core
{
    using System;
    using System.IO;
    using System.Linq;
    using SELRODEX.Kaluza.Core.Properties;

    /// <summary>
    /// Base reader that also works on its own: its ReadBuffer only zeroes Values, so real decoding
    /// comes from the subclasses below.
    /// </summary>
    internal class FcsEventReaderBase : IFcsEventReader
    {
        /// <summary>
        /// Number of events Read will attempt; once CurrentEvent reaches it, Read returns false
        /// without touching the stream.
        /// </summary>
        private long EventCount;
        /// <summary>
        /// Zero-based index of the next event; it advances whenever a load is attempted, even if
        /// that load comes back short.
        /// </summary>
        private long CurrentEvent;
        /// <summary>
        /// Holds one raw event record; each subclass constructor fixes its length, such as four
        /// bytes per parameter for floats.
        /// </summary>
        private byte[] Buffer;
        /// <summary>
        /// Decoded values of the last successful Read; its length is the parameter count, and it
        /// reads as all zeros before the first Read.
        /// </summary>
        private double[] Values;

        public FcsEventReaderBase(long events, int parameters, int bufferSize, ByteOrder order)
        {
            this.EventCount = events;
            this.Buffer = new byte[bufferSize];
            this.Values = new double[parameters];
            this.ByteOrder = order;
        }

        public bool Read(Stream stream)
        {
            bool result;
            // The && short-circuits, so the stream is left alone once every event has been read.
            // The index is passed before the increment, so the first load sees 0. A short record
            // returns false and leaves Values holding the previous event.
            if (this.CurrentEvent < this.EventCount && this.LoadBuffer(stream, this.Buffer, this.CurrentEvent++))
            {
                this.ReadBuffer(this.Buffer, this.Values, this.Values.Length);
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        public double GetValue(int index)
        {
            // Throws IndexOutOfRangeException for an index outside 0 to the parameter count minus
            // one.
            return this.Values[index];
        }

        public void GetValues(double[] values, int offset, int length)
        {
            // A length above the parameter count or above values.Length throws
            // IndexOutOfRangeException.
            for (var i = 0; i < length; i++) values[i] = this.Values[i];
        }

        protected ByteOrder ByteOrder { get; set; }

        /// <summary>
        /// The default load reads the next Buffer.Length bytes of the stream into Buffer, so
        /// records are taken strictly one after another; it returns false if the stream ends
        /// mid-record.
        /// </summary>
        protected virtual bool LoadBuffer(Stream stream, byte[] buffer, long current)
        {
            return this.ReadStream(stream);
        }

        /// <summary>
        /// Base decoding writes zero to every value; overrides use parameters as the count of
        /// values to decode.
        /// </summary>
        protected virtual void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            for (var i = 0; i < values.Length; i++) values[i] = 0;
        }

        /// <summary>
        /// Calls Stream.Read until length bytes have arrived or the stream ends. If the stream
        /// ends first, the short read is reported as false.
        /// </summary>
        protected bool ReadStream(Stream stream, int offset, int length)
        {
            // Stream.Read may return fewer bytes than asked and returns 0 at the end, so the loop
            // keeps requesting the remainder. Example: length 12 arriving as 5 then 7 bytes ends
            // with total 12 and true; 5 then 0 gives false.
            var total = 0;
            int read;
            while (total < length && (read = stream.Read(this.Buffer, offset + total, length - total)) > 0) total += read;
            return total == length;
        }

        /// <summary>
        /// Reads one full record into Buffer from index 0; with a zero-length Buffer it succeeds
        /// without reading anything.
        /// </summary>
        protected bool ReadStream(Stream stream)
        {
            return this.ReadStream(stream, 0, this.Buffer.Length);
        }

        /// <summary>
        /// Copies bytes bytes out of buffer at offset into a new array and reorders them by
        /// ByteOrder, leaving buffer unchanged. LittleEndian bytes stay as stored, and any other
        /// order is reversed, except for the 4-byte middle-endian cases handled below.
        /// </summary>
        protected byte[] SubExtract<T>(int bytes, byte[] buffer, int offset)
        {
            var output = new byte[bytes];

            for (var i = 0; i < bytes; i++)
            {
                output[i] = buffer[offset + i];
            }

            // Only 4-byte values get the middle-endian treatment; 2- and 3-byte values under
            // either middle-endian order fall to the plain reversal. With stored bytes a b c d,
            // MiddleEndian swaps halves to c d a b, while ReverseMiddleEndian first reverses to d
            // c b a and then swaps halves to b a d c.
            if ((this.ByteOrder == ByteOrder.MiddleEndian || this.ByteOrder == ByteOrder.ReverseMiddleEndian)
                && bytes == 4)
            {
                if (this.ByteOrder == ByteOrder.ReverseMiddleEndian) Reverse(output, 0, bytes);
                var half = bytes/2;
                for (var i = 0; i < half; i++)
                {
                    var temp = output[i];
                    output[i] = output[half + i];
                    output[half + i] = temp;
                }
            }
            else if (this.ByteOrder != ByteOrder.LittleEndian)
            {
                Reverse(output, 0, bytes);
            }

            return output;
        }

        protected ushort ExtractUnsignedShort(byte[] buffer, int offset)
        {
            var bytes = this.SubExtract<ushort>(2, buffer, offset);
            return BitConverter.ToUInt16(bytes, 0);
        }

        protected int ExtractInt(byte[] buffer, int offset)
        {
            var bytes = this.SubExtract<int>(4, buffer, offset);
            return BitConverter.ToInt32(bytes, 0);
        }

        protected uint ExtractUnsignedInt(byte[] buffer, int offset)
        {
            var bytes = this.SubExtract<uint>(4, buffer, offset);
            return BitConverter.ToUInt32(bytes, 0);
        }

        protected uint ExtractUnsignedThreeByteInt(byte[] buffer, int offset)
        {
            var three = this.SubExtract<uint>(3, buffer, offset);
            // The three reordered bytes fill the low positions of a four-byte array whose top byte
            // stays zero, so the result never exceeds 0xFFFFFF. Example: big-endian 01 02 03
            // becomes 03 02 01 00, which BitConverter on a little-endian machine reads as
            // 0x010203.
            var padded = new byte[4];
            three.CopyTo(padded, 0);
            return BitConverter.ToUInt32(padded, 0);
        }

        /// <summary>
        /// Shifts the whole Buffer right by bits as one number with Buffer[0] as its most
        /// significant byte, moving at most 8 bits per pass and filling with zeros from the front.
        /// Example: {0x01, 0x00} shifted by 4 becomes {0x00, 0x10}.
        /// </summary>
        protected void ShiftRight(int bits)
        {
            while (bits > 0)
            {
                var shift = bits > 8 ? 8 : bits;
                // Walks from the last byte down so Buffer[i - 1] still holds its unshifted value
                // when its low bits carry into Buffer[i]; the byte cast drops anything carried
                // above bit 7.
                for (var i = this.Buffer.Length - 1; i > 0; i--)
                {
                    var first = this.Buffer[i];
                    var second = this.Buffer[i - 1];

                    this.Buffer[i] = (byte) ((first >> shift) | (second << (8 - shift)));
                }

                this.Buffer[0] = (byte) (this.Buffer[0] >> shift);
                bits -= shift;
            }
        }

        /// <summary>
        /// Reverses length bytes in place from offset; limit is the last index swapped. Length 4
        /// gives 1, so pairs 0-3 and 1-2 swap; length 3 gives 0, so only 0-2 swap and the middle
        /// stays; length 0 gives -1 and nothing moves.
        /// </summary>
        protected static void Reverse(byte[] buffer, int offset, int length)
        {
            var limit = (length - 2)/2;

            for (var i = 0; i <= limit; i++)
            {
                var temp = buffer[offset + i];
                buffer[offset + i] = buffer[offset + length - i - 1];
                buffer[offset + length - i - 1] = temp;
            }
        }

        /// <summary>
        /// Rounds x up to a power of two: 1000 gives 1024, and 1024 stays 1024. The readers
        /// subtract 1 to form a mask, so a range of 1000 or 1024 keeps the low 10 bits.
        /// </summary>
        protected static double NextPowerOfTwo(double x)
        {
            return Math.Pow(2, Math.Ceiling(Math.Log(x, 2)));
        }
    }

    /// <summary>
    /// Reader with no events and no parameters, so every Read returns false and the stream is never
    /// read.
    /// </summary>
    internal class NullEventReader : FcsEventReaderBase
    {
        public NullEventReader()
            : base(0, 0, 0, ByteOrder.LittleEndian)
        {
        }
    }

    internal class FloatEventReader : FcsEventReaderBase
    {
        public FloatEventReader(long events, int parameters, ByteOrder order)
            : base(events, parameters, parameters*4, order)
        {
        }

        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // A scratch array is reused for each parameter, so reordering never alters the record
            // buffer itself.
            var bytes = new byte[4];

            for (var i = 0; i < parameters; i++)
            {
                for (var j = 0; j < 4; j++) bytes[j] = buffer[(i*4) + j];

                // Only BigEndian is reversed here; every other order is taken as stored rather
                // than going through SubExtract.
                if (this.ByteOrder == ByteOrder.BigEndian) Reverse(bytes, 0, bytes.Length);

                values[i] = BitConverter.ToSingle(bytes, 0);
            }
        }
    }

    internal class DoubleEventReader : FcsEventReaderBase
    {
        public DoubleEventReader(long events, int parameters, ByteOrder order)
            : base(events, parameters, parameters*8, order)
        {
        }

        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            var bytes = new byte[8];

            for (var i = 0; i < parameters; i++)
            {
                for (var j = 0; j < 8; j++) bytes[j] = buffer[(i*8) + j];

                // As in the float reader, only BigEndian is reversed, one 8-byte slice at a time.
                if (this.ByteOrder == ByteOrder.BigEndian) Reverse(bytes, 0, bytes.Length);

                values[i] = BitConverter.ToDouble(bytes, 0);
            }
        }
    }

    /// <summary>
    /// One unsigned byte per parameter, so byte order plays no part and each value is 0 to 255.
    /// </summary>
    internal class ByteEventReader : FcsEventReaderBase
    {
        public ByteEventReader(long events, int parameters)
            : base(events, parameters, parameters, ByteOrder.LittleEndian)
        {
        }

        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            for (var i = 0; i < parameters; i++) values[i] = buffer[i];
        }
    }

    internal class LmdTenBitEventReader : FcsEventReaderBase
    {
        public LmdTenBitEventReader(long events, int parameters)
            : base(events, parameters, parameters*2, ByteOrder.LittleEndian)
        {
        }

        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // Reads each 2-byte slice straight through BitConverter, outside the ByteOrder logic;
            // & 0x3FF keeps the low 10 bits, so bytes FF FF decode to 1023.
            for (var i = 0; i < parameters; i++) values[i] = BitConverter.ToUInt16(buffer, i*2) & 0x3FF;
        }
    }

    internal class ShortEventReader : FcsEventReaderBase
    {
        private ushort[] Masks;

        public ShortEventReader(long events, double[] ranges, ByteOrder order)
            : base(events, ranges.Length, ranges.Length*2, order)
        {
            this.Masks = new ushort[ranges.Length];
            // Each mask is the range rounded up to a power of two minus one: range 1024 gives
            // 1023, and range 200 gives 255.
            this.Masks = ranges.Select(r => (ushort) (NextPowerOfTwo(r) - 1)).ToArray();
        }

        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // i counts parameters while j advances 2 bytes each, so parameter 3 starts at byte 6.
            for (int i = 0, j = 0; i < parameters; i++, j += 2)
            {
                values[i] = ExtractUnsignedShort(buffer, j) & this.Masks[i];
            }
        }
    }

    internal class ShortLongEventReader : FcsEventReaderBase
    {
        private bool[] Flags;
        private uint[] Masks;

        /// <summary>
        /// bits and ranges are indexed together per parameter, and the record length is the bit
        /// total over 8: bits {16, 32, 16} gives 8 bytes. The base constructor runs first, so the
        /// width check throws only after the buffer is sized.
        /// </summary>
        public ShortLongEventReader(long events, int[] bits, double[] ranges, ByteOrder order)
            : base(events, ranges.Length, (bits.Sum())/8, order)
        {
            if (bits.Any(n => n != 16 && n != 32)) throw new ArgumentOutOfRangeException("bits");

            // Flags marks the 32-bit parameters; after the check above, every false entry is
            // 16-bit.
            this.Flags = bits.Select(b => b != 16).ToArray();
            this.Masks = ranges.Select(r => (uint) (NextPowerOfTwo(r) - 1)).ToArray();
        }

        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // offset accumulates each parameter's width: for bits {16, 32}, parameter 0 reads
            // bytes 0 and 1 and parameter 1 reads bytes 2 to 5.
            var offset = 0;

            for (var i = 0; i < parameters; i++)
            {
                var mask = this.Masks[i];

                if (this.Flags[i])
                {
                    values[i] = ExtractUnsignedInt(buffer, offset) & mask;
                    offset += 4;
                }
                else
                {
                    values[i] = ExtractUnsignedShort(buffer, offset) & mask;
                    offset += 2;
                }
            }
        }
    }

    internal class ThreeByteLongEventReader : FcsEventReaderBase
    {
        private bool[] Flags;
        private uint[] Masks;

        /// <summary>
        /// Same scheme with 24- or 32-bit parameters: bits {24, 32, 24} gives a 10-byte record.
        /// </summary>
        public ThreeByteLongEventReader(long events, int[] bits, double[] ranges, ByteOrder order)
            : base(events, ranges.Length, (bits.Sum())/8, order)
        {
            if (bits.Any(n => n != 24 && n != 32)) throw new ArgumentOutOfRangeException("bits");

            // Flags marks 32-bit entries; false means a 3-byte value read through
            // ExtractUnsignedThreeByteInt.
            this.Flags = bits.Select(b => b != 24).ToArray();
            this.Masks = ranges.Select(r => (uint) (NextPowerOfTwo(r) - 1)).ToArray();
        }

        protected override void ReadBuffer(byte[] buffer, double[] values, int parameters)
        {
            // For bits {24, 32, 24}, the three parameters start at offsets 0, 3 and 7.
            var offset = 0;

            for (var i = 0; i < parameters; i++)
            {
                var mask = this.Masks[i];

                if (this.Flags[i])
                {
                    values[i] = ExtractUnsignedInt(buffer, offset) & mask;
                    offset += 4;
                }
                else
                {
                    values[i] = ExtractUnsignedThreeByteInt(buffer, offset) & mask;
                    offset += 3;
                }
            }
        }
    }
}
